/*
 * Builds the Game scene: the world singletons, the particle and entity prefabs, the environment, a
 * disabled player with a head camera, the input and map optimizer, and the Game and
 * MultiplayerGame objects that reference them. Hud and Toolbox build the HUD prefab tree with the
 * UiParts helpers, set the captions that the generated labels lack, and deactivate every window so
 * it starts hidden. Throughout, references are assigned by hand before Fill or Done runs, because
 * Fill creates a child only for a component reference that is still unset. Objects made with Bare
 * or Prefab are prefabs outside the scene, while Child objects sit under their parent.
 */
using System.Linq;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;
using static UiParts;

// The "Game" scene as saved: the world objects, the player with its camera, and the HUD prefab that
// Game instantiates.
public static class GameScene
{
    public static void Build()
    {
        new GameObject("TimeController").AddComponent<TimeController>();
        var map = new GameObject("Map").AddComponent<Map>();
        new GameObject("Level").AddComponent<Level>();
        new GameObject("ChunkProcessor").AddComponent<ChunkProcessor>();
        new GameObject("SavedChunks").AddComponent<SavedChunks>();
        new GameObject("MemoryController").AddComponent<MemoryController>();
        // Add is used rather than AddComponent so that Fill creates children for
        // ParticleGenerator's unset references; this is why TorchParticle and FurnaceParticle
        // already exist on the next lines.
        var particles = Add<ParticleGenerator>(new GameObject("ParticleGenerator"));
        // Both particle children are generated the same way, so only the furnace one is given its
        // type here.
        particles.FurnaceParticle.Type = ParticleType.EnumParticleType.FurnaceParticle;
        foreach (ParticleType type in new[] { particles.TorchParticle, particles.FurnaceParticle })
            Child(type.transform, "Flame").AddComponent<ParticleSystem>();
        Add<BlockCrushParticles>(new GameObject("BlockCrushParticles"));
        // Add fills the library, and Entities then replaces its material arrays and builds the
        // entity prefabs.
        Entities(Add<MaterialsLibrary>(new GameObject("MaterialsLibrary")));
        var environment = Add<Environment>(new GameObject("Environment"));
        environment.Clouds = Child(environment.transform, "Clouds");

        var player = new GameObject("Player").AddComponent<Player>();
        // The player is left disabled, so Unity calls none of its per-frame methods until
        // something enables it.
        player.enabled = false;
        var head = Child<Camera>(player.transform, "Head");
        // The MainCamera tag makes Camera.main return this head camera.
        head.tag = "MainCamera";
        player.Head = head.transform;
        player.Head.localPosition = new Vector3(0f, player.EyeHeight, 0f);
        Child<Animation>(Child<PlayerModel>(player.transform, "Model").transform, "Animation");
        // Fill runs after Head and Model exist and creates children only for the player's
        // references that are still unset.
        Fill(player);

        var input = new GameObject("PlayerInput").AddComponent<PlayerInput>();
        var optimizer = Add<MapOptimizer>(new GameObject("MapOptimizer"));

        var game = new GameObject("Game").AddComponent<Game>();
        game.Map = map;
        game.MapOptimizer = optimizer;
        game.Player = player;
        game.Environment = environment;
        game.UserInput = input;
        // The HUD is a prefab outside the scene; Game gets the prefab, not an instance.
        game.HUDPrefab = Hud();

        // The saved scene always holds it: it removes itself in Awake outside multiplayer.
        var multiplayer = new GameObject("MultiplayerGame").AddComponent<MultiplayerGame>();
        multiplayer.Map = map;
        multiplayer.UserInput = input;
        multiplayer.MapOptimizer = optimizer;
        multiplayer.EnemyPrefab = Prefab<Enemy>("Enemy");
    }

    // The entity list: a prefab of every creature (a placeholder mesh with its animation) and of the
    // dropped item, the soul effect, and the creatures' skins.
    private static void Entities(MaterialsLibrary library)
    {
        // Every Material[] field of the library is set to a one-element array holding this
        // shader-less material, which is also shared by every mob renderer and the soul effect.
        var blank = new Material((Shader)null);
        foreach (var field in typeof(MaterialsLibrary).GetFields().Where(f => f.FieldType == typeof(Material[])))
            field.SetValue(library, new[] { blank });
        var list = new GameObject("EntityList").AddComponent<EntityList>();
        // Each concrete Entity subclass except Player gets a prefab named after its type, with
        // that type added as a component.
        list.Prefabs = typeof(Entity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Entity)) && !t.IsAbstract && t != typeof(Player))
            .Select(t => (Entity)EngineLoop.CreatePrefab(t.Name).AddComponent(t)).ToArray();
        foreach (Mob mob in list.Prefabs.OfType<Mob>())
        {
            Transform model = Child(mob.transform, "Model").transform;
            model.gameObject.AddComponent<Animation>();
            GameObject renderers = Child(model, "Renderers");
            // Sheep get a SkinnedMeshRenderer, which is already a Renderer; other mobs get a
            // MeshFilter, and the next line then adds a MeshRenderer because no Renderer exists
            // yet.
            if (mob is Sheep)
                renderers.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
            else
                renderers.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            (renderers.GetComponent<Renderer>() ?? renderers.AddComponent<MeshRenderer>()).sharedMaterial = blank;
            // The cast to ImportedModel holds for both cases, so SheepModel derives from
            // ImportedModel.
            var imported = (ImportedModel)model.gameObject.AddComponent(mob is Sheep ? typeof(SheepModel) : typeof(ImportedModel));
            imported.RenderersContainer = renderers.transform;
            if (mob is Sheep)
                Set(imported, "ShavedMesh", new Mesh());
            if (mob is PumpkinHead pumpkin)
            {
                pumpkin.HeadPrefab = Bare<PumpkinHeadStub>("PumpkinHeadStub");
                // The neck and the hand share one transform.
                pumpkin.NeckPlace = pumpkin.HandPlace = Child(model, "NeckPlace").transform;
            }
        }
        // The soul effect is its own prefab, with its soul transform, particle system, emitter and
        // mesh children made by hand.
        GameObject soul = EngineLoop.CreatePrefab("SoulFx");
        list.SoulFx = soul.AddComponent<SoulFx>();
        list.SoulFx.Soul = Child(soul.transform, "Soul").transform;
        list.SoulFx.SoulParticles = Child(soul.transform, "Particles").AddComponent<ParticleSystem>();
        Child(soul.transform, "Emitter").AddComponent<ParticleEmitter>();
        Child(soul.transform, "Mesh").AddComponent<MeshFilter>();
        list.SoulFx.SoulMaterial = list.SoulFx.CorpseMaterial = blank;
    }

    private static HUD Hud()
    {
        // Bare leaves the HUD unfilled so the references assigned below are kept; Done(hud) near
        // the end fills only what is still unset.
        var hud = Bare<HUD>("HUD");
        Transform t = hud.transform;
        hud.CubeCursor = Child<CubeCursor>(t, "CubeCursor");
        hud.CubeCursor.gameObject.AddComponent<MeshRenderer>();
        // Both cursor materials use shaders looked up by name with Shader.Find.
        hud.CubeCursor.CubeCursorMaterial = new Material(Shader.Find("Cursor"));
        hud.CubeCursor.BreakCursorMaterial = new Material(Shader.Find("BreakCursor"));
        hud.FadeSprite = Child<UISprite>(t, "FadeSprite").gameObject.AddComponent<TweenColor>();
        hud.DamageSprite = Child<UISprite>(t, "DamageSprite").gameObject.AddComponent<TweenColor>();
        Child<ItemGO>(t, "ItemGO", 300f, -250f);
        hud.MenuBtn = Button(t, "MenuBtn", 600f, 330f);
        hud.FlyBtn = Button(t, "FlyBtn", 500f, 330f);
        hud.ChatBtn = Button(t, "ChatBtn", 400f, 330f);
        hud.ReportAbuseBtn = Button(t, "ReportAbuseBtn", 300f, 330f);
        hud.JumpBtn = Button(t, "JumpBtn", 580f, -200f);
        hud.SneakBtn = Button(t, "SneakBtn", 580f, -300f);
        foreach (UIButtonAdv button in new[] { hud.MenuBtn, hud.FlyBtn, hud.ChatBtn, hud.ReportAbuseBtn, hud.JumpBtn, hud.SneakBtn })
            button.Label.text = button.name.Replace("Btn", "");
        hud.Joystick = Child<Joystick>(t, "Joystick", -500f, -250f);
        hud.Joystick.Thumb = Child(hud.Joystick.transform, "Thumb").transform;
        hud.Loader = Spinner(Child<Loader>(t, "Loader"));
        hud.Toolbox = Toolbox(t);
        // Each stats row gets ten sprites named "0" to "9", 20 units apart; the rows are found
        // again by name to add their components.
        foreach (string row in new[] { "ArmorUI", "LivesUI", "HungerUI" })
        {
            GameObject stats = Child(t, row, -600f, 330f);
            for (int i = 0; i < 10; i++)
                Child<UISprite>(stats.transform, i.ToString(), 20f * i, 0f);
        }
        hud.ArmorUI = t.Find("ArmorUI").gameObject.AddComponent<ArmorUI>();
        hud.LivesUI = t.Find("LivesUI").gameObject.AddComponent<LivesUI>();
        hud.HungerUI = t.Find("HungerUI").gameObject.AddComponent<HungerUI>();

        hud.GameMenuWnd = Child(t, "GameMenuWnd").AddComponent<GameMenuWnd>();
        hud.GameMenuWnd.Content = Child<UITablePositioned>(hud.GameMenuWnd.transform, "Content");
        Label(hud.GameMenuWnd.Content.transform, "0.Label");
        Transform content = hud.GameMenuWnd.Content.transform;
        hud.GameMenuWnd.BackToGameBtn = Button(content, "BackToGameBtn");
        hud.GameMenuWnd.PlayersListBtn = Button(content, "PlayersListBtn");
        hud.GameMenuWnd.QuitBtn = Button(content, "QuitBtn");
        hud.GameMenuWnd.OptionsBtn = Button(content, "OptionsBtn");
        hud.GameMenuWnd.ReportAbuseBtn = Button(content, "ReportAbuseBtn");
        hud.GameMenuWnd.ClearChatBtn = Button(content, "ClearChatBtn");
        // Fill runs after the six buttons are assigned, so only the remaining references are
        // generated.
        Fill(hud.GameMenuWnd);
        hud.GameMenuWnd.ClearChatBtn.Label.text = "Clear chat";
        // Add fills the DieWnd's unset references, so the label and buttons read on the next lines
        // are generated children.
        hud.DieWnd = Child<DieWnd>(t, "DieWnd");
        hud.DieWnd.DieLbl.text = "You died!";
        hud.DieWnd.RespawnBtn.Label.text = "Respawn";
        hud.DieWnd.QuitBtn.Label.text = "Quit to title";

        // One message prefab is shared by the chat window and the system message window.
        var message = Prefab<OnScreenMessage>("OnScreenMessage");
        hud.ChatWnd = Child(t, "ChatWnd", -600f, 250f).AddComponent<OnScreenMessagesScrollableWnd>();
        GameObject scroll = Child(hud.ChatWnd.transform, "Scroll");
        Add<UIPanel>(scroll);
        scroll.AddComponent<UIScrollViewAdv>();
        // UITable and _background are non-public fields, so they are set with Set.
        Set(hud.ChatWnd, "UITable", Child<UITablePositioned>(scroll.transform, "Table"));
        Set(hud.ChatWnd, "_background", Child<UISprite>(hud.ChatWnd.transform, "Background"));
        hud.ChatWnd.transform.Find("Background").gameObject.AddComponent<BoxCollider>();
        hud.ChatWnd.OnScreenMessage = message;
        hud.SystemMessagesWnd = Child(t, "SystemMessagesWnd", 0f, 200f).AddComponent<OnScreenMessagesWnd>();
        Set(hud.SystemMessagesWnd, "UITable", Child<UITablePositioned>(hud.SystemMessagesWnd.transform, "Table"));
        hud.SystemMessagesWnd.OnScreenMessage = message;

        // These windows start as separate prefabs and are moved under the HUD further down.
        hud.MessageWnd = Done(Window<MessageWnd>("MessageWnd"));
        hud.DialogWnd = Done(Window<DialogWnd>("DialogWnd"));
        hud.InputWnd = Done(Window<InputWnd>("InputWnd"));
        // The options window is the same builder the main menu uses.
        hud.OptionsWnd = MenuScene.OptionsWnd();
        hud.PlayersListWnd = Child(t, "PlayersListWnd").AddComponent<PlayersListWnd>();
        hud.PlayersListWnd.ListItem = Prefab<ListItem>("ListItem");
        Fill(hud.PlayersListWnd);
        hud.ReportAbuseWnd = Child(t, "ReportAbuseWnd").AddComponent<ReportAbuseWnd>();
        // The report window reuses the players list row prefab.
        hud.ReportAbuseWnd.ListItem = hud.PlayersListWnd.ListItem;
        Fill(hud.ReportAbuseWnd);
        foreach (Component window in new Component[] { hud.MessageWnd, hud.DialogWnd, hud.InputWnd, hud.OptionsWnd })
            window.transform.parent = t;
        // Every window is assigned by this point, so Fill keeps them and creates children only for
        // references still unset.
        Done(hud);
        // The windows are deactivated so the HUD starts with only its always-visible parts shown.
        foreach (Component window in new Component[] { hud.GameMenuWnd, hud.MessageWnd, hud.DialogWnd, hud.InputWnd, hud.OptionsWnd, hud.PlayersListWnd, hud.ReportAbuseWnd })
            window.gameObject.SetActive(false);
        return hud;
    }

    private static Toolbox Toolbox(Transform parent)
    {
        var toolbox = Child(parent, "Toolbox").AddComponent<Toolbox>();
        // One slot prefab with a collider is shared by the inventory, craft, chest, furnace and
        // armor windows.
        var slot = Prefab<ToolBtn>("ToolBtn");
        slot.gameObject.AddComponent<BoxCollider>();
        toolbox.Hotkeys = Child(toolbox.transform, "Hotkeys", 0f, -320f).AddComponent<Hotkeys>();
        toolbox.Hotkeys.Slots = new ToolBtn[9];
        for (int i = 0; i < 9; i++)
        {
            // Slots are named Hotkey1 to Hotkey9 and placed at 60*(i-4), so the first is at -240,
            // the fifth at 0 and the ninth at 240.
            toolbox.Hotkeys.Slots[i] = Child<ToolBtn>(toolbox.Hotkeys.transform, "Hotkey" + (i + 1), 60f * (i - 4), 0f);
            toolbox.Hotkeys.Slots[i].gameObject.AddComponent<BoxCollider>();
        }
        // Fill after the slots are assigned creates ShowPaletteBtn, whose caption is set next.
        Fill(toolbox.Hotkeys);
        toolbox.Hotkeys.ShowPaletteBtn.Label.text = "Blocks";
        toolbox.Inventory = ToolWnd<InventoryWnd>(toolbox, "Inventory", slot);
        // Palette.Items exists because ToolWnd filled the inventory window; it gets a panel, a
        // scroll view and 60-unit cells.
        Add<UIPanel>(toolbox.Inventory.Palette.Items.gameObject);
        toolbox.Inventory.Palette.Items.gameObject.AddComponent<UIScrollView>();
        toolbox.Inventory.Palette.Items.cellWidth = toolbox.Inventory.Palette.Items.cellHeight = 60f;
        toolbox.Craft = Child(toolbox.transform, "Craft").AddComponent<CraftWnd>();
        toolbox.Craft.SlotPrefab = slot;
        toolbox.Craft.ItemPrefab = Bare<CraftListItem>("CraftListItem");
        toolbox.Craft.ItemPrefab.gameObject.AddComponent<BoxCollider>();
        Done(toolbox.Craft.ItemPrefab);
        Fill(toolbox.Craft);
        // The inventory and the craft window both have a craft button, and both show "Craft".
        toolbox.Inventory.CraftButton.Label.text = toolbox.Craft.CraftButton.Label.text = "Craft";
        toolbox.Inventory.ArmorButton.Label.text = "Armor";
        toolbox.Chest = ToolWnd<ChestWnd>(toolbox, "Chest", slot);
        toolbox.Furnace = ToolWnd<FurnaceWnd>(toolbox, "Furnace", slot);
        toolbox.Armor = ToolWnd<ArmorWnd>(toolbox, "Armor", slot);
        // Filling the toolbox last keeps every window and the hotkeys assigned above.
        Fill(toolbox);
        foreach (ToolboxWnd window in new ToolboxWnd[] { toolbox.Inventory, toolbox.Craft, toolbox.Chest, toolbox.Furnace, toolbox.Armor })
            window.gameObject.SetActive(false);
        return toolbox;
    }

    private static T ToolWnd<T>(Toolbox toolbox, string name, ToolBtn slot) where T : ToolboxWnd
    {
        // SlotPrefab is set before Fill, so no slot child is generated in its place.
        var window = Child(toolbox.transform, name).AddComponent<T>();
        window.SlotPrefab = slot;
        Fill(window);
        return window;
    }
}
