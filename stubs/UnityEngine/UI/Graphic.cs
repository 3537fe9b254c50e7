// Stand-in for the Unity engine's UI graphics (Graphic, Text, Image, RawImage): plain holders, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // As the engine's: a UI graphic brings a RectTransform with it.
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }
}
