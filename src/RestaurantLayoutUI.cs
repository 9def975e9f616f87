/*
 * Runs an in-game layout editor that hides the gameplay HUD, shows a build layer and grid, and
 * turns mouse and keyboard input into calls on the layout manager. Bind wires the toolbar and
 * catalog buttons and the manager's change events to handlers, and OnDisable removes the same set.
 * Each frame, Update decides whether the pointer is over UI, then previews, confirms, rotates,
 * paints zones or picks up counters. Purchasing, moving and zone painting are mutually exclusive,
 * so each tool clears the others' state. Every manager result passes through Show, which colours
 * the message, and Refresh redraws the mode and coin labels.
 */
using System.Collections.Generic;
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>Hidden-by-default layout editor. The prefab owns the entire Canvas surface.</summary>
[DefaultExecutionOrder(100)]
public sealed class RestaurantLayoutUI : MonoBehaviour
{
    private const string ModalId = "layout-management";
    [Header("Scene services")]
    [SerializeField] private RestaurantLayoutManager manager;
    [SerializeField] private Canvas rootCanvas;
    [SerializeField] private Canvas additionalHudCanvas;
    [SerializeField] private Transform gameplayUiOwner;
    [SerializeField] private Camera worldCamera;
    [SerializeField] private RestaurantLayoutGrid grid;

    [Header("LayoutModeCanvas prefab")]
    [SerializeField] private GameObject layoutCanvasRoot;
    [SerializeField] private GameObject buildLayer;
    [SerializeField] private GameObject toolbar;
    [SerializeField] private RectTransform hoverTooltip;
    [SerializeField] private TextMeshProUGUI hoverText;
    [SerializeField] private TextMeshProUGUI selectionText;
    [SerializeField] private TextMeshProUGUI coinsText;
    [SerializeField] private TextMeshProUGUI messageText;
    [SerializeField] private Button openButton, rotateButton, sellButton, doneButton;
    [SerializeField] private Button paintKitchenButton, paintDiningButton;
    [Tooltip("Optional. Without it the customer-queue brush cannot be selected from the toolbar.")]
    [SerializeField] private Button paintQueueButton;
    [SerializeField] private RectTransform catalogRoot;
    [SerializeField] private LayoutCatalogButton[] catalogButtons;

    /// <summary>
    /// Maps each HUD object hidden on open to its activeSelf before hiding; a non-empty map means
    /// the HUD is currently hidden.
    /// </summary>
    private readonly Dictionary<GameObject, bool> gameplayUiVisibility = new Dictionary<GameObject, bool>();
    private BaseCounter hoveredCounter;
    /// <summary>
    /// Counter picked up for moving; Sell and the Delete key need it, and it is cleared whenever
    /// placement ends or another tool starts.
    /// </summary>
    private BaseCounter pickedCounter;
    /// <summary>
    /// Set in Start; until then OnEnable and OnDisable skip binding so listeners are never added
    /// twice.
    /// </summary>
    private bool initialized;
    private bool isOpen;
    /// <summary>
    /// Null means the equipment tools are active; a value means clicks paint that zone type.
    /// </summary>
    private LayoutZoneType? zoneBrush;

    private void Awake()
    {
        // Any missing reference, an empty catalog array or an unconfigured catalog button disables
        // the component before it binds anything.
        if (manager == null || rootCanvas == null || gameplayUiOwner == null || worldCamera == null || grid == null || layoutCanvasRoot == null ||
            buildLayer == null || toolbar == null || hoverTooltip == null || hoverText == null || selectionText == null || coinsText == null ||
            messageText == null || openButton == null || rotateButton == null || sellButton == null || doneButton == null || paintKitchenButton == null ||
            paintDiningButton == null || catalogRoot == null || catalogButtons == null || catalogButtons.Length == 0 ||
            System.Array.Exists(catalogButtons, item => item == null || !item.IsConfigured))
        {
            Debug.LogError("Layout Mode has missing Inspector references. Wire the scene and LayoutModeCanvas prefab.", this);
            enabled = false;
            return;
        }
        // Editor visuals start hidden until Open.
        buildLayer.SetActive(false);
        hoverTooltip.gameObject.SetActive(false);
        grid.SetVisible(false);
    }

    private void Start()
    {
        initialized = true;
        // Moving the layout canvas root to the last sibling draws it above its siblings.
        layoutCanvasRoot.transform.SetAsLastSibling();
        Bind();
        Refresh();
    }

    private void OnEnable()
    {
        if (initialized)
        {
            Bind();
            Refresh();
        }
    }

    private void Bind()
    {
        openButton.onClick.AddListener(Open);
        rotateButton.onClick.AddListener(Rotate);
        sellButton.onClick.AddListener(Sell);
        doneButton.onClick.AddListener(Close);
        paintKitchenButton.onClick.AddListener(PaintKitchen);
        paintDiningButton.onClick.AddListener(PaintDining);
        if (paintQueueButton != null)
        {
            paintQueueButton.onClick.AddListener(PaintQueue);
        }
        manager.Changed += Manager_Changed;
        manager.SelectionChanged += Manager_SelectionChanged;
        // Each catalog button is matched to the manager's catalog entry by equipment id, and its
        // clicks are routed to BeginPurchase.
        List<RestaurantLayoutManager.EquipmentView> catalog = manager.GetCatalog();
        foreach (LayoutCatalogButton button in catalogButtons)
        {
            button.Bind(catalog.Find(item => item.id == button.EquipmentId), BeginPurchase);
        }
    }

    private void OnDisable()
    {
        if (!initialized) return;
        openButton.onClick.RemoveListener(Open); rotateButton.onClick.RemoveListener(Rotate);
        sellButton.onClick.RemoveListener(Sell); doneButton.onClick.RemoveListener(Close);
        paintKitchenButton.onClick.RemoveListener(PaintKitchen); paintDiningButton.onClick.RemoveListener(PaintDining);
        if (paintQueueButton != null) paintQueueButton.onClick.RemoveListener(PaintQueue);
        manager.Changed -= Manager_Changed; manager.SelectionChanged -= Manager_SelectionChanged;
        foreach (LayoutCatalogButton button in catalogButtons) button.Unbind();
        // Closing here restores the hidden HUD and releases the modal if the component is disabled
        // mid-edit.
        if (isOpen) Close();
    }

    private void Update()
    {
        if (!isOpen || Mouse.current == null) return;
        // The pointer is read once per frame; a hit on any GraphicRaycaster suppresses world hover
        // and clicks below.
        bool pointerOverUi = IsPointerOverLayoutUi(Mouse.current.position.ReadValue());
        Ray ray = worldCamera != null ? worldCamera.ScreenPointToRay(Mouse.current.position.ReadValue()) : default;
        if (!pointerOverUi && manager.TryGetGridCell(ray, out Vector2Int hoverCell))
        {
            // While placing, the preview follows the hovered cell; counter hover only runs with no
            // brush and no placement.
            if (manager.IsPlacing) Show(manager.UpdatePreview(hoverCell), false);
            else if (zoneBrush == null) UpdateHover(ray);
        }
        else HideHover();

        if (!pointerOverUi && Mouse.current.leftButton.wasPressedThisFrame)
        {
            // A successful confirm ends placement, so the picked counter is dropped; a failed one
            // keeps placing and keeps it.
            if (manager.IsPlacing) { Show(manager.ConfirmPreview(), true); if (!manager.IsPlacing) pickedCounter = null; }
            else if (zoneBrush != null)
            {
                // The cell is looked up again here because the earlier lookup only ran inside the
                // hover branch.
                if (manager.TryGetGridCell(ray, out Vector2Int cell) && manager.SetZone(cell, zoneBrush.Value))
                {
                    messageText.text = zoneBrush.Value + " zone painted. Esc returns to equipment.";
                    messageText.color = new Color(.38f, .9f, .55f);
                }
            }
            else if (hoveredCounter != null && manager.BeginMove(hoveredCounter)) { pickedCounter = hoveredCounter; HideHover(); messageText.text = "Move the mouse to position • click place • right-click rotate • Esc cancel"; messageText.color = Color.white; }
        }
        // Right-click and the R key both rotate, but only during placement.
        if (manager.IsPlacing && (Mouse.current.rightButton.wasPressedThisFrame ||
            (Keyboard.current != null && Keyboard.current.rKey.wasPressedThisFrame)))
        {
            Show(manager.RotatePreview(), false);
        }
        if (manager.IsPlacing && pickedCounter != null && Keyboard.current != null && Keyboard.current.deleteKey.wasPressedThisFrame)
            Sell();
        // Escape steps back one level: cancel placement first, then drop the brush, and only then
        // close the editor.
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (manager.IsPlacing) { manager.CancelPreview(); pickedCounter = null; messageText.text = "Placement cancelled."; }
            else if (zoneBrush != null) { zoneBrush = null; messageText.text = "Hover a counter to identify it • click to pick it up"; Refresh(); }
            else Close();
        }
    }

    private readonly List<RaycastResult> pointerHits = new List<RaycastResult>();

    /// <summary>
    /// Canvas Overlay panels do not occlude physics rays. Without this guard a
    /// button click also reaches the equipment underneath it, so confirming a
    /// menu could immediately leave placement mode on the same click.
    /// </summary>
    private bool IsPointerOverLayoutUi(Vector2 screenPosition)
    {
        if (EventSystem.current == null) return false;
        // Runs every UI raycaster in the scene at the mouse position.
        PointerEventData data = new PointerEventData(EventSystem.current) { position = screenPosition };
        // The reused list is cleared so hits from the previous call don't count.
        pointerHits.Clear();
        EventSystem.current.RaycastAll(data, pointerHits);
        foreach (RaycastResult result in pointerHits)
        {
            if (result.module is GraphicRaycaster) return true;
        }
        return false;
    }

    public void Open()
    {
        // A false result from TryOpen leaves the editor closed and no state changed.
        if (!initialized || !isActiveAndEnabled || isOpen || !GameplayModalPause.TryOpen(ModalId)) return;
        manager.PrepareForEditing();
        isOpen = true;
        // HUD visibility is saved and hidden before the build layer is shown.
        HideGameplayUi();
        openButton.gameObject.SetActive(false);
        buildLayer.SetActive(true);
        toolbar.SetActive(true);
        zoneBrush = null;
        grid.RefreshZones(manager);
        grid.SetVisible(true);
        messageText.text = "Hover a counter to identify it • click to pick it up";
        messageText.color = Color.white;
        Refresh();
    }

    public void Close()
    {
        if (!isOpen) return;
        isOpen = false;
        zoneBrush = null;
        manager.CancelPreview();
        pickedCounter = null;
        HideHover();
        buildLayer.SetActive(false);
        grid.SetVisible(false);
        openButton.gameObject.SetActive(true);
        RestoreGameplayUi();
        GameplayModalPause.Close(ModalId);
    }

    private void UpdateHover(Ray ray)
    {
        BaseCounter counter = null;
        // Only colliders within 250 units count; the counter is found on the hit collider or its
        // parents.
        if (Physics.Raycast(ray, out RaycastHit hit, 250f))
        {
            counter = hit.collider.GetComponentInParent<BaseCounter>();
        }

        hoveredCounter = counter;
        string label = manager.GetEquipmentLabel(hoveredCounter);
        // An empty label hides the tooltip, so objects the manager does not label stay silent.
        if (string.IsNullOrEmpty(label))
        {
            HideHover();
            return;
        }
        hoverText.text = label + "\n<size=70%>Click to move</size>";
        hoverTooltip.gameObject.SetActive(true);
        // The tooltip sits 18 units right of and below the cursor, for example a mouse at (400,
        // 300) puts it at (418, 282).
        hoverTooltip.position = Mouse.current.position.ReadValue() + new Vector2(18f, -18f);
    }

    private void HideHover()
    {
        hoveredCounter = null;
        if (hoverTooltip != null) hoverTooltip.gameObject.SetActive(false);
    }

    private void Rotate() => Show(manager.RotatePreview(), false);
    private void Sell()
    {
        // Without a picked counter, a failure result is shown that carries the current coin count.
        if (pickedCounter == null) { Show(new LayoutEditResult { succeeded = false, reason = "Pick up equipment before selling it.", remainingCoins = manager.Profile.coins }, true); return; }
        // The move preview is cancelled before selling the counter that was picked up.
        manager.CancelPreview();
        Show(manager.Sell(pickedCounter), true);
        pickedCounter = null;
    }

    private void BeginPurchase(string equipmentId)
    {
        // Both tools cannot be active at once; otherwise the next world click
        // could move an existing counter while shopping from the panel.
        zoneBrush = null;
        pickedCounter = null;
        Show(manager.BeginPurchase(equipmentId), true);
    }
    /// <summary>
    /// Zones are redrawn before the labels on every manager change.
    /// </summary>
    private void Manager_Changed(object sender, System.EventArgs args) { grid.RefreshZones(manager); Refresh(); }
    private void PaintKitchen() => SelectZoneBrush(LayoutZoneType.Kitchen);
    private void PaintDining() => SelectZoneBrush(LayoutZoneType.Dining);
    private void PaintQueue() => SelectZoneBrush(LayoutZoneType.Queue);
    private void SelectZoneBrush(LayoutZoneType type)
    {
        // Toggle brush put away the active purchase and picked-up equipment so
        // zone painting and equipment movement can never run together.
        manager.CancelPreview(); pickedCounter = null; HideHover();
        // Picking the active brush again turns it off; picking another switches to it, for example
        // Kitchen then Dining leaves Dining.
        zoneBrush = zoneBrush == type ? null : type;
        messageText.text = zoneBrush == null ? "Hover a counter to identify it • click to pick it up" : type + " brush: click cells • Esc returns to equipment";
        messageText.color = Color.white; Refresh();
    }
    private void Manager_SelectionChanged(object sender, System.EventArgs args) => Refresh();

    private void HideGameplayUi()
    {
        // A non-empty map means the HUD is already hidden, and hiding again would overwrite the
        // saved states with false.
        if (rootCanvas == null || gameplayUiVisibility.Count > 0) return;
        HideCanvasChildren(rootCanvas);
        // A second HUD canvas is hidden too unless it is the same canvas.
        if (additionalHudCanvas != null && additionalHudCanvas != rootCanvas) HideCanvasChildren(additionalHudCanvas);
    }

    private void HideCanvasChildren(Canvas canvas)
    {
        foreach (Transform child in canvas.transform)
        {
            // The editor's own canvas and any branch holding an EventSystem stay active so input
            // keeps working.
            if (child.gameObject == layoutCanvasRoot || child.GetComponentInChildren<EventSystem>(true) != null) continue;
            if (child == gameplayUiOwner)
            {
                // Hide the owner's children one by one so the build layer
                // beneath it stays visible while the rest of the HUD is hidden.
                foreach (Transform descendant in child)
                {
                    if (descendant.gameObject == buildLayer) continue;
                    gameplayUiVisibility[descendant.gameObject] = descendant.gameObject.activeSelf;
                    descendant.gameObject.SetActive(false);
                }
                continue;
            }
            gameplayUiVisibility[child.gameObject] = child.gameObject.activeSelf;
            child.gameObject.SetActive(false);
        }
    }

    private void RestoreGameplayUi()
    {
        foreach (KeyValuePair<GameObject, bool> item in gameplayUiVisibility)
        {
            // Destroyed objects compare equal to null and are skipped; the rest return to their
            // saved activeSelf.
            if (item.Key != null) item.Key.SetActive(item.Value);
        }
        gameplayUiVisibility.Clear();
    }

    private void Show(LayoutEditResult result, bool refresh)
    {
        if (messageText != null)
        {
            messageText.text = result.reason;
            // Success shows green, failure shows red-orange.
            messageText.color = result.succeeded ? new Color(.38f, .9f, .55f) : new Color(1f, .42f, .35f);
        }
        if (refresh) Refresh();
    }

    private void Refresh()
    {
        if (manager == null || selectionText == null || manager.Profile == null) return;
        // Shows the mode: while placing, for example "PLACING  " plus the preview label in upper
        // case; with a Dining brush, "PAINT DINING"; otherwise "BUILD MODE".
        selectionText.text = manager.IsPlacing ? "PLACING  " + manager.PreviewLabel.ToUpperInvariant() : (zoneBrush == null ? "BUILD MODE" : "PAINT " + zoneBrush.Value.ToString().ToUpperInvariant());
        coinsText.text = "COINS  " + manager.Profile.coins;
    }
}
