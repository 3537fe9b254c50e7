using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen-space canvas for overview icons, shown only while the camera is above ActiveHeight.
/// </summary>
public class MapOverviewPanel : MonoBehaviour
{
    public const float ActiveHeight = 50;

    public static Camera UICamera;

    [SerializeField]
    private GameObject IconParentPrefab;

    // to detect changes between near/far views
    CanvasGroup Group;

    public static MapOverviewPanel Instance
    {
        get
        {
            return instance;
        }
    }

    public void Awake()
    {
        // The last panel to wake becomes the one every new icon group is attached to.
        instance = this; // override the previous map


        if (UICamera == null)
        {
            UICamera = Camera.main;
        }

        if (Group == null)
        {
            Group = GetComponent<CanvasGroup>();
        }
    }

    void Update()
    {
        // With ActiveHeight 50, a camera at y 60 shows the icons and one at y 40 hides them.
        bool isVisible = UICamera.transform.position.y > ActiveHeight;

        ShowIcons(isVisible);
    }

    void ShowIcons(bool show)
    {
        // the icon ui depends on whether the camera is far away enough for a better overview representation
        // alpha is a simple way to disable/enable the icons without breaking lerps or triggers
        if (show != Group.alpha > 0)
        {
            // Alpha is only written when visibility actually changes.
            Group.alpha = show ? 1 : 0;
        }
    }

    public static GameObject InstantiateIcons(Vector3 worldPosition, Sprite[] icons)
    {
        GameObject IconInstance = null;

        // Without a panel no icons are made and null is returned, so callers must allow for null.
        if (Instance != null)
        {
            // instantiate and attach the icons to the canvas
            IconInstance = Instantiate(Instance.IconParentPrefab);
            RectTransform IconRect = IconInstance.GetComponent<RectTransform>();
            // Passing false keeps the prefab's local layout instead of its world placement.
            IconRect.SetParent(Instance.transform, false);

            // set initial position already to prevent needing to wait a frame for the update-call
            IconRect.position = UICamera.WorldToScreenPoint(worldPosition);

            // set the images and the camera-reference to let it update the own position
            MapOverviewIcons overview = IconInstance.GetComponent<MapOverviewIcons>();
            if (overview != null)
            {
                overview.InstantiateIcons(icons);
                overview.UICamera = UICamera;
                overview.WorldPositionToKeep = worldPosition;
            }

        }

        return IconInstance;
    }

    static MapOverviewPanel instance;
}
