/*
 * Keeps a grid-based restaurant layout stored in a profile in step with the counter objects in the
 * Unity scene, and runs one interactive place-or-move preview at a time. Awake builds equipment
 * lookups from the content catalog. Initialize, run from Start or when the scene context turns to
 * the restaurant, binds a profile, gives scene counters stable instance ids, then migrates and
 * normalizes saved cells before positioning or spawning counters. Edits go through
 * RestaurantLayoutEditor or RestaurantLayoutValidator against the profile. ApplyTransform then
 * poses the object, and SaveAndNotify saves the profile and raises Changed.
 */
using System;
using System.Collections.Generic;
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;

public sealed class RestaurantLayoutManager : MonoBehaviour
{
    /// <summary>
    /// GetCatalog builds new views on each call, and the fields are plain copies, so changing a
    /// view leaves the catalog untouched.
    /// </summary>
    public sealed class EquipmentView
    {
        public string id;
        public string displayName;
        public int purchasePrice;
    }

    /// <summary>
    /// Read only by MigrateLegacyGridCoordinates, together with LegacyCellSize, to turn version-1
    /// saved cells back into world positions.
    /// </summary>
    static readonly Vector3 LegacyGridOrigin = new Vector3(-8f, 0f, -6f);
    /// <summary>
    /// Used by WorldOrigin for profiles below CurrentGridVersion, and as the target grid when
    /// legacy coordinates are migrated.
    /// </summary>
    static readonly Vector3 GridOrigin = new Vector3(-4.5f, 0f, -5.5f);
    static readonly Vector3 SceneGridOrigin = new Vector3(-4.5f, 0f, -8f);
    /// <summary>
    /// Fresh layouts are stamped with this version, and profiles at or above it switch WorldOrigin
    /// to SceneGridOrigin.
    /// </summary>
    const int CurrentGridVersion = 3;
    const float LegacyCellSize = 1f;
    /// <summary>
    /// Cell (2, 1) lies 3 units along x and 1.5 along z from WorldOrigin.
    /// </summary>
    const float CellSize = 1.5f;

    [SerializeField] DeliveryManager deliveryManager;
    [SerializeField] GameContentCatalogSO contentCatalog;
    [SerializeField] RestaurantLayoutGrid layoutGrid;
    [SerializeField] Transform layoutSpace;

    /// <summary>
    /// Filled by BuildCatalog and compared ordinally, so ids are case-sensitive.
    /// </summary>
    readonly Dictionary<string, EquipmentDefinition> catalog = new Dictionary<string, EquipmentDefinition>(StringComparer.Ordinal);
    /// <summary>
    /// Scene counters get ids of the form "&lt;equipment&gt;-scene-&lt;n&gt;", and spawned ones
    /// "&lt;equipment&gt;-&lt;guid&gt;". Saved PlacedEquipmentState entries match objects through
    /// these keys.
    /// </summary>
    readonly Dictionary<string, BaseCounter> instances = new Dictionary<string, BaseCounter>(StringComparer.Ordinal);
    /// <summary>
    /// Prefab per equipment id, cloned for purchases and for saved entries that have no scene
    /// object.
    /// </summary>
    readonly Dictionary<string, BaseCounter> templates = new Dictionary<string, BaseCounter>(StringComparer.Ordinal);
    /// <summary>
    /// Horizontal pivot-to-bounds-center offset of each counter in its own unrotated frame. It is
    /// captured once and lets a model's visual center, not its pivot, sit on a cell.
    /// </summary>
    readonly Dictionary<BaseCounter, Vector3> modelCenterOffsets = new Dictionary<BaseCounter, Vector3>();
    IProfileRepository repository;
    RestaurantLayoutConfig config;
    RestaurantProfile profile;
    /// <summary>
    /// With the profile unchanged, a later Initialize returns early, so repeated context switches
    /// do not re-apply the layout.
    /// </summary>
    bool initialized;
    string selectedInstanceId;
    BaseCounter previewCounter;
    /// <summary>
    /// Working copy that validation writes into. The profile entry being moved is held in
    /// previewSourceState, which stays null for purchases.
    /// </summary>
    PlacedEquipmentState previewState;
    PlacedEquipmentState previewSourceState;
    Vector2Int previewCell;
    int previewTurns;
    /// <summary>
    /// Pose restored by CancelPreview when a move is abandoned.
    /// </summary>
    Vector3 previewOriginalPosition;
    Quaternion previewOriginalRotation;
    bool previewIsPurchase;
    bool previewValid;
    string previewMessage;

    Vector3 WorldOrigin
    {
        get
        {
            // With a version-3 profile and layoutSpace at (10, 0, 0), the origin is (5.5, 0, -8).
            Vector3 origin = profile != null && profile.layoutGridVersion >= CurrentGridVersion ? SceneGridOrigin : GridOrigin;
            return origin + (layoutSpace != null ? layoutSpace.position : Vector3.zero);
        }
    }

    public static RestaurantLayoutManager Instance { get; private set; }
    public event EventHandler Changed;
    public event EventHandler SelectionChanged;
    public string SelectedInstanceId { get { return selectedInstanceId; } }
    public RestaurantProfile Profile { get { return profile; } }
    public RestaurantLayoutConfig Config { get { return config; } }
    public float CellWorldSize { get { return CellSize; } }
    public Vector3 GridWorldOrigin { get { return WorldOrigin; } }
    public bool IsPlacing { get { return previewCounter != null; } }
    public bool IsPreviewValid { get { return previewValid; } }
    public string PreviewMessage { get { return previewMessage; } }
    public string PreviewLabel
    {
        get
        {
            EquipmentDefinition equipment;
            // Empty when nothing is being placed or the preview's equipment id is not in the
            // catalog.
            return previewState != null && catalog.TryGetValue(previewState.equipmentId, out equipment) ? equipment.displayName : string.Empty;
        }
    }

    void Awake()
    {
        // Unity skips Start on a behaviour disabled here, so without a catalog nothing else in
        // this class is set up and Instance stays unset.
        if (contentCatalog == null)
        {
            Debug.LogError("RestaurantLayoutManager requires a content catalog. Use Kitchen Rivals/Content/Wire Active Scene.", this);
            enabled = false;
            return;
        }
        Instance = this;
        // The balance asset's CreateProfile is handed over as a factory only when a balance
        // exists. Attach then fills repository and profile through ref.
        ProfileService.Configure(contentCatalog != null && contentCatalog.balance != null ? contentCatalog.balance.CreateProfile : (Func<RestaurantProfile>)null);
        ProfileService.Attach(ref repository, ref profile);
        BuildCatalog();
        // Fixed 11 by 7 grid. The entrance cell (4, 3) is also kept free by NormalizeGridOccupancy
        // and MigrateLegacyGridCoordinates.
        config = new RestaurantLayoutConfig
        {
            width = 11,
            height = 7,
            entrance = new GridCell(4, 3),
            requiredAccessCells = new List<GridCell>()
        };
    }

    void Start()
    {
        // Without a CitySceneContextDriver in the scene, the layout is set up at once. Otherwise
        // setup waits until the context is the restaurant, either now or through Changed.
        if (UnityEngine.Object.FindAnyObjectByType<CitySceneContextDriver>() == null)
        {
            Initialize();
            return;
        }
        CitySceneContext.Changed += Context_Changed;
        if (CitySceneContext.IsRestaurant)
        {
            Initialize();
        }
    }

    void Context_Changed(KitchenRivals.UI.CitySceneMode previous, KitchenRivals.UI.CitySceneMode current)
    {
        if (current == KitchenRivals.UI.CitySceneMode.Restaurant)
        {
            Initialize();
        }
    }

    void Initialize()
    {
        // The DeliveryManager's profile is preferred. The repository is read only when that is
        // missing.
        RestaurantProfile activeProfile = deliveryManager != null ? deliveryManager.Profile : null;
        if (activeProfile == null)
        {
            ProfileService.Configure(contentCatalog != null && contentCatalog.balance != null ? contentCatalog.balance.CreateProfile : (Func<RestaurantProfile>)null);
            ProfileService.Attach(ref repository, ref profile);
            activeProfile = ProfileService.Read(repository);
        }
        if (activeProfile == null)
        {
            return;
        }
        // A different profile object drops the id-to-object map and cached offsets so they are
        // rebuilt for it.
        if (!ReferenceEquals(profile, activeProfile))
        {
            profile = activeProfile;
            instances.Clear();
            modelCenterOffsets.Clear();
        }
        else if (initialized)
        {
            return;
        }
        initialized = true;
        // Collections must exist before ApplySavedLayout reads placedEquipment. Scene counters
        // must be registered first so saved "-scene-" ids bind to existing objects instead of
        // spawning copies.
        EnsureProfileCollections();
        RegisterSceneEquipment();
        ApplySavedLayout();
        ApplySavedZones();
    }

    void ApplySavedZones()
    {
        // Falls back to searching the scene when no grid is assigned, and does nothing if none
        // exists.
        RestaurantLayoutGrid grid = layoutGrid != null ? layoutGrid : UnityEngine.Object.FindAnyObjectByType<RestaurantLayoutGrid>();
        if (grid == null)
        {
            return;
        }
        grid.SetGridLinesVisible(false);
        grid.RefreshZones(this);
    }

    /// <summary>
    /// Unlike Initialize, this re-applies the saved layout on every call. Without a DeliveryManager
    /// it also re-reads the profile from the repository first.
    /// </summary>
    public void PrepareForEditing()
    {
        Initialize();
        if (deliveryManager == null && repository != null)
        {
            profile = ProfileService.Read(repository);
        }
        if (profile == null)
        {
            return;
        }
        EnsureProfileCollections();
        ApplySavedLayout();
    }

    void SaveProfile()
    {
        // When a DeliveryManager exists, it does the saving, so the repository is not written
        // here.
        if (deliveryManager != null)
        {
            deliveryManager.SaveRestaurantLayout();
            return;
        }
        ProfileService.Write(repository, profile);
    }

    void OnDestroy()
    {
        CitySceneContext.Changed -= Context_Changed;
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public List<EquipmentView> GetCatalog()
    {
        List<EquipmentView> views = new List<EquipmentView>();
        foreach (EquipmentDefinition definition in catalog.Values)
        {
            views.Add(new EquipmentView
            {
                id = definition.id,
                displayName = definition.displayName,
                purchasePrice = definition.purchasePrice
            });
        }
        // The ordinal compare puts uppercase letters before lowercase ones.
        views.Sort(delegate (EquipmentView left, EquipmentView right) { return string.Compare(left.displayName, right.displayName, StringComparison.Ordinal); });
        return views;
    }

    public string GetSelectedLabel()
    {
        PlacedEquipmentState state = FindState(selectedInstanceId);
        EquipmentDefinition equipment;
        // For example "Stove  •  cell 3, 2". The fallback prompt shows when nothing valid is
        // selected.
        return state != null && catalog.TryGetValue(state.equipmentId, out equipment)
            ? equipment.displayName + "  •  cell " + state.gridX + ", " + state.gridY
            : "Select equipment in the kitchen";
    }

    /// <summary>
    /// A counter that is not mapped clears the selection, and SelectionChanged still fires.
    /// </summary>
    public void Select(BaseCounter counter)
    {
        selectedInstanceId = null;
        foreach (KeyValuePair<string, BaseCounter> item in instances)
        {
            if (item.Value == counter)
            {
                selectedInstanceId = item.Key;
                break;
            }
        }
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public string GetEquipmentLabel(BaseCounter counter)
    {
        string id = GetInstanceId(counter);
        PlacedEquipmentState state = FindState(id);
        EquipmentDefinition equipment;
        return state != null && catalog.TryGetValue(state.equipmentId, out equipment) ? equipment.displayName : string.Empty;
    }

    public bool BeginMove(BaseCounter counter)
    {
        // Any earlier preview is cancelled first, so a half-placed purchase is destroyed rather
        // than left in the scene.
        CancelPreview();
        string id = GetInstanceId(counter);
        PlacedEquipmentState state = FindState(id);
        if (state == null)
        {
            return false;
        }
        selectedInstanceId = id;
        previewCounter = counter;
        previewSourceState = state;
        // A copy, so dragging the preview leaves the saved entry untouched until ConfirmPreview
        // writes into previewSourceState.
        previewState = new PlacedEquipmentState
        {
            instanceId = state.instanceId,
            equipmentId = state.equipmentId,
            gridX = state.gridX,
            gridY = state.gridY,
            quarterTurns = state.quarterTurns
        };
        previewCell = new Vector2Int(state.gridX, state.gridY);
        previewTurns = state.quarterTurns;
        previewOriginalPosition = counter.transform.position;
        previewOriginalRotation = counter.transform.rotation;
        previewIsPurchase = false;
        ValidateAndRenderPreview();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public bool TryGetZone(Vector2Int cell, out LayoutZoneType type)
    {
        return RestaurantZoning.TryGetZone(profile, cell.x, cell.y, out type);
    }

    public bool SetZone(Vector2Int cell, LayoutZoneType type)
    {
        if (!RestaurantZoning.TrySetZone(profile, config, cell.x, cell.y, type))
        {
            return false;
        }
        SaveAndNotify();
        return true;
    }

    /// <summary>
    /// Coins are only compared here. The profile is not changed until ConfirmPreview calls
    /// TryPlace.
    /// </summary>
    public LayoutEditResult BeginPurchase(string equipmentId)
    {
        CancelPreview();
        BaseCounter template;
        EquipmentDefinition definition;
        if (!templates.TryGetValue(equipmentId, out template) || !catalog.TryGetValue(equipmentId, out definition))
        {
            return Failure("No catalog prefab is available for that equipment.");
        }
        if (profile.coins < definition.purchasePrice)
        {
            return Failure("Not enough coins for " + definition.displayName + ".");
        }
        previewCounter = UnityEngine.Object.Instantiate(template, layoutSpace != null ? layoutSpace : transform);
        CaptureModelCenterOffset(previewCounter);
        previewCounter.name = definition.displayName + " (Preview)";
        previewCounter.gameObject.SetActive(true);
        // The "N" format gives 32 hex digits with no hyphens. The preview starts at cell (0, 0)
        // with no rotation.
        previewState = new PlacedEquipmentState { instanceId = equipmentId + "-" + Guid.NewGuid().ToString("N"), equipmentId = equipmentId, gridX = 0, gridY = 0, quarterTurns = 0 };
        previewCell = Vector2Int.zero;
        previewTurns = 0;
        previewIsPurchase = true;
        ValidateAndRenderPreview();
        return new LayoutEditResult { succeeded = true, reason = "Move the mouse over the grid and click to place.", remainingCoins = profile.coins, equipment = previewState };
    }

    /// <summary>
    /// Intersects a horizontal plane at the grid's height. Returns false when the ray is parallel
    /// to it or points away from it.
    /// </summary>
    public bool TryGetGridCell(Ray ray, out Vector2Int cell)
    {
        Plane plane = new Plane(Vector3.up, new Vector3(0, WorldOrigin.y, 0));
        if (!plane.Raycast(ray, out float distance)) { cell = default; return false; }
        // The cell is not clamped, so it can be negative or beyond the grid. The validator then
        // marks it invalid.
        cell = WorldToCell(ray.GetPoint(distance));
        return true;
    }

    public LayoutEditResult UpdatePreview(Vector2Int cell)
    {
        if (!IsPlacing) return Failure("Choose equipment first.");
        previewCell = cell;
        ValidateAndRenderPreview();
        return PreviewResult();
    }
    public LayoutEditResult RotatePreview()
    {
        if (!IsPlacing) return Failure("Choose equipment first.");
        // Cycles 0, 1, 2, 3 and back to 0.
        previewTurns = (previewTurns + 1) % 4;
        ValidateAndRenderPreview();
        return PreviewResult();
    }
    public LayoutEditResult ConfirmPreview()
    {
        if (!IsPlacing) return Failure("Choose equipment first.");
        // The last validation decides, so a confirm after an invalid hover returns that error and
        // keeps the preview open.
        if (!previewValid) return Failure(previewMessage);
        LayoutEditResult result;
        if (previewIsPurchase)
        {
            // TryPlace re-checks the placement against the profile. If it fails, the spawned clone
            // is destroyed instead of being kept.
            result = RestaurantLayoutEditor.TryPlace(profile, config, catalog, previewState.equipmentId, previewState.instanceId, previewCell.x, previewCell.y, previewTurns);
            if (result.succeeded) { previewCounter.name = catalog[previewState.equipmentId].displayName + " (Placed)"; instances[previewState.instanceId] = previewCounter; selectedInstanceId = previewState.instanceId; }
            else Destroy(previewCounter.gameObject);
        }
        else
        {
            // A move writes straight into the saved entry. The object already stands at the
            // preview pose, so no ApplyTransform is needed.
            previewSourceState.gridX = previewCell.x; previewSourceState.gridY = previewCell.y; previewSourceState.quarterTurns = previewTurns;
            result = new LayoutEditResult { succeeded = true, reason = catalog[previewSourceState.equipmentId].displayName + " placed.", remainingCoins = profile.coins, equipment = previewSourceState };
        }
        // Must run before previewCounter is cleared, since it reads that field.
        ClearPreviewTint();
        previewCounter = null; previewState = null; previewSourceState = null;
        if (result.succeeded) SaveAndNotify();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        return result;
    }
    public void CancelPreview()
    {
        if (previewCounter == null) return;
        ClearPreviewTint();
        // A purchase clone has no saved entry, so it is destroyed. A moved counter goes back to
        // its original pose.
        if (previewIsPurchase) Destroy(previewCounter.gameObject);
        else { previewCounter.transform.position = previewOriginalPosition; previewCounter.transform.rotation = previewOriginalRotation; }
        previewCounter = null; previewState = null; previewSourceState = null; previewMessage = string.Empty; previewValid = false;
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }
    public LayoutEditResult Sell(BaseCounter counter)
    {
        string id = GetInstanceId(counter);
        // Only counters registered in instances can be sold.
        if (string.IsNullOrEmpty(id)) return Failure("Select placed equipment before selling it.");
        selectedInstanceId = id;
        return SellSelected();
    }
    string GetInstanceId(BaseCounter counter)
    {
        // Linear reverse lookup over instances. Returns null for unmapped counters.
        if (counter == null) return null;
        foreach (KeyValuePair<string, BaseCounter> item in instances)
        {
            if (item.Value == counter) return item.Key;
        }
        return null;
    }
    void ValidateAndRenderPreview()
    {
        previewState.gridX = previewCell.x; previewState.gridY = previewCell.y; previewState.quarterTurns = previewTurns;
        List<PlacedEquipmentState> candidate = new List<PlacedEquipmentState>();
        // The candidate layout is every saved entry except the one being moved, or all of them for
        // a purchase, plus the preview at its current cell and turns. The whole layout is then
        // checked together.
        foreach (PlacedEquipmentState state in profile.placedEquipment) if (state != null && (previewIsPurchase || state.instanceId != previewState.instanceId)) candidate.Add(state);
        candidate.Add(new PlacedEquipmentState { instanceId = previewState.instanceId, equipmentId = previewState.equipmentId, gridX = previewCell.x, gridY = previewCell.y, quarterTurns = previewTurns });
        LayoutValidationResult validation = RestaurantLayoutValidator.Validate(config, candidate, catalog);
        previewValid = validation.isValid;
        // Only the first validation error is shown.
        previewMessage = previewValid ? "Valid placement — click to confirm." : validation.errors[0];
        ApplyPreviewTransform();
        // Translucent green for valid and red for invalid.
        ApplyPreviewTint(previewValid ? new Color(0.2f, 1f, 0.42f, 0.72f) : new Color(1f, 0.18f, 0.14f, 0.72f));
    }
    LayoutEditResult PreviewResult()
    {
        return new LayoutEditResult { succeeded = previewValid, reason = previewMessage, remainingCoins = profile.coins, equipment = previewState };
    }
    void ApplyPreviewTransform()
    {
        ApplyTransform(previewState, previewCounter);
    }
    void ApplyPreviewTint(Color color)
    {
        // MaterialPropertyBlock overrides per renderer leave the shared materials unchanged. Both
        // _BaseColor and _Color are set, so shaders using either name are tinted.
        foreach (Renderer renderer in previewCounter.GetComponentsInChildren<Renderer>())
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            block.SetColor("_BaseColor", color);
            block.SetColor("_Color", color);
            renderer.SetPropertyBlock(block);
        }
    }
    void ClearPreviewTint()
    {
        if (previewCounter == null) return;
        // A null block removes the preview overrides.
        foreach (Renderer renderer in previewCounter.GetComponentsInChildren<Renderer>()) renderer.SetPropertyBlock(null);
    }

    public LayoutEditResult MoveSelected(int deltaX, int deltaY)
    {
        PlacedEquipmentState state = FindState(selectedInstanceId);
        if (state == null) return Failure("Select equipment before moving it.");
        // Relative nudge. For example (+1, 0) asks the editor to move the selection one cell along
        // x.
        LayoutEditResult result = RestaurantLayoutEditor.TryMove(profile, config, catalog, state.instanceId, state.gridX + deltaX, state.gridY + deltaY);
        Commit(result);
        return result;
    }

    public LayoutEditResult RotateSelected()
    {
        if (string.IsNullOrEmpty(selectedInstanceId)) return Failure("Select equipment before rotating it.");
        LayoutEditResult result = RestaurantLayoutEditor.TryRotate(profile, config, catalog, selectedInstanceId);
        Commit(result);
        return result;
    }

    /// <summary>
    /// Equipment flagged requiredForService in the content catalog is refused before the editor is
    /// called.
    /// </summary>
    public LayoutEditResult SellSelected()
    {
        PlacedEquipmentState state = FindState(selectedInstanceId);
        if (state == null) return Failure("Select equipment before selling it.");
        if (contentCatalog.equipment.Exists(delegate (EquipmentDefinitionSO item) { return item.id == state.equipmentId && item.requiredForService; }))
        {
            return Failure("This equipment is required for service.");
        }
        LayoutEditResult result = RestaurantLayoutEditor.TrySell(profile, catalog, selectedInstanceId);
        BaseCounter counter;
        if (result.succeeded && instances.TryGetValue(selectedInstanceId, out counter))
        {
            // The sold counter is deactivated, not destroyed, and then unmapped.
            counter.gameObject.SetActive(false);
            instances.Remove(selectedInstanceId);
            selectedInstanceId = null;
            SaveAndNotify();
        }
        return result;
    }

    /// <summary>
    /// Scans rows from y = 0 and cells from x = 0 within each row, and takes the first cell
    /// TryPlace accepts. A counter is spawned only after that success.
    /// </summary>
    public LayoutEditResult Buy(string equipmentId)
    {
        BaseCounter template;
        if (!templates.TryGetValue(equipmentId, out template))
        {
            return Failure("No catalog prefab is available for that equipment.");
        }
        for (int y = 0; y < config.height; y++)
        {
            for (int x = 0; x < config.width; x++)
            {
                // A new guid is made per attempt, so a failed attempt leaves no id behind.
                string instanceId = equipmentId + "-" + Guid.NewGuid().ToString("N");
                LayoutEditResult result = RestaurantLayoutEditor.TryPlace(profile, config, catalog, equipmentId, instanceId, x, y, 0);
                if (result.succeeded)
                {
                    BaseCounter counter = UnityEngine.Object.Instantiate(
                        template,
                        layoutSpace != null ? layoutSpace : transform);
                    CaptureModelCenterOffset(counter);
                    counter.name = catalog[equipmentId].displayName + " (Placed)";
                    counter.gameObject.SetActive(true);
                    instances[instanceId] = counter;
                    selectedInstanceId = instanceId;
                    ApplyTransform(result.equipment, counter);
                    SaveAndNotify();
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
                    return result;
                }
            }
        }
        return Failure("No valid reachable cell is available.");
    }

    void RegisterSceneEquipment()
    {
        BaseCounter[] sceneCounters = layoutSpace != null
            ? layoutSpace.GetComponentsInChildren<BaseCounter>(true)
            : UnityEngine.Object.FindObjectsByType<BaseCounter>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        // Sorting by hierarchy path makes the per-equipment ordinals repeatable between loads. For
        // example "Kitchen/StoveA" and "Kitchen/StoveB" become stove-scene-0 and stove-scene-1.
        Array.Sort(sceneCounters, delegate (BaseCounter left, BaseCounter right)
        {
            return string.Compare(
                HierarchyPath(left.transform),
                HierarchyPath(right.transform),
                StringComparison.Ordinal);
        });
        Dictionary<string, int> counts =
            new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (BaseCounter counter in sceneCounters)
        {
            string equipmentId = EquipmentId(counter);
            // Counters whose equipment is not in the catalog are never registered and so can't be
            // edited.
            if (!catalog.ContainsKey(equipmentId))
            {
                continue;
            }
            int ordinal;
            // TryGetValue leaves ordinal at 0 for the first counter of a kind.
            counts.TryGetValue(equipmentId, out ordinal);
            counts[equipmentId] = ordinal + 1;
            string instanceId = equipmentId + "-scene-" + ordinal;
            instances[instanceId] = counter;
            CaptureModelCenterOffset(counter);
        }
    }

    void ApplySavedLayout()
    {
        // Fresh means version 0 with no saved equipment. Such a profile is seeded from where the
        // scene counters stand instead of being migrated.
        bool isFreshLayout = profile.layoutGridVersion == 0 &&
            profile.placedEquipment.Count == 0;
        bool normalized = false;
        // Only non-fresh profiles below version 2 hold cells on the legacy 1-unit grid.
        if (!isFreshLayout && profile.layoutGridVersion < 2)
        {
            MigrateLegacyGridCoordinates();
            profile.layoutGridVersion = 2;
            normalized = true;
        }
        // Runs even without migration, so overlapping or out-of-range saved cells are repaired on
        // every apply.
        normalized |= NormalizeGridOccupancy();
        if (normalized)
        {
            SaveProfile();
        }
        if (isFreshLayout)
        {
            profile.layoutGridVersion = CurrentGridVersion;
            foreach (KeyValuePair<string, BaseCounter> item in instances)
            {
                if (!item.Value.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // The footprint center is the pivot plus the cached offset turned by the current
                // rotation, the inverse of ApplyTransform.
                Vector3 footprintCenter = item.Value.transform.position +
                    (item.Value.transform.rotation * modelCenterOffsets[item.Value]);
                Vector2Int cell = WorldToCell(footprintCenter);
                profile.placedEquipment.Add(new PlacedEquipmentState
                {
                    instanceId = item.Key,
                    equipmentId = EquipmentId(item.Value),
                    gridX = Mathf.Clamp(cell.x, 0, config.width - 1),
                    gridY = Mathf.Clamp(cell.y, 0, config.height - 1),
                    quarterTurns = Mathf.RoundToInt(
                        item.Value.transform.eulerAngles.y / 90f) % 4
                });
            }
            profile.layoutGridVersion = CurrentGridVersion;
            NormalizeGridOccupancy();
            SaveProfile();
        }
        HashSet<string> savedIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (PlacedEquipmentState state in profile.placedEquipment)
        {
            if (state == null || !catalog.ContainsKey(state.equipmentId))
            {
                continue;
            }
            // Entries skipped above are not added here, so their objects get hidden by the loop
            // below.
            savedIds.Add(state.instanceId);
            BaseCounter counter;
            // A saved entry with no object, for example a purchase from an earlier session, is
            // rebuilt from its template.
            if (!instances.TryGetValue(state.instanceId, out counter))
            {
                BaseCounter template;
                if (!templates.TryGetValue(state.equipmentId, out template))
                {
                    continue;
                }
                counter = UnityEngine.Object.Instantiate(
                    template,
                    layoutSpace != null ? layoutSpace : transform);
                CaptureModelCenterOffset(counter);
                counter.name = catalog[state.equipmentId].displayName + " (Restored)";
                counter.gameObject.SetActive(true);
                instances[state.instanceId] = counter;
            }
            counter.gameObject.SetActive(true);
            ApplyTransform(state, counter);
        }
        // Mapped counters with no saved entry, such as a sold scene counter, are hidden.
        foreach (KeyValuePair<string, BaseCounter> item in instances)
        {
            if (!savedIds.Contains(item.Key))
            {
                item.Value.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Legacy (4, 2) becomes world (-4, 0, -4). This maps to x = round(0.5 / 1.5) = 0 and y =
    /// round(1.5 / 1.5) = 1, then moves to the nearest free cell.
    /// </summary>
    void MigrateLegacyGridCoordinates()
    {
        // The entrance starts occupied, so no entry is moved onto it.
        HashSet<string> occupied = new HashSet<string>(StringComparer.Ordinal)
        {
            config.entrance.x + ":" + config.entrance.y
        };
        foreach (PlacedEquipmentState state in profile.placedEquipment)
        {
            if (state == null)
            {
                continue;
            }
            Vector3 center = LegacyGridOrigin + new Vector3(
                state.gridX * LegacyCellSize,
                0f,
                state.gridY * LegacyCellSize);
            int desiredX = Mathf.Clamp(Mathf.RoundToInt(
                (center.x - GridOrigin.x) / CellSize), 0, config.width - 1);
            int desiredY = Mathf.Clamp(Mathf.RoundToInt(
                (center.z - GridOrigin.z) / CellSize), 0, config.height - 1);
            Vector2Int cell = FindNearestFreeCell(desiredX, desiredY, occupied);
            state.gridX = cell.x;
            state.gridY = cell.y;
            occupied.Add(cell.x + ":" + cell.y);
        }
    }

    /// <summary>
    /// Searches rings of growing Manhattan distance, scanning rows from y = 0 within each ring. A
    /// radius below width plus height covers the whole grid from any in-grid cell. If every cell is
    /// taken, the desired cell is returned even though it is occupied.
    /// </summary>
    Vector2Int FindNearestFreeCell(
        int desiredX,
        int desiredY,
        HashSet<string> occupied)
    {
        for (int radius = 0;
             radius < config.width + config.height;
             radius++)
        {
            for (int y = 0; y < config.height; y++)
            {
                for (int x = 0; x < config.width; x++)
                {
                    if (Mathf.Abs(x - desiredX) + Mathf.Abs(y - desiredY) != radius)
                    {
                        continue;
                    }
                    if (!occupied.Contains(x + ":" + y))
                    {
                        return new Vector2Int(x, y);
                    }
                }
            }
        }
        return new Vector2Int(desiredX, desiredY);
    }

    /// <summary>
    /// Only the moved or rotated entry's object is re-posed, and only when it is mapped.
    /// </summary>
    void Commit(LayoutEditResult result)
    {
        if (!result.succeeded || result.equipment == null)
        {
            return;
        }
        BaseCounter counter;
        if (instances.TryGetValue(result.equipment.instanceId, out counter))
        {
            ApplyTransform(result.equipment, counter);
        }
        SaveAndNotify();
    }

    void SaveAndNotify()
    {
        SaveProfile();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Clamps each catalog entry into the grid and gives each one its own anchor cell, with the
    /// entrance kept free. Earlier list entries win contested cells. Returns true if any entry
    /// moved, so callers know to save.
    /// </summary>
    bool NormalizeGridOccupancy()
    {
        HashSet<string> occupied = new HashSet<string>(StringComparer.Ordinal)
        {
            config.entrance.x + ":" + config.entrance.y
        };
        bool changed = false;
        foreach (PlacedEquipmentState state in profile.placedEquipment)
        {
            if (state == null || !catalog.ContainsKey(state.equipmentId))
            {
                continue;
            }
            int desiredX = Mathf.Clamp(state.gridX, 0, config.width - 1);
            int desiredY = Mathf.Clamp(state.gridY, 0, config.height - 1);
            Vector2Int cell = FindNearestFreeCell(desiredX, desiredY, occupied);
            if (state.gridX != cell.x || state.gridY != cell.y)
            {
                state.gridX = cell.x;
                state.gridY = cell.y;
                changed = true;
            }
            occupied.Add(cell.x + ":" + cell.y);
        }
        return changed;
    }

    /// <summary>
    /// Cached per counter, so later calls do nothing. Enabled, active colliders are used first. If
    /// there are none, renderer bounds are used, including inactive renderers.
    /// </summary>
    void CaptureModelCenterOffset(BaseCounter counter)
    {
        if (counter == null || modelCenterOffsets.ContainsKey(counter))
        {
            return;
        }
        bool found = false;
        Bounds bounds = new Bounds(counter.transform.position, Vector3.zero);
        foreach (Collider collider in counter.GetComponentsInChildren<Collider>(true))
        {
            // A disabled or inactive collider's bounds are empty at the world origin.
            if (!collider.enabled || !collider.gameObject.activeInHierarchy)
            {
                continue;
            }
            if (!found)
            {
                bounds = collider.bounds;
                found = true;
            }
            else
            {
                bounds.Encapsulate(collider.bounds);
            }
        }
        if (!found)
        {
            foreach (Renderer renderer in counter.GetComponentsInChildren<Renderer>(true))
            {
                if (!found)
                {
                    bounds = renderer.bounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }
        }
        // Un-rotating stores the offset in the counter's own frame, so ApplyTransform can rotate
        // it for any quarter turn.
        Vector3 offset = found
            ? Quaternion.Inverse(counter.transform.rotation) *
                (bounds.center - counter.transform.position)
            : Vector3.zero;
        // Only horizontal alignment matters, so placement never shifts the height.
        offset.y = 0f;
        modelCenterOffsets[counter] = offset;
    }

    void ApplyTransform(PlacedEquipmentState state, BaseCounter counter)
    {
        CaptureModelCenterOffset(counter);
        Quaternion rotation = Quaternion.Euler(0f, state.quarterTurns * 90f, 0f);
        // Keeps the counter's current height and changes only x and z.
        Vector3 footprintCenter = WorldOrigin + new Vector3(
            state.gridX * CellSize,
            counter.transform.position.y - WorldOrigin.y,
            state.gridY * CellSize);
        Vector3 rotatedOffset = rotation * modelCenterOffsets[counter];
        // With offset (0.5, 0, 0) and one quarter turn, rotatedOffset is (0, 0, -0.5). The pivot
        // then lands 0.5 along +z from the cell center, so the model's center sits on the cell.
        counter.transform.position = footprintCenter -
            new Vector3(rotatedOffset.x, 0f, rotatedOffset.z);
        counter.transform.rotation = rotation;
    }

    Vector2Int WorldToCell(Vector3 position)
    {
        // Rounds to the nearest cell center and does not clamp. An x offset of 2.2 gives 1.47,
        // which rounds to 1.
        return new Vector2Int(
            Mathf.RoundToInt((position.x - WorldOrigin.x) / CellSize),
            Mathf.RoundToInt((position.z - WorldOrigin.z) / CellSize));
    }

    PlacedEquipmentState FindState(string instanceId)
    {
        // Null or empty ids return null without searching.
        return string.IsNullOrEmpty(instanceId)
            ? null
            : profile.placedEquipment.Find(delegate (PlacedEquipmentState item)
            {
                return item != null && item.instanceId == instanceId;
            });
    }

    LayoutEditResult Failure(string reason)
    {
        // Coins are reported as 0 when no profile is bound.
        return new LayoutEditResult
        {
            succeeded = false,
            reason = reason,
            remainingCoins = profile != null ? profile.coins : 0
        };
    }

    void EnsureProfileCollections()
    {
        RestaurantZoning.EnsureDefaults(profile);
        if (profile.placedEquipment == null) profile.placedEquipment = new List<PlacedEquipmentState>();
        if (profile.ownedEquipmentIds == null) profile.ownedEquipmentIds = new List<string>();
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate equipment id.
    /// </summary>
    void BuildCatalog()
    {
        catalog.Clear();
        templates.Clear();
        foreach (EquipmentDefinitionSO definition in contentCatalog.equipment)
        {
            catalog.Add(definition.id, definition.ToDefinition());
            templates.Add(definition.id, definition.prefab);
        }
    }

    static string EquipmentId(BaseCounter counter)
    {
        // A counter without an EquipmentDefinition never matches a catalog key in
        // RegisterSceneEquipment.
        return counter.EquipmentDefinition == null ? string.Empty : counter.EquipmentDefinition.id;
    }

    static string HierarchyPath(Transform transform)
    {
        // Builds paths such as "Root/Child/Leaf" by walking up the parents.
        string path = transform.name;
        while (transform.parent != null)
        {
            transform = transform.parent;
            path = transform.name + "/" + path;
        }
        return path;
    }
}
