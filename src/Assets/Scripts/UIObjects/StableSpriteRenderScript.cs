/*
 * Sets this object's Image from a sprite looked up by key in SpriteManager, and passes the aspect
 * and image type on to SharedManager. The object needs an Image component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class StableSpriteRenderScript : MonoBehaviour
    {
        public void SetSpriteKey(string spriteKey, bool preserveAspect = false, Image.Type imageType = Image.Type.Simple)
        {
            Singleton<SharedManager>.Instance.SetImageWithUnitySprite(GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey(spriteKey), preserveAspect, imageType);
        }
    }
}
