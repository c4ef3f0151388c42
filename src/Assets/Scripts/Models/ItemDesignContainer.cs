/*
 * Wraps the ItemDesign list built from XML.
 */
using System.Collections.Generic;

namespace PixelStarships
{
    public class ItemDesignContainer
    {
        public List<ItemDesign> itemDesigns = new List<ItemDesign>();

        /// <summary>
        /// Copies whatever PSObject.DeserializeList yields for ItemDesign elements into a new list.
        /// </summary>
        public static ItemDesignContainer LoadFromText(string xml)
        {
            return new ItemDesignContainer { itemDesigns = new List<ItemDesign>(PSObject.DeserializeList<ItemDesign>(xml, "ItemDesign")) };
        }
    }
}
