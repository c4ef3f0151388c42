using UnityEngine;

namespace PixelStarships
{
    public class InspectSceneController : MonoBehaviour
    {
        public static int inspectedUserId;
        public User targetUser;
        public Ship targetShip;
        public ShipEntity targetShipEntity;
        public GameObject viewPort;
        public GameObject background;
    }
}
