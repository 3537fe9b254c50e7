/*
 * Turns Unity pointer enter and exit callbacks into three UnityEvents whose listeners are the
 * virtual hooks OnHoverStart, OnHovering and OnHoverEnd, so subclasses only override those hooks.
 * IsHover is set on enter, cleared on exit and polled every frame to fire the hovering event. A
 * float extension tests whether two values lie within a margin.
 */
using UnityEngine.EventSystems;
using UnityEngine;

/// <summary>
/// Hover event system
/// </summary>
public class HoverEvent : UnityEngine.Events.UnityEvent<PointerEventData>
{
}

/// <summary>
/// Extensions Method to float
/// Allow for done x value to be almost (within a small margin) to y
/// </summary>
public static class HelperExtensions
{
    // Allow for almost exact comparison
    public static bool IsAlmost(this float x, float y, float margin = 0.1f)
    {
        // Both ends are inclusive: 1.05 against 1.0 with the default 0.1 margin is true, while 1.2
        // is false.
        return x == y || (x >= y - margin && x <= y + margin);
    }
}


public abstract class AbstractHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public bool IsHover = false;

    private HoverEvent OnHover = new HoverEvent();
    private HoverEvent OnHoverEnter = new HoverEvent();
    private HoverEvent OnHoverExit = new HoverEvent();

    /// <summary>
    /// Subclasses overriding Awake must call base.Awake, or none of the hooks fire; clearing first
    /// keeps a repeated call from adding each hook twice.
    /// </summary>
    protected virtual void Awake()
    {
        OnHoverEnter.RemoveAllListeners();
        OnHoverEnter.AddListener(OnHoverStart);

        OnHoverExit.RemoveAllListeners();
        OnHoverExit.AddListener(OnHoverEnd);

        OnHover.RemoveAllListeners();
        OnHover.AddListener(OnHovering);
    }

    void Update()
    {
        if (IsHover)
        {
            OnHoverUpdate();
        }
    }

    public void OnHoverUpdate()
    {
        // A fresh event object for the current EventSystem is built each frame, not the data
        // received on pointer enter.
        PointerEventData e = new PointerEventData(EventSystem.current);
        OnHover.Invoke(e);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        IsHover = true;
        OnHoverEnter.Invoke(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        IsHover = false;
        OnHoverExit.Invoke(eventData);
    }

    protected virtual void OnHovering(PointerEventData eventData)
    {
        Debug.Log("[HoverHandler] Mouse hovering over: " + gameObject.name);
    }

    protected virtual void OnHoverStart(PointerEventData eventData)
    {
        Debug.Log("[HoverHandler] Mouse entered: " + gameObject.name);

    }

    protected virtual void OnHoverEnd(PointerEventData eventData)
    {
        Debug.Log("[HoverHandler] Mouse exited: " + gameObject.name);

    }

}
