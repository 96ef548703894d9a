// Stand-in for UnityEngine.Renderer, Material, Shader, Texture, Sprite and Animator: they hold what the game sets; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }

            return id;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;

        public Material(Shader shader)
        {
        }

        // For Instantiate, which copies a material's fields into a new one.
        private Material()
        {
        }

        public void SetFloat(int nameID, float value)
        {
        }

        public void SetVector(int nameID, Vector4 value)
        {
        }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
        }

        public void ResetTrigger(string name)
        {
        }
    }
}
