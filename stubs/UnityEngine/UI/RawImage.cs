// Stand-in for UnityEngine.UI.RawImage: holds its texture.
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        public Texture texture;
    }
}
