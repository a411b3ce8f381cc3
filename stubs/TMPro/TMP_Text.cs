// Stand-in for TextMeshPro: a text graphic that keeps its text and colour.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = "";

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
