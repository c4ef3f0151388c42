/*
 * Links a module's border object to the room entity it belongs to.
 */
using UnityEngine;

namespace PixelStarships
{
    public class ModuleEntity : MonoBehaviour
    {
        public GameObject border;
        public RoomEntity roomEntity;
    }
}
