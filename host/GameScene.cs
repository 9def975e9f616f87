using System;
using System.Collections.Generic;
using System.Reflection;
using KitchenRivals.Simulation;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The kitchen scene as the Unity scene file holds it: the chef, the counters (moved to the saved layout by the
/// RestaurantLayoutManager), the order service with its HUD, the customers and the dining crowd, audio, the
/// Kitchen Rat tips, the management dashboard and the pause menu.
/// </summary>
public static class GameScene
{
    // Grid cells of the starting kitchen (RestaurantLayoutManager: cell (x, y) sits at (-4.5 + 1.5x, 0, -8 + 1.5y)).
    static Vector3 Cell(int x, int y) => new Vector3(-4.5f + 1.5f * x, 0f, -8f + 1.5f * y);

    public static void Build()
    {
        var content = Scenes.Content;
        DressPrefabs(content);

        var camera = Place<Camera>("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(3f, 14f, -14f);
        camera.transform.LookAt(new Vector3(3f, 0f, -2f));
        camera.gameObject.AddComponent<AudioListener>();

        var deliveryManager = Place<DeliveryManager>("DeliveryManager").Set("contentCatalog", Scenes.Catalog);
        var input = Place<GameInput>("GameInput");

        var kitchen = SceneKit.Make("Kitchen").transform;
        var layout = Place<RestaurantLayoutManager>("RestaurantLayoutManager")
            .Set("deliveryManager", deliveryManager).Set("contentCatalog", Scenes.Catalog).Set("layoutSpace", kitchen);
        Kitchen(kitchen);
        var navMesh = SceneKit.Make("NavMesh");
        navMesh.AddComponent<NavMeshSurface>();
        navMesh.AddComponent<RestaurantNavMeshBaker>().Set("layout", layout);

        var player = SceneKit.Add<Player>("Player").Set("gameInput", input);
        player.transform.position = new Vector3(0f, 0f, -2f);
        player.GetKitchenObjectFollowTransform().localPosition = new Vector3(0f, 1.4f, 0.8f);
        player.gameObject.AddComponent<PlayerSound>();
        player.gameObject.AddComponent<PlayerUniformBranding>().Set("bodyRenderer", SceneKit.Make("Body", player.transform).AddComponent<MeshRenderer>());
        SceneKit.Make("PlayerVisual", player.transform).AddComponent<PlayerAnimator>().Set("player", player);

        var audio = Place<AudioManager>("AudioManager");
        var effects = new AudioSource[4];
        for (var i = 0; i < effects.Length; i++) effects[i] = Source("SoundEffect" + i, audio.transform);
        audio.Set("audioClipRefsSO", content.audioClipRefs).Set("soundEffectSources", effects).Set("musicSource", Source("Music", audio.transform));

        var wardrobe = Wardrobe();
        Place<NpcCustomerFlow>("NpcCustomerFlow")
            .Set("deliveryManager", deliveryManager).Set("customerPrefab", NpcPrefab<NpcAgent>("Customer"))
            .Set("spawnCorner", Point("SpawnCorner", new Vector3(12f, 0f, -2f)))
            .Set("exitPoint", Point("ExitPoint", new Vector3(12f, 0f, -5.5f)))
            .Set("clothTextures", wardrobe);
        Place<RestaurantAmbience>("RestaurantAmbience")
            .Set("layout", layout).Set("npcPrefab", NpcPrefab<NpcAmbientWalker>("Diner")).Set("clothTextures", wardrobe);

        Hud(deliveryManager);
        Scenes.Menu(false, deliveryManager, input);
    }

    /// <summary>The starting kitchen under the layout space: the crates, the plates and the trash along the back wall,
    /// a row behind the 11 x 7 layout grid (which knows only catalog equipment, so nothing is placed on them), the
    /// work counters in front, the delivery counter on the dining side. Equipment counters are then moved to the
    /// saved layout.</summary>
    public static void Kitchen(Transform layoutSpace)
    {
        var content = Scenes.Content;
        for (var i = 0; i < content.crates.Count; i++) Counter(content.crates[i], layoutSpace, 1, i, 7);
        Counter(content.platesCounter, layoutSpace, 1, 5, 7);
        Counter(content.trashCounter, layoutSpace, 1, 6, 7);
        Counter(content.clearCounter, layoutSpace, 1, 0, 2);
        Counter(content.cuttingCounter, layoutSpace, 1, 1, 2);
        Counter(content.stoveCounter, layoutSpace, 1, 2, 2);
        Counter(content.clearCounter, layoutSpace, 2, 5, 2);
        Counter(content.deliveryCounter, layoutSpace, 1, 6, 4);
    }

    static void Counter(BaseCounter prefab, Transform layoutSpace, int number, int x, int y)
    {
        var counter = UnityEngine.Object.Instantiate(prefab, layoutSpace);
        counter.name = prefab.name + "_" + number;
        counter.transform.position = Cell(x, y);
    }

    /// <summary>What the kitchen prefabs hold besides the counter (their visuals, progress bars and selection
    /// highlights) and the plate's ingredient icons. Done once per content build.</summary>
    public static void DressPrefabs(DefaultContent content)
    {
        if (content.clearCounter.GetComponentInChildren<SelectedClearCounterVisual>(true) != null) return;
        var counters = new List<BaseCounter> { content.clearCounter, content.cuttingCounter, content.stoveCounter, content.platesCounter, content.trashCounter, content.deliveryCounter };
        counters.AddRange(content.crates);
        foreach (var counter in counters)
        {
            var selected = SceneKit.Make("Selected", counter.transform);
            var highlight = SceneKit.Make("Highlight", selected.transform);
            highlight.SetActive(false);
            selected.AddComponent<SelectedClearCounterVisual>().Set("baseCounter", counter).Set("visualGameObjectArray", new[] { highlight });
        }
        foreach (var crate in content.crates)
        {
            var visual = SceneKit.Make("ContainerCounter_Visual", crate.transform);
            visual.AddComponent<Animator>();
            visual.AddComponent<ContainerCounterVisual>().Set("containerCounter", crate);
        }

        var cuttingVisual = SceneKit.Make("CuttingCounter_Visual", content.cuttingCounter.transform);
        cuttingVisual.AddComponent<Animator>();
        cuttingVisual.AddComponent<CuttingCounterVisual>().Set("cuttingCounter", content.cuttingCounter);
        ProgressBar(content.cuttingCounter);

        var stove = content.stoveCounter;
        var stoveOn = SceneKit.Make("StoveOnVisual", stove.transform);
        var sizzling = SceneKit.Make("SizzlingParticles", stove.transform);
        stoveOn.SetActive(false);
        sizzling.SetActive(false);
        stove.gameObject.AddComponent<StoveCounterVisual>().Set("stoveCounter", stove).Set("stoveGameObject", stoveOn).Set("particlesGameObject", sizzling);
        var sizzle = stove.gameObject.AddComponent<AudioSource>();
        sizzle.playOnAwake = false;
        sizzle.loop = true;
        sizzle.clip = AudioClip.Create("StoveSizzle", 44100, 1, 44100, false); // a blank placeholder, as the content's clips
        stove.gameObject.AddComponent<StoveCounterSound>().Set("stoveCounter", stove);
        ProgressBar(stove);

        var plates = content.platesCounter;
        SceneKit.Make("PlatesCounter_Visual", plates.transform).AddComponent<PlatesCounterVisual>()
            .Set("plateCounter", plates).Set("counterSpawningPoint", plates.GetKitchenObjectFollowTransform())
            .Set("platesVisualPrefab", StandIn.NewPrefab("PlateVisual").transform);

        var plate = content.plate.prefab.GetComponent<PlateKitchenObject>();
        var icons = SceneKit.Make("PlateIcons", plate.transform);
        icons.AddComponent<Canvas>();
        icons.AddComponent<LookAtCamera>();
        var iconTemplate = SceneKit.Add<PlateIconSingleUIVisual>(SceneKit.Make("IconTemplate", icons.transform));
        icons.AddComponent<PlateIconUIVisual>().Set("plateKitchenObject", plate).Set("iconTemplate", iconTemplate.transform);
    }

    static void ProgressBar(BaseCounter counter)
    {
        var canvas = SceneKit.Make("ProgressBarUI", counter.transform);
        canvas.transform.localPosition = new Vector3(0f, 2f, 0f);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<LookAtCamera>();
        var bar = SceneKit.Make("Bar", canvas.transform).AddComponent<Image>();
        canvas.AddComponent<ProgressBarUI>().Set("barImage", bar).Set("hasProgressGameObject", counter.gameObject);
    }

    /// <summary>A customer or diner: the agent on a NavMeshAgent, the body rig and the face rig with its named parts.</summary>
    static GameObject NpcPrefab<T>(string name) where T : Component
    {
        var npc = StandIn.NewPrefab(name);
        npc.AddComponent<T>();
        npc.AddComponent<NpcVisualRig>();
        SceneKit.Make("Body", npc.transform).AddComponent<MeshRenderer>();
        var head = SceneKit.Make("Head", npc.transform);
        head.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        head.AddComponent<MeshRenderer>();
        SceneKit.Make("Hair", head.transform).AddComponent<MeshRenderer>();
        SceneKit.Make("HatBrim", SceneKit.Make("Hat", head.transform).transform).AddComponent<MeshRenderer>();
        var face = SceneKit.Make("Face", head.transform);
        var parts = new[] { ("Eye_L", -0.1f, 0.1f), ("Eye_R", 0.1f, 0.1f), ("Brow_L", -0.1f, 0.2f), ("Brow_R", 0.1f, 0.2f), ("Mouth_L", -0.08f, -0.1f), ("Mouth_C", 0f, -0.12f), ("Mouth_R", 0.08f, -0.1f) };
        foreach (var (part, x, y) in parts) SceneKit.Make(part, face.transform).transform.localPosition = new Vector3(x, y, 0.25f);
        face.AddComponent<NpcFaceRig>();
        return npc;
    }

    static Texture2D[] Wardrobe()
    {
        var names = Enum.GetNames(typeof(NpcClothingStyle));
        var textures = new Texture2D[names.Length];
        for (var i = 0; i < names.Length; i++) textures[i] = new Texture2D(64, 64) { name = "Apron_" + names[i] };
        return textures;
    }

    static void Hud(DeliveryManager deliveryManager)
    {
        var canvas = SceneKit.Make("Canvas");
        canvas.AddComponent<Canvas>();

        var orders = SceneKit.Add<OrderTicketsView>("OrderTickets", canvas.transform);
        var requests = Field<Transform>(orders, "deliveryRequests");
        var template = Field<Transform>(orders, "deliveryRecipetemplate");
        template.SetParent(requests, false);
        var ticket = SceneKit.Add<DeliveryManagersingleVisual>(template.gameObject);
        WithImage(ticket, "iconTemplate").SetParent(Field<Transform>(ticket, "iconContainner"), false);
        WithImage(ticket, "remainingTimeBar");
        WithImage(ticket, "orderIcon");

        var stats = SceneKit.Add<DailyStatsView>("DailyStats", canvas.transform);
        var timer = SceneKit.Add<DayTimerView>("DayTimer", canvas.transform);
        var trend = SceneKit.Add<CityTrendView>("CityTrend", canvas.transform);
        var feedback = SceneKit.Add<CustomerFeedbackView>("CustomerFeedback", canvas.transform);
        Into(feedback, "customerFeedbackPanel", "customerFeedbackText");
        var results = SceneKit.Add<DayResultsView>("DayResults", canvas.transform);
        Into(results, "resultsPanel", "resultsText", "nextDayButton");
        Label(Field<Button>(results, "nextDayButton"));
        var tutorial = SceneKit.Add<KitchenRatTutorial>("KitchenRatTutorial", canvas.transform);
        Field<TMP_Text>(tutorial, "dismissLabel").transform.SetParent(Field<Button>(tutorial, "dismissButton").transform, false);

        SceneKit.Make("DeliveryManagerVisual", canvas.transform).AddComponent<DeliveryManagerVisual>()
            .Set("orders", orders).Set("stats", stats).Set("timer", timer).Set("trend", trend)
            .Set("feedback", feedback).Set("results", results).Set("tutorial", tutorial);
        Dashboard(canvas.transform);
    }

    /// <summary>The StaffManagementModal prefab: chrome, tab template, three row slots and the staff card template
    /// under the panel; the open button beside the panel.</summary>
    public static StaffManagementUI Dashboard(Transform parent)
    {
        var ui = SceneKit.Add<StaffManagementUI>("StaffManagement", parent);
        var panel = Field<GameObject>(ui, "panel").transform;
        var tab = Field<Button>(ui, "tabButtonTemplate");
        tab.transform.SetParent(Field<Transform>(ui, "tabContainer"), false);
        tab.gameObject.AddComponent<Image>();
        Label(tab);
        SceneKit.Make("BackgroundFill", SceneKit.Make("PanelBackground", tab.transform).transform).AddComponent<Image>();
        tab.gameObject.SetActive(false);
        var open = Field<GameObject>(ui, "openButtonObject");
        open.transform.SetParent(ui.transform, false);
        open.AddComponent<Button>();
        open.AddComponent<Image>();

        var rowType = typeof(StaffManagementUI).GetNestedType("RowSlot", BindingFlags.NonPublic);
        var rows = Array.CreateInstance(rowType, 3);
        var rowsRoot = SceneKit.Make("Rows", panel).transform;
        for (var i = 0; i < rows.Length; i++) rows.SetValue(Slot(rowType, rowsRoot, "Row" + i), i);
        ui.Set("rowSlots", rows);
        var cardType = typeof(StaffManagementUI).GetNestedType("StaffCardSlot", BindingFlags.NonPublic);
        return ui.Set("staffCardTemplate", Slot(cardType, SceneKit.Make("Cards", panel).transform, "StaffCard"));
    }

    /// <summary>A serialized slot (plain class of references): its root object, and a child per part named after
    /// the field (a label sits on its button).</summary>
    static object Slot(Type type, Transform parent, string name)
    {
        var slot = Activator.CreateInstance(type, true);
        var root = SceneKit.Make(name, parent);
        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
            if (field.FieldType == typeof(GameObject)) { field.SetValue(slot, root); continue; }
            var button = field.Name.EndsWith("Label") ? type.GetField(field.Name.Replace("Label", "Button")) : null;
            var holder = button != null ? ((Component)button.GetValue(slot)).transform : root.transform;
            var part = SceneKit.Make(field.Name, holder).AddComponent(field.FieldType);
            if (part is Button) part.gameObject.AddComponent<Image>(); // the button's own graphic
            field.SetValue(slot, part);
        }
        return slot;
    }

    static T Place<T>(string name) where T : Component => SceneKit.Make(name).AddComponent<T>();

    static Transform Point(string name, Vector3 position)
    {
        var point = SceneKit.Make(name).transform;
        point.position = position;
        return point;
    }

    static AudioSource Source(string name, Transform parent)
    {
        var source = SceneKit.Make(name, parent).AddComponent<AudioSource>();
        source.playOnAwake = false;
        return source;
    }

    /// <summary>Gives a Transform field's object an Image (which makes its transform a RectTransform) and
    /// points the field at the new transform.</summary>
    static Transform WithImage(Component owner, string field)
    {
        var image = Field<Transform>(owner, field).gameObject.AddComponent<Image>();
        owner.Set(field, image.transform);
        return image.transform;
    }

    static void Label(Button button) => SceneKit.Make("Label", button.transform).AddComponent<TextMeshProUGUI>();

    /// <summary>Moves the parts named by serialized fields under the first one (the panel they belong to).</summary>
    static void Into(Component owner, string panel, params string[] parts)
    {
        var target = Field<Component>(owner, panel, true);
        foreach (var part in parts) Field<Component>(owner, part, true).transform.SetParent(target.transform, false);
    }

    static T Field<T>(Component owner, string name, bool anyObject = false) where T : class
    {
        var value = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
        if (anyObject && value is GameObject go) return go.transform as T;
        return value as T;
    }
}
