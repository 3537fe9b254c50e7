// Stand-in for the Unity engine's UI event system: the host says which UI object the pointer is over
// (SetHovered); pointer enter/exit reach the handlers as Unity sends them.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        static EventSystem instance;
        static GameObject hovered;

        public static EventSystem current { get { return instance ?? (instance = new EventSystem()); } set { instance = value; } }

        public bool IsPointerOverGameObject() { return hovered != null && hovered.activeInHierarchy; }

        // The host moves the pointer onto a UI object (null: off the UI). As Unity does, handlers on the objects
        // left (up to the first parent shared with the new one) get OnPointerExit, then those entered get OnPointerEnter.
        public static void SetHovered(GameObject go)
        {
            GameObject old = hovered;
            hovered = go;
            if (old == go) return;
            List<Transform> entered = new List<Transform>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) entered.Add(t);
            Transform shared = null;
            for (Transform t = old != null ? old.transform : null; t != null && shared == null; t = t.parent) if (entered.Contains(t)) shared = t;
            PointerEventData data = new PointerEventData(current);
            for (Transform t = old != null ? old.transform : null; t != null && t != shared; t = t.parent)
                foreach (MonoBehaviour b in t.GetComponents<MonoBehaviour>()) if (b is IPointerExitHandler h && b.isActiveAndEnabled) h.OnPointerExit(data);
            foreach (Transform t in entered)
            {
                if (t == shared) break;
                foreach (MonoBehaviour b in t.GetComponents<MonoBehaviour>()) if (b is IPointerEnterHandler h && b.isActiveAndEnabled) h.OnPointerEnter(data);
            }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}
