// Plain stand-in for TextMeshPro's TMP_Text (not served): its text and alpha, nothing drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text { get; set; } = string.Empty;
        public float alpha { get; set; } = 1f;
    }
}
