/*
 * Holds only a static slot for the current challenge design.
 */
using UnityEngine;

namespace PixelStarships
{
    public class RewardCollectionSceneController : MonoBehaviour
    {
        public static ChallengeDesign currentChallenge;
    }
}
