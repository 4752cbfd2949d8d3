// Stand-in for TextMeshPro (TMPro): the text component keeps what it is given; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Left, Center, Right }
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public class TMP_FontAsset : Object { }

    public static class TMP_Settings
    {
        /// <summary>Set by the host; none until then.</summary>
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public string text { get; set; }
    }
}
