/*
 * Keeps a UI element on the screen point of a world position and fills it with a grid of icon
 * images.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapOverviewIcons : MonoBehaviour
{
    public Camera UICamera;
    public Vector3 WorldPositionToKeep;
    private bool IconsInstantiated;

    public float IconSize = 50f;

    void Awake()
    {
        IconsInstantiated = false;

        GridLayoutGroup grid = gameObject.GetComponent<GridLayoutGroup>();
        // A grid is added only if none exists, with IconSize cells and 2-pixel padding and
        // spacing.
        if (grid == null)
        {
            grid = gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(IconSize, IconSize);
            grid.childAlignment = TextAnchor.UpperCenter;
            grid.padding = new RectOffset(2, 2, 2, 2);
            grid.spacing = new Vector2(2, 2);
            grid.constraint = GridLayoutGroup.Constraint.Flexible;
        }
    }

    void Start()
    {
        GetComponent<Canvas>().overrideSorting = true;
        GetComponent<Canvas>().sortingOrder = 1;
        GetComponent<Canvas>().sortingOrder = 0;
    }

    void Update()
    {
        // Recomputed every frame, so the element follows the world point as the camera moves; the
        // position is written only when it changed.
        Vector3 newPos = UICamera.WorldToScreenPoint(WorldPositionToKeep);

        if (transform is RectTransform thisRect)
        {
            if (thisRect != null && newPos != thisRect.position) {thisRect.position = newPos;}
        }
    }

    public void InstantiateIcons(Sprite[] icons)
    {
        // Runs once: later calls are ignored, even with different sprites.
        if (!IconsInstantiated)
        {
            foreach(Sprite icon in icons)
            {
                // Each sprite becomes a child GameObject named after it, with an Image showing it.
                GameObject newIcon = new GameObject(icon.name);
                Image image = newIcon.AddComponent<Image>();
                image.sprite = icon;
                newIcon.transform.SetParent(transform, false);
                newIcon.transform.localPosition = Vector3.zero;

                LayoutElement element = newIcon.GetComponent<LayoutElement>();

                if (element == null) {element = newIcon.AddComponent<LayoutElement>();}
                // The min sizes keep each icon at least IconSize square in the layout.
                element.minHeight = element.minWidth = IconSize;
            }

            IconsInstantiated = true;
        }
    }
}
