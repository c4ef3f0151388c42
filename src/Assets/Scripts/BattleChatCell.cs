/*
 * Battle chat cell that adds nothing to the base ChatCell rendering.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class BattleChatCell : ChatCell
    {
    
    }
}
