// Stand-in for the engine's Texture, Texture2D and Cubemap: blank placeholders with a size; no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int w = 1, h = 1;
        public int width { get { return w; } }
        public int height { get { return h; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { w = width; h = height; }
        Texture2D() { }
    }

    public sealed class Cubemap : Texture
    {
        // Host-facing: a blank placeholder of the given face size (the engine's constructor also takes a format).
        public Cubemap(int size) { w = h = size; }
        Cubemap() { }
    }
}
