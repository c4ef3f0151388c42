/*
 * Tracks tutorial progress with the static tutorialing flag and a PlayerPrefs string of completed
 * step numbers, which resetStates deletes.
 */
using UnityEngine;

namespace PixelStarships
{
    public class TutorialManager : SingletonManager<TutorialManager>
    {
        private const string CompletedStepsKey = "TutorialCompletedSteps";

        public static bool tutorialing;

        protected TutorialManager()
        {
        }

        public void resetStates()
        {
            tutorialing = false;
            PlayerPrefs.DeleteKey(CompletedStepsKey);
        }

        public void StepComplete(int step)
        {
            tutorialing = false;
            // Steps are kept between commas with one at each end. Completing 1 and then 3 turns
            // "," into ",1," and then ",1,3,", so ",3," matches step 3 but never step 13. A
            // repeated step is not stored twice.
            string steps = PlayerPrefs.GetString(CompletedStepsKey, ",");
            if (!steps.Contains("," + step + ","))
            {
                PlayerPrefs.SetString(CompletedStepsKey, steps + step + ",");
            }
        }
    }
}
