/*
 * Shows one circular menu of buttons at the mouse for whichever InteractionDisplay asks for it,
 * and hides it again. DisplayMenu sets the title, opens the menu at the stored mouse position and
 * has InstantiateButtons place one instantiated prefab per item on a circle. Each button gets a
 * tooltip from SetupTooltip and a callback bound to the caller. The static instance, target
 * position and previous caller are shared by all the static methods, so Awake must run before any
 * of them. Close destroys the buttons and resets that state; it is reached by a middle click, by a
 * right-button release in the hover handler and by the hover ending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RadialMenu : AbstractHoverHandler
{
    /// <summary>
    /// Added to the base-10 log of the item count to give the button circle's radius as a fraction
    /// of half the parent's width. SetupTooltip also uses it as the tolerance for a near-zero x
    /// direction.
    /// </summary>
    private const float BUTTON_RADIUS_MOD = 0.15f;
    /// <summary>
    /// Slightly larger than the button term, so tooltips sit just outside the buttons on the same
    /// rays.
    /// </summary>
    private const float TOOLTIP_RADIUS_MOD = 0.195f;
    
    [SerializeField]
    private Camera UICamera;
    /// <summary>
    /// Set by Open and cleared by Close.
    /// </summary>
    public static bool menuActive;

    private static RadialMenu _instance;
    /// <summary>
    /// Caller of the last DisplayMenu that built buttons; a second call from it closes the menu
    /// instead. Close clears it.
    /// </summary>
    private static InteractionDisplay PreviousCaller;
    /// <summary>
    /// Screen position the menu opens at, taken from the mouse when a new caller shows the menu.
    /// Open moves the menu here, and Close sets it to zero.
    /// </summary>
    private static Vector3 TargetPosition;

    [SerializeField]
    private RectTransform ButtonsParent;
    public static RadialMenu Instance { get { return _instance; } }
    /// <summary>
    /// False while no instance has registered.
    /// </summary>
    public static bool IsOpen { get { return Instance != null ? Instance.gameObject.activeSelf : false; } }

    protected override void Awake()
    {
        base.Awake();

        if (UICamera == null) UICamera = Camera.main;

        _instance = this;
        // Starts hidden, with no buttons and the default 250 by 250 panel.
        Close();
    }

    private void Update()
    {
        // Mouse button 2 is the middle button.
        if (Input.GetMouseButtonDown(2)) Close();
        // This Update hides the hover handler's own, so the hover event is raised here.
        if (IsHover) OnHoverUpdate();
    }

    #region Radial Menu Functions
    //Display the radial menu for the caller
    public static void DisplayMenu(InteractionDisplay caller, List<GameObject> itemPrefabs, Vector3 _pos = new Vector3())
    {
        // The same caller twice in a row toggles the menu shut. Because Close clears
        // PreviousCaller, a third call opens it afresh.
        if (caller != PreviousCaller)
        {
            TargetPosition = Input.mousePosition;

            // The title is "WORLD" for a terrain. For a caller inside a building it is the
            // building's name, unless that building is tagged Graveyard or the caller's tag
            // contains Companion. Otherwise it is the caller's own name, upper-cased in both
            // cases.
            if(caller.GetComponent<Terrain>())
            {
                RadialMenu.Instance.transform.Find("Title").GetComponent<Text>().text = "WORLD";
            }
            else if(caller.GetComponentInParent<Building>() && !caller.GetComponentInParent<Building>().CompareTag("Graveyard") && !caller.tag.Contains("Companion"))
            {
                RadialMenu.Instance.transform.Find("Title").GetComponent<Text>().text = caller.GetComponentInParent<Building>().name.ToUpper();
            }
            else
            {
                RadialMenu.Instance.transform.Find("Title").GetComponent<Text>().text = caller.name.ToUpper();
            }

            // The title moves down for a single button and up for three; other counts keep it
            // centred.
            if (itemPrefabs.Count == 1) RadialMenu.Instance.transform.Find("Title").localPosition = new Vector3(0f, -20f, 0f);
            else if (itemPrefabs.Count == 3) RadialMenu.Instance.transform.Find("Title").localPosition = new Vector3(0f, 5f, 0f);
            else RadialMenu.Instance.transform.Find("Title").localPosition = new Vector3(0f, 0f, 0f);

            // Opened first, so the new buttons' tooltip texts are found in an active menu.
            if (IsOpen == false) Open();

            InstantiateButtons(caller, itemPrefabs, _pos);

            PreviousCaller = caller;
        }
        else
        {
            if (IsOpen) Close();
        }
    }

    //Instantiate the buttons according to the amount of itemPrefabs
    private static void InstantiateButtons(InteractionDisplay caller, List<GameObject> itemPrefabs, Vector3 _pos = new Vector3())
    {
        try
        {
            // Example: a parent 200 wide with 4 items gives 100 * (log10(4) + 0.15) ≈ 100 * 0.752
            // ≈ 75.2. One item gives 100 * 0.15 = 15, so the circle widens slowly as items are
            // added.
            float buttonRadius = Instance.ButtonsParent.rect.width / 2f * (Mathf.Log(itemPrefabs.Count, 10) + BUTTON_RADIUS_MOD);
            // In the same example, 100 * (0.602 + 0.195) ≈ 79.7.
            float tooltipRadius = Instance.ButtonsParent.rect.width / 2f * (Mathf.Log(itemPrefabs.Count, 10) + TOOLTIP_RADIUS_MOD);

            RectTransform panel = Instance.GetComponent<RectTransform>();
            // The panel grows by half the button radius, for example 250 + 37.6 = 287.6 in the
            // four-item case. Close sets it back to 250.
            panel.sizeDelta = new Vector2(250 + buttonRadius / 2, 250 + buttonRadius / 2);

            for (int i = 0; i < itemPrefabs.Count; i++)
            {
                // Each prefab needs an AbstractRadialMenuItem and a RectTransform, and, when it
                // has tooltip text, an Image and a Text child. Otherwise a null reference throws,
                // the catch logs it, and the buttons already placed stay.
                GameObject buttonObject = Instantiate(itemPrefabs[i]);

                AbstractRadialMenuItem item = buttonObject.GetComponent<AbstractRadialMenuItem>();

                RectTransform rectForm = buttonObject.transform as RectTransform;
                ParentTransformToButtonsParent(rectForm);

                // Item 0 is at angle zero. With sin for x and cos for y it points straight up, and
                // later items go clockwise, so four items land top, right, bottom, left.
                float angle = 2 * Mathf.PI / itemPrefabs.Count * i;

                float xPos = Mathf.Sin(angle);
                float yPos = Mathf.Cos(angle);

                // Position is measured from the parent's centre, because
                // ParentTransformToButtonsParent has just centred the anchors and pivot.
                rectForm.localPosition = new Vector3(xPos, yPos, 0) * buttonRadius;
                rectForm.localScale = new Vector3(1, 1, 1);

                // Passes the unit direction, so the tooltip is placed on the same ray as its
                // button.
                SetupTooltip(item.toolTipText, rectForm, xPos, yPos, tooltipRadius);

                // The item receives the caller and the _pos vector given to DisplayMenu.
                item.SetupCallback(caller, _pos);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    //Setup the tooltip position and text
    private static void SetupTooltip(string tooltipText, RectTransform rectForm, float xPos, float yPos, float tooltipRadius)
    {
        if (tooltipText != null)
        {
            Vector3 dir = new Vector3(xPos, yPos, 0);
            // On each axis, a direction component near zero (tolerance 0.15 for x, 0.2 for y)
            // gives a pivot of 0.5, a negative one gives 1 and a positive one gives 0. Example:
            // the right-hand button (1, 0) gets pivot (0, 0.5), so its text extends rightwards
            // from the point.
            float normalizedPivotX = dir.x.IsAlmost(0, BUTTON_RADIUS_MOD) ? 0.5f : dir.x < 0 ? 1 : 0;
            float normalizedPivotY = dir.y.IsAlmost(0, 0.2f) ? 0.5f : dir.y < 0 ? 1 : 0;

            // The tooltip lies on the tooltip radius, its pivot on the side facing the centre.
            RectTransform tooltip = rectForm.GetComponentInChildren<Text>().transform as RectTransform;
            tooltip.pivot = new Vector2(normalizedPivotX, normalizedPivotY);
            // TransformPoint turns the offset, local to ButtonsParent, into a world position.
            tooltip.position = Instance.ButtonsParent.TransformPoint(dir * tooltipRadius);

            rectForm.GetComponentInChildren<Text>().text = tooltipText;
            // The tooltip text takes the button image's colour.
            rectForm.GetComponentInChildren<Text>().color = rectForm.GetComponent<Image>().color;
        }
        else
        {
            Debug.Log("[RadialMenu] Can't set up tooltip. Tooltip is null!");
        }
    }

    //Parent the rectForm transform to the button parent
    private static void ParentTransformToButtonsParent(RectTransform rectForm)
    {
        rectForm.SetParent(Instance.ButtonsParent);
        rectForm.pivot = new Vector2(0.5f, 0.5f);
        rectForm.anchorMin = new Vector2(0.5f, 0.5f);
        rectForm.anchorMax = new Vector2(0.5f, 0.5f);
    }

    //Open the radial menu
    public static void Open()
    {
        // Uses whatever TargetPosition holds; after Close that is zero until DisplayMenu sets it.
        Instance.transform.position = TargetPosition;
        Instance.gameObject.SetActive(true);
        menuActive = true;
    }

    //Close the radial menu
    public static void Close()
    {
        // Destroy is deferred to the end of the frame, so destroying children while iterating over
        // them does not disturb the loop.
        foreach (Transform t in Instance.ButtonsParent)
        {
            Destroy(t.gameObject);
        }

        Instance.gameObject.SetActive(false);
        TargetPosition = Vector3.zero;
        // Clearing it lets the next DisplayMenu from any caller, the last one included, open the
        // menu.
        PreviousCaller = null;
        menuActive = false;
        // A hidden menu gets no pointer exit, so its hover ends here.
        Instance.IsHover = false;

        RectTransform panel = Instance.GetComponent<RectTransform>();
        panel.sizeDelta = new Vector2(250, 250);
    }
    #endregion

    #region Handlers/Methods
    protected override void OnHoverStart(PointerEventData eventData)
    {
        
    }

    protected override void OnHovering(PointerEventData eventData)
    {
        // Releasing the right button while hovering closes the menu.
        if (Input.GetMouseButtonUp(1)) Close();
    }

    protected override void OnHoverEnd(PointerEventData eventData)
    {
        // Moving the pointer off the menu closes it.
        Close();
    }
    #endregion
}
