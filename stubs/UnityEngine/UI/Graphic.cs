// Stand-in for UnityEngine.UI.Graphic: colour and material of a UI element; nothing is drawn.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        private static Material defaultMaterial;

        public Color color = Color.white;

        [SerializeField] private Material m_Material;

        // With no material of its own a graphic uses the shared default UI material, as the engine does.
        public Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }

                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material((Shader)null);
                }

                return defaultMaterial;
            }
            set { m_Material = value; }
        }

        public RectTransform rectTransform => transform as RectTransform;
    }
}
