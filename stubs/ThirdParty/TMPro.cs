// Stand-in for TextMesh Pro (TMPro): text components that hold the text and colour set on them.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public Color color = Color.white;
    }

    public class TextMeshPro : TMP_Text { }
}
