/*
 * Holds only a static slot for the character just purchased.
 */
using UnityEngine;

namespace PixelStarships
{
    public class CrewDisplaySceneController : MonoBehaviour
    {
        public static Character purchasedCharacter;
    }
}
