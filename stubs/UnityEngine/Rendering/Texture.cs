// Stand-in for the Unity engine's art assets (Texture, Texture2D, RenderTexture, Sprite, Mesh): blank holders; a
// RenderTexture keeps the size and format it was made with and whether it is created.
namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class Mesh : Object { }

    public enum RenderTextureFormat { ARGB32 }

    public class RenderTexture : Texture
    {
        public int width, height, depth;
        public RenderTextureFormat format;
        bool created;

        RenderTexture() { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        public bool Create() { return created = true; }
        public void Release() { created = false; }
    }
}
