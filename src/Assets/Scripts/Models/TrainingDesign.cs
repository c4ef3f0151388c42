/*
 * Plain record pairing a training design id with its name.
 */
namespace PixelStarships
{
    public class TrainingDesign
    {
        public int TrainingDesignId;
        public string TrainingName;
    }
}
