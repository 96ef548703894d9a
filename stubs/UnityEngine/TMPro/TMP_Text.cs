// Stand-in for TMPro.TMP_Text and TMPro.TextMeshProUGUI: hold their text (and colour from Graphic); nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = string.Empty;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
