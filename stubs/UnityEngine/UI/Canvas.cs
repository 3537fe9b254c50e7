// Stand-in for the Unity engine's Canvas and CanvasGroup: plain holders; a group that is not interactable
// makes the Selectables under it ignore clicks, as in Unity.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder;
        public bool overrideSorting;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}
