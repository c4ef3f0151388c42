/*
 * Downloadable file record: id, stored file name, update time and category.
 */
using System;

namespace PixelStarships
{
    public class File
    {
        public int Id;
        public string AwsFilename;
        public DateTime DateUpdated;
        public FileDownloadCategory FileDownloadCategory;
    }
}
