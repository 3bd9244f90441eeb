// Plain stand-in for TextMeshPro's abstract TMP_Text and its UI text (not served): text and alpha, nothing drawn.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : Component
    {
        public string text { get; set; } = string.Empty;
        public float alpha { get; set; } = 1f;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
