// Stand-in for Unity's UI graphics (UnityEngine.UI.Image, TMPro.TextMeshProUGUI): a plain stand-in that
// holds a text and an anchored position; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public RectTransform rectTransform { get; } = new();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";

        public UnityEngine.RectTransform rectTransform { get; } = new();
    }
}
