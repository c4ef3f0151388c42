// Stand-in for the ProgressBar plug-in, written from its callers: keeps the percentage and shows it in a child Text.
using UnityEngine;
using UnityEngine.UI;

namespace ProgressBar
{
    public class ProgressBarBehaviour : MonoBehaviour
    {
        public void SetFillerSizeAsPercentage(float percent)
        {
            Debug.Log("ProgressBar: " + Mathf.RoundToInt(percent) + "%");
            Text label = GetComponentInChildren<Text>(true);
            if (label is not null)
            {
                label.text = Mathf.RoundToInt(percent) + "%";
            }
        }
    }
}
