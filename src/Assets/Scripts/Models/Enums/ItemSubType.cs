/*
 * Equipment slot of an item, None for items without one.
 */
namespace PixelStarships
{
    public enum ItemSubType
    {
        None,
        EquipmentHead,
        EquipmentBody,
        EquipmentLeg,
        EquipmentWeapon,
        EquipmentAccessory
    }
}
