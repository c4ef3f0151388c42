// Stand-in for Unity (UnityEngine.Resources), written from its callers: registered objects, else image files under dataPath/Resources.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (StandIn.resources.TryGetValue(path, out Object registered) && systemTypeInstance.IsInstanceOfType(registered))
            {
                return registered;
            }
            string basePath = Path.Combine(Application.dataPath, "Resources", path);
            string fileName = Path.GetFileName(path);
            // Unity loads any imported asset; files here load only as sprites, and only a PNG's
            // header sets the sprite's size.
            foreach (string ext in new[] { ".png", ".jpg" })
            {
                if (File.Exists(basePath + ext) && systemTypeInstance.IsAssignableFrom(typeof(Sprite)))
                {
                    Sprite sprite = new Sprite { name = fileName };
                    byte[] head = new byte[24];
                    using (FileStream fs = File.OpenRead(basePath + ext))
                    {
                        if (ext == ".png" && fs.Read(head, 0, 24) == 24)
                        {
                            int w = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
                            int h = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
                            sprite.rect = new Rect(0f, 0f, w, h);
                        }
                    }
                    return sprite;
                }
            }
            return null;
        }
    }
}
