/*
 * Runs one play session of the block world. Awake builds the HUD, opens the level and saved-chunk
 * files and settles the map and game type. Start restores the player from the level, gives the map
 * optimizer a chunk provider and bounds, and wires input events. Loading ends in two callbacks:
 * the optimizer's build completion initializes the HUD, and the HUD's Initialized event enables
 * input, unpauses time and removes the progress bar. Input then flows through raycasts into
 * digging, building, attacking and block windows. Leaving runs SaveGameCoroutine, which writes
 * chunks on a background task and sets _allowLoadScene, while LoadMenuCoroutine preloads the menu
 * scene and waits for that flag before activating it.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.Tools;
using Assets.Scripts.Tools.FileProcessing;
using Holoville.HOTween;
using UnityEngine;
using Material = Assets.Scripts.Enums.Material;

/// <summary>
/// Class operating in game loop.
/// </summary>
public class Game : MonoBehaviour
{
    /// <summary>
    /// HUD prefab.
    /// </summary>
    public HUD HUDPrefab;

    /// <summary>
    /// HUD instance cloned from HUDPrefab in Awake; every window, toolbar and joystick handler
    /// below goes through it.
    /// </summary>
    private HUD _hud;

    /// <summary>
    /// Entity picked by the last build raycast. While it is set, DigStart stops recording a block
    /// and Select stops highlighting one. UserInputDigStop clears it.
    /// </summary>
    private Entity _target;

    /// <summary>
    /// Map instance.
    /// </summary>
    public Map Map;

    /// <summary>
    /// Seed for map generator.
    /// </summary>
    public static int Seed;

    /// <summary>
    /// Map optimizer.
    /// </summary>
    public MapOptimizer MapOptimizer;

    /// <summary>
    /// Player instance.
    /// </summary>
    public Player Player;

    /// <summary>
    /// Environment instance.
    /// </summary>
    public Environment Environment;

    /// <summary>
    /// Mouse input control.
    /// </summary>
    public PlayerInput UserInput;


    /// <summary>
    /// Pause flag.
    /// </summary>
    private bool _pause;

    /// <summary>
    /// Block hit when digging began. UserInputOnDig breaks a block only if the ray on release hits
    /// this same position, so sliding off a block cancels the dig.
    /// </summary>
    private Vector3i? _digStartedBlockPosition;

    /// <summary>
    /// Progress-bar value at the moment Start hands control to the map optimizer; the optimizer's
    /// 0–100 progress is scaled into the remaining range above it.
    /// </summary>
    private int _startProgress;

    private SunLightController _sunLightController;

    /// <summary>
    /// Dark-area brightness last applied to the light tables. InitOptions compares against it so
    /// the map's lighting is rebuilt only when the option actually changes.
    /// </summary>
    private float _prevDarkAreaBrightness;

    /// <summary>
    /// Offset added to the player's position when an item cannot be fully picked up, so the
    /// leftover drop reappears half a unit above the player.
    /// </summary>
    private readonly Vector3 _droppableItemCorrectPosVector = new Vector3(0f, 0.5f, 0f);

    private MemoryController _memoryController;

    /// <summary>
    /// Asynchronous load of the menu scene, held with allowSceneActivation false until
    /// _allowLoadScene becomes true.
    /// </summary>
    private AsyncOperation _loadMenuAsync;

    /// <summary>
    /// Set when saving finishes or the player declines to save; LoadMenuCoroutine polls it every
    /// 0.1 s before letting the menu scene activate.
    /// </summary>
    private bool _allowLoadScene;

    /// <summary>
    /// Added only in single-player; it is disabled on death and during the final save, and
    /// SaveGameCoroutine waits for a save it has in progress.
    /// </summary>
    private AutoSaver _autoSaver;

    /// <summary>
    /// Created and subscribed only in survival mode; OnDestroy unsubscribes it when present.
    /// </summary>
    private RandomTicksController _randomTicksController;

    /// <summary>
    /// True between lying down in a bed and the delayed wake-up two seconds later; Escape is
    /// ignored while it is set.
    /// </summary>
    private bool _playerSleeping;

    private void Awake()
    {
        Globals.IsGameMode = true;

        // Instantiates the HUD prefab as a root object, so the HUD exists before Start and before
        // any handler below reads _hud.
        _hud = NGUITools.AddChild(null, HUDPrefab.gameObject).GetComponent<HUD>();
        _hud.name = "UI";
        _hud.Toolbox.Select += ToolboxOnSelect;
        _hud.Toolbox.ArmorChanged += OnArmorChanged;
        _hud.Joystick.JumpButtonPressed += JoystickOnJumpButtonPressed;

        // Single() throws unless exactly one active ChunkProcessor and one active Level are in the
        // scene, so the scene must hold exactly one of each.
        FileProcessor.Instance.Init(Globals.SavedGame, NGUITools.FindActive<ChunkProcessor>().Single(), NGUITools.FindActive<Level>().Single());
        var level = FileProcessor.Instance.Level;
        // With no level file, MapType and GameType keep whatever Globals already held.
        if (level.Exists)
        {
            // Multiplayer always loads the received world as a saved map, whatever the level file
            // says.
            Globals.MapType = Globals.IsMultiplayerMode ? MapType.Saved : level.MapType;
            Globals.GameType = level.GameType;
        }

        var savedChunks = NGUITools.FindActive<SavedChunks>().Single();
        // A saved map reads its chunks through the level's chunk processor, so the separate
        // saved-chunks file is deleted if present and its component destroyed; other map types
        // keep it to record changes.
        if (Globals.MapType == MapType.Saved)
        {
            if (savedChunks.Exists)
            {
                FileProcessor.Instance.SavedGame.SavedChunks.Delete();
            }
            Destroy(savedChunks);
        }
        else
        {
            FileProcessor.Instance.SetSavedChunks(savedChunks);
        }

        string eventName = "StartGame";
        var eventParameters = new System.Collections.Generic.Dictionary<string, string>();
        eventParameters.Add("GameMode", Globals.IsMultiplayerMode ? "Multiplayer" : "Singleplayer");
        Flurry.LogEventWithParameters(eventName, eventParameters);

        // The memory-warning handler unsubscribes itself on first call, so one session reports at
        // most one warning.
        _memoryController = NGUITools.FindActive<MemoryController>().Single();
        _memoryController.MemoryWarning += MemoryControllerOnMemoryWarning;

        // init HOTween
        HOTween.Init(true);

        // Seeds the comparison value with the current setting, so the first InitOptions call (from
        // Start) does not rebuild lighting.
        _prevDarkAreaBrightness = OptionsStorage.DarkAreaBrightness;
    }

    /// <summary>
    /// Removes the subscriptions Start and the load callbacks made, under the same mode checks, so
    /// static events such as Block.Clicked and Chunk notifications do not keep calling into a
    /// destroyed Game.
    /// </summary>
    private void OnDestroy()
    {
        if (Globals.IsMultiplayerMode)
        {
            Multiplayer.Instance.ConnectionLost -= MultiplayerOnConnectionLost;
        }

        if (Globals.IsSurvival)
        {
            DroppableItem.ItemPickedUp -= DroppableItemOnItemPickedUp;
            Block.Clicked -= BlockOnClicked;
            // Player may already be destroyed, as on the corrupted-world path in Start, so its
            // events are unsubscribed only when it still exists.
            if (Player != null)
            {
                Player.HealthsChanged -= _hud.PlayerEntityHealthsChanged;
                Player.Inventory.NotifyInventoryChanged -= _hud.Toolbox.SyncWithInventory;
                Player.NotifyPoisonStateChanged -= _hud.PlayerEntityPoisonChanged;
                Player.NotifyHungerStateChanged -= _hud.PlayerEntityHungerChanged;
                Player.RespawnAction -= OnPlayerRespawn;
            }
            if (_randomTicksController != null)
                _randomTicksController.UnSubscribeEvent();
        }

        if (!Globals.IsMultiplayerMode)
        {
            Chunk.NotifyAddNeedParticlesBlock -= AddNeedParticlesBlock;
            Chunk.NotifyRemoveNeedParticlesBlock -= RemoveNeedParticlesBlock;
        }

        if (Player != null && Map != null)
        {
            Chunk.NotifyAddNeedParticlesBlock -= AddNeedParticlesBlock;
            Chunk.NotifyRemoveNeedParticlesBlock -= RemoveNeedParticlesBlock;
        }
        ToolboxWnd.CloseButtonClicked -= ToolboxWndOnCloseButtonClicked;

        // The particle tick is unsubscribed only if both singletons still exist; either may be
        // torn down first during scene unload.
        if (TimeController.Instance != null && ParticleGenerator.Instance != null)
        {
            TimeController.Instance.Tick -= ParticleGenerator.Instance.UpdateTick;
        }

        MmediaAd.Instance().DestroyBannerAd();
    }

    /// <summary>
    /// Order matters: InitOptions needs Player and _hud, the level is read before TimeController
    /// and the optimizer are set up, and the optimizer is initialized last so its completion
    /// callback, subscribed first, finds everything wired.
    /// </summary>
    public void Start()
    {
        MmediaAd.Instance().LoadBannerAd(MmediaAd.BannerAdType.AUTO_REFRESH, MmediaAd.AdLayout.LEFT, false);

        InitOptions();
        Player.Model.ItemGo = _hud.GetComponentInChildren<ItemGO>();

        MapOptimizer.InitialBuildCompleted += MapOptimizerInitialBuildCompleted;

        Level level = FileProcessor.Instance.Level;

        Vector3? playerPos = null;
        int levelSeed = 0;
        long ticks = 0;
        // A level file restores position, rotation, time, seed, spawn points, food and health;
        // without one playerPos stays null, ticks and seed stay 0 and the player keeps its
        // defaults.
        if (level.Exists)
        {
            playerPos = level.PlayerPosition;
            ticks = level.Time;
            levelSeed = level.Seed;

            Player.Rotation = level.PlayerRotation;
            // Gravity is restored only outside survival, where it can be turned off by fly mode.
            if (!Globals.IsSurvival)
            {
                Player.IsGravity = level.IsGravity;
            }
            Player.SpawnWorldPosition = level.SpawnWorldPosition;
            Player.SpawnBedPosition = level.SpawnBedPosition;
            Player.FoodLevel = level.FoodLevel;
            Player.FoodExhaustionLevel = level.FoodExhaustionLevel;
            Player.FoodSaturationLevel = level.FoodSaturationLevel;
            Player.FoodTickTimer = level.FoodTimer;
            Player.Health = level.Health;
        }
        // Called whether or not the level exists, with whatever inventories the level returns.
        Player.InitInventory(level.MainInventory, level.ArmorInventory, level.HotBar);

        TimeController.Instance.Init(ticks);
        // Time stays paused through loading; ToolboxOnInitialized unpauses it once the HUD is
        // ready.
        TimeController.Instance.Paused = true;

        _sunLightController = new SunLightController(Map, Environment, TimeController.Instance);

        Environment.Init(Globals.IsSurvival);
        // Defaults: cave-and-wood generator over unbounded terrain. Flat and Random narrow this to
        // a 7×7 chunk area; Saved uses the stored map size; survival widens it back to infinite
        // below.
        MapGenerator.GeneratorType generatorType = MapGenerator.GeneratorType.CavesAndWood;
        var bounds = Bounds2i.Infinite;
        bool isSubscribedToTicks = true;
        switch (Globals.MapType)
        {
            case MapType.Flat:
                generatorType = MapGenerator.GeneratorType.Flat;
                bounds = new Bounds2i(Vector2i.Zero, new Vector2i(7, 7));
                break;
            case MapType.Random:
                generatorType = MapGenerator.GeneratorType.CavesAndWood;
                bounds = new Bounds2i(Vector2i.Zero, new Vector2i(7, 7));
                if (!level.Exists)
                {
                    // A new random map gets a seed from 1 to 1023 (Unity's int Range excludes the
                    // upper bound); an existing level keeps its stored seed.
                    levelSeed = UnityEngine.Random.Range(1, 1024);
                }
                break;
            case MapType.Saved:
                // GetMapSize throws FileProcessorException for an unreadable world. The handler
                // tears down the player and multiplayer state, shows an error, and loads the menu
                // when the message closes, skipping the rest of Start.
                try
                {
                    bounds =  new Bounds2i(Vector2i.Zero, FileProcessor.Instance.ChunkProcessor.GetMapSize());
                }
                catch (FileProcessorException)
                {
                    Destroy(Player.Model.ItemGo.gameObject);
                    Destroy(Player);
                    Destroy(MultiplayerGame.Instance);
                    _hud.Fading(false);
                    _hud.Enabled = false;
                    ProgressBar.Instance.Enabled = false;
                    Multiplayer.Instance.HardDisconnect();
                    _hud.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.WorldIsCorrupted);
                    _hud.MessageWnd.Closed += a => { _allowLoadScene = true; LoadMenu(); };
                    return;
                }
                break;
        }

        // In survival the sun-light controller takes the time ticks instead of the map generator
        // (isSubscribedToTicks goes false), and the map is unbounded whatever the map type chose.
        if (Globals.IsSurvival)
        {
            var survivalController = Map.SurvivalController;
            _sunLightController.SubscribeForTicks();
            isSubscribedToTicks = false;
            bounds = Bounds2i.Infinite;

            DroppableItem.ItemPickedUp += DroppableItemOnItemPickedUp;
            Block.Clicked += BlockOnClicked;
            Player.Inventory.NotifyInventoryChanged += _hud.Toolbox.SyncWithInventory;

            survivalController.PlayerDie += OnPlayerDie;
            Player.HealthsChanged += _hud.PlayerEntityHealthsChanged;
            Player.NotifyPoisonStateChanged += _hud.PlayerEntityPoisonChanged;
            Player.NotifyHungerStateChanged += _hud.PlayerEntityHungerChanged;
            Player.NotifyPlayerDamaged += OnPlayerDamaged;
            Player.Inventory.ArmorDamaged += OnArmorChanged;
            Player.RespawnAction += OnPlayerRespawn;

            _randomTicksController = new RandomTicksController(Map);
            _randomTicksController.SubscribeEvent();

            // Potion effects saved in the level are reapplied one by one so they resume after
            // loading.
            if (level.Exists && level.ActiveEffects.Count > 0)
            {
                for (int i = 0; i < level.ActiveEffects.Count; i++)
                {
                    var effect = level.ActiveEffects[i];
                    Player.AddPotionEffect(effect);
                }
            }
        }


        // Example: if the bar stands at 40 when the optimizer starts, its 50% progress shows as 40
        // + 60 × 50 / 100 = 70.
        _startProgress = ProgressBar.Instance.Progress;
        MapOptimizer.InitialBuildProgressChanged += OnMapOptimizerInitialBuildProgressChanged;
        // Multiplayer passes no generator, so chunks come only from the files received from the
        // host; otherwise chunks are generated from generatorType and levelSeed.
        var chunkProvider = new SinglePlayerChunkProvider(Globals.IsMultiplayerMode ? null : new MapGenerator(generatorType, levelSeed, isSubscribedToTicks), FileProcessor.Instance);
        MapOptimizer.Init(chunkProvider, levelSeed, playerPos, bounds);

        // Auto-saving and block particles run only in single-player; OnDestroy removes the
        // particle subscriptions under the same check.
        if (!Globals.IsMultiplayerMode)
        {
            _autoSaver = gameObject.AddComponent<AutoSaver>();
            TimeController.Instance.Tick += ParticleGenerator.Instance.UpdateTick;
            Chunk.NotifyAddNeedParticlesBlock += AddNeedParticlesBlock;
            Chunk.NotifyRemoveNeedParticlesBlock += RemoveNeedParticlesBlock;
        }

        // Mouse input handlers.
        ProgressBar.Instance.CancelButtonClicked += ProgressBarOnCancelButtonClicked;
        UserInput.Move += UserInputOnMove;
        _hud.Joystick.PositionChanged += UserInputOnMove;
        UserInput.Jump += UserInputOnJump;
        UserInput.Look += UserInputOnLook;
        UserInput.Build += UserInputOnBuild;
        UserInput.Dig += UserInputOnDig;
        UserInput.DigStart += UserInputDigStart;
        UserInput.DigStop += UserInputDigStop;

        // Fly mode can be toggled from input only outside survival.
        if (!Globals.IsSurvival)
        {
            UserInput.MoveModeChanged += UserInputOnMoveModeChanged;
        }

        UserInput.Select += UserInputOnSelect;
        UserInput.EscapePressed += UserInputOnEscapePressed;
    }

    /// <summary>
    /// Ignored while the HUD is faded, while already paused, and in multiplayer. Otherwise either
    /// value of pause opens the game menu; _pause records it and BackToGame clears it.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (_hud.Fade || _pause || Globals.IsMultiplayerMode)
        {
            return;
        }

        _pause = pause;

        MenuButtonOnClick();
    }

    /// <summary>
    /// Last step of respawning, raised by the player after Respawn: restores auto-saving, removes
    /// the loader, fades back in and unpauses time.
    /// </summary>
    private void OnPlayerRespawn()
    {
        if (_autoSaver != null)
        {
            _autoSaver.Enabled = true;
        }

        _hud.Loader.Enabled = false;
        _hud.Fading(false, 0.2f);

        TimeController.Instance.Paused = false;
    }

    /// <summary>
    /// Called from the static chunk event; the chunk tracks which interactable items need
    /// particles.
    /// </summary>
    public void AddNeedParticlesBlock(InteractableItem interactableItem, Chunk chunk)
    {
        chunk.AddNeedParticlesBlock(interactableItem);
    }

    public void RemoveNeedParticlesBlock(InteractableItem interactableItem, Chunk chunk)
    {
        chunk.RemoveNeedParticlesBlock(interactableItem);

        // also remove particle than not in chunk anymore (died)
        ParticleGenerator.Instance.RemoveParticle(interactableItem.Position);
    }

    private void OnPlayerDamaged()
    {
        _hud.OnPlayerDamaged();
    }

    /// <summary>
    /// Raised by the survival controller, and called from ToolboxOnInitialized when a saved player
    /// loads dead. Closes other windows, disables input a moment later and stops auto-saving before
    /// showing the death window.
    /// </summary>
    private void OnPlayerDie()
    {
        _hud.ArmorUI.SetValue(Player.Inventory.TotalArmorValue);

        if (GameMenuWnd.IsShowing)
        {
            _hud.GameMenuWnd.Close();
        }
        if (ToolboxWnd.IsShowing)
        {
            ShowToolbox(Toolbox.WindowType.None);
        }

        // The 0.1 s delay lets the window-closing calls above finish first, since ShowToolbox
        // re-enables input on its own after 0.1 s.
        this.DelayedStart(() => SetInputState(false), 0.1f);
        if (_autoSaver != null)
        {
            _autoSaver.Enabled = false;
        }

        _hud.DieWnd.Closed += OnDieWndClosed;
        _hud.DieWnd.Show();
    }

    /// <summary>
    /// Closes and unsubscribes first, so a later death subscribes fresh. Quit resumes time and
    /// saves; Respawn fades out, re-enables input and respawns 0.25 s later, once the 0.2 s fade
    /// has finished.
    /// </summary>
    private void OnDieWndClosed(DieWnd.Result result)
    {
        _hud.DieWnd.Close();
        _hud.DieWnd.Closed -= OnDieWndClosed;

        switch (result)
        {
            case DieWnd.Result.QuitToTitle:
                TimeController.ResumeTime();
                this.DelayedStart(() =>
                {
                    StartCoroutine(SaveGameCoroutine());
                });
                break;
            case DieWnd.Result.Respawn:
                _hud.Fading(true, 0.2f);
                _hud.Loader.Enabled = true;
                TimeController.ResumeTime();
                SetInputState(true);
                this.DelayedStart(
                () =>
                {
                    Player.Respawn();
                }, 0.25f);
                break;
            default:
                throw new ArgumentOutOfRangeException("result");
        }
    }

    #region Build handlers


    /// <summary>
    /// Integer arithmetic keeps the result between _startProgress and 100 as progress runs from 0
    /// to 100.
    /// </summary>
    private void OnMapOptimizerInitialBuildProgressChanged(int progress)
    {
        ProgressBar.Instance.SetProgress(_startProgress + (100 - _startProgress) * progress / 100);
    }

    /// <summary>
    /// One-shot: unsubscribes itself, then wires HUD buttons. Initialized is subscribed before
    /// _hud.Init so the handler is attached even if Init raises it at once.
    /// </summary>
    private void MapOptimizerInitialBuildCompleted()
    {
        MapOptimizer.InitialBuildCompleted -= MapOptimizerInitialBuildCompleted;
        _hud.Initialized += ToolboxOnInitialized;
        _hud.Init();
        _hud.MenuBtnClick += MenuButtonOnClick;
        _hud.Toolbox.Hotkeys.ShowPaletteBtnClicked += ToolboxOnShowPaletteBtnClicked;
        ToolboxWnd.CloseButtonClicked += ToolboxWndOnCloseButtonClicked;
        _hud.JumpBtnPress += HUDJumpBtnOnPress;
        _hud.SneakBtnClick += HUDSneakBtnOnClick;
        _hud.SneakBtnPress += HUDSneakBtnOnPress;
        _hud.FlyBtnClick += FlyBtnOnClick;

        ProgressBar.Instance.Enabled = false;

        if (Globals.IsMultiplayerMode)
        {
            Multiplayer.Instance.ConnectionLost += MultiplayerOnConnectionLost;
        }

        // The selected item is restored only after the map is built and the HUD hooked up.
        Player.SetCurrentItem(FileProcessor.Instance.Level.CurrentItem);
    }

    /// <summary>
    /// Final loading step, reached through the HUD's Initialized event. Survival hooks inventory,
    /// crafting and container windows and replays potion icons; creative sets up the inventory and
    /// fly button. Then it unpauses time, enables the player and drops loading-only objects.
    /// </summary>
    private void ToolboxOnInitialized()
    {
        if (Globals.IsSurvival)
        {
            _hud.Toolbox.Inventory.CraftButtonClicked += InventoryOnCraftButtonClicked;
            _hud.Toolbox.Inventory.ArmorButtonClicked += InventoryOnArmorButtonClicked;
            _hud.Toolbox.Craft.CraftButtonClicked += CraftOnCraftButtonClicked;

            _hud.Toolbox.Furnace.NotifyChunkChanged += OnChunkChanged;
            _hud.Toolbox.Chest.NotifyChunkChanged += OnChunkChanged;

            _hud.ArmorUI.SetValue(Player.Inventory.TotalArmorValue);
            _hud.LivesUI.SetValue(Player.Health);

            // Re-raises the add-potion notification for each effect restored in Start, so the HUD
            // shows icons for effects that began before the HUD existed.
            foreach (var potionPair in Player.ActivePotions)
            {
                Player.DoNotifyAddPotionEffect(Potion.GetPotion(potionPair.Value.PotionId));
            }
        }
        else
        {
            _hud.Toolbox.Inventory.Initialize();
            _hud.IsFlyMode = !Player.IsGravity;
        }
        _hud.InitChatWindow();

        Player.Inventory.SetHotBarCount(Hotkeys.Count);
        _hud.Fading(false, 0.5f);

        _hud.Toolbox.SetActiveHotkey(Player.Inventory.CurrentItemIndex);
        // A player loaded dead gets no input until the death window (opened below) respawns them.
        SetInputState(!Player.IsDead);

        _hud.Initialized -= ToolboxOnInitialized;

        // Removes every UIStretch under the HUD and the progress bar once loading is done; neither
        // is used after this point.
        _hud.transform.DestroyComponentRecursively<UIStretch>();
        Destroy(ProgressBar.Instance.gameObject);

        TimeController.Instance.Paused = false;
        Player.Enabled = true;
        if (Player.IsDead)
            OnPlayerDie();

        Resources.UnloadUnusedAssets();
        GameSceneLoader.Destroy();
    }

    /// <summary>
    /// Marks the chunk so SaveGameCoroutine includes it even when it holds no entities.
    /// </summary>
    private void OnChunkChanged(Chunk chunk)
    {
        chunk.WasChanged = true;
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Cancelling during load stops any map download, drops the multiplayer connection and loads
    /// the menu at once, without saving.
    /// </summary>
    private void ProgressBarOnCancelButtonClicked()
    {
        ProgressBar.Instance.CancelButtonClicked -= ProgressBarOnCancelButtonClicked;
        if (FileHelper.Instance != null)
        {
            FileHelper.Instance.StopDownloadMapFile();
        }
        Multiplayer.Instance.HardDisconnect();
        Application.LoadLevel("Menu");
    }

    /// <summary>
    /// Applies stored options. withHUD is true only when reopening after the options window, since
    /// the HUD's handedness is set elsewhere at startup.
    /// </summary>
    private void InitOptions(bool withHUD = false)
    {
        Camera.main.farClipPlane = OptionsStorage.MainCameraFarClip;
        RenderSettings.fogEndDistance = OptionsStorage.FogDistance;
        // Fog starts at 90% of its end distance, e.g. fog end 100 gives fog start 90.
        RenderSettings.fogStartDistance = RenderSettings.fogEndDistance * 0.9f;
        Environment.Clouds.SetActive(OptionsStorage.EnableClouds);

        // The light tables and the whole map's lighting are rebuilt only when the brightness moved
        // by more than float.Epsilon since the last apply.
        if (Math.Abs(_prevDarkAreaBrightness - OptionsStorage.DarkAreaBrightness) > float.Epsilon)
        {
            LightComputer.SetLightCoef(OptionsStorage.DarkAreaBrightness);
            _sunLightController.UpdateMap();
            _prevDarkAreaBrightness = OptionsStorage.DarkAreaBrightness;
        }

        // Autojump raises the step height to a full block (1) instead of half a block (0.5).
        Player.StepHeight = OptionsStorage.Autojump ? 1f : 0.5f;

        if (withHUD)
        {
            _hud.SetLeftRightHandedMode();
        }

        _hud.Joystick.Visible = !OptionsStorage.HideMovePad;
    }

    /// <summary>
    /// Each opening of the menu in MenuButtonOnClick subscribes this handler once, so it
    /// unsubscribes first and then handles one choice.
    /// </summary>
    private void GameMenuWndOnClosed(GameMenuWnd.Result result)
    {
        _hud.GameMenuWnd.Closed -= GameMenuWndOnClosed;
        _hud.GameMenuWnd.Enabled = false;

        switch (result)
        {
            case GameMenuWnd.Result.BackToGame:
                BackToGame();
                break;
            case GameMenuWnd.Result.PlayersList:
                _hud.PlayersListWnd.Enabled = true;
                _hud.PlayersListWnd.SetPlayers(Multiplayer.Instance.Enemies);
                _hud.PlayersListWnd.Closed += PlayersListWndOnClosed;
                break;
            case GameMenuWnd.Result.Options:
                _hud.OptionsWnd.Enabled = true;
                _hud.OptionsWnd.EnableBackground();
                _hud.OptionsWnd.Closed += OptionsWndOnClosed;
                break;
            case GameMenuWnd.Result.ReportAbuse:
                _hud.OnReportAbuseBtnClick();
                break;
            // Multiplayer first asks for a like or dislike, then offers to save the world;
            // single-player resumes time and saves straight away.
            case GameMenuWnd.Result.QuitToTitle:
                if (Globals.IsMultiplayerMode)
                {
                    Multiplayer.Instance.ConnectionLost -= MultiplayerOnConnectionLost;
                    _hud.DialogWnd.Show(Language.Get("Game_LIKE?"), LangResources.Messages.DoYouLikeWorld, Language.Get("Game_LIKE"), Language.Get("Game_DISLIKE"));
                    _hud.DialogWnd.Closed += LikeWndOnClosed;

                    _hud.ChatWnd.Enabled = false;
                    _hud.SystemMessagesWnd.Enabled = false;
                }
                else
                {
                    TimeController.ResumeTime();
                    this.DelayedStart(() =>
                    {
                        StartCoroutine(SaveGameCoroutine());
                    });
                }
                break;
            case GameMenuWnd.Result.ClearChat:
                BackToGame();
                HUD.Instance.ChatWnd.Clear();
                break;
            default:
                throw new ArgumentOutOfRangeException("result");
        }
    }

    /// <summary>
    /// Input is re-enabled immediately; in single-player, time resumes 0.1 s later, matching the
    /// delayed pause in MenuButtonOnClick.
    /// </summary>
    private void BackToGame()
    {
        SetInputState(true);
        UserInput.Lock = false;
        if (!Globals.IsMultiplayerMode)
        {
            this.DelayedStartPause(TimeController.ResumeTime, 0.1f);
        }
        _pause = false;
    }

    /// <summary>
    /// Sends the rating, disconnects, then offers to save the received world under the room name,
    /// with 16 passed as the input window's length value.
    /// </summary>
    private void LikeWndOnClosed(DefaultWnd.Result result)
    {
        _hud.DialogWnd.Closed -= LikeWndOnClosed;
        switch (result)
        {
            case DefaultWnd.Result.LeftButton:
                Multiplayer.Instance.Like();
                break;
            case DefaultWnd.Result.RightButton:
                Multiplayer.Instance.Dislike();
                break;
            default:
                throw new ArgumentOutOfRangeException("result");
        }

        Multiplayer.Instance.Disconnect();
        _hud.InputWnd.Show(LangResources.Messages.SaveWorldTitle, LangResources.Messages.SaveWorldProposal, Multiplayer.Instance.JoinedRoomName, true, Language.Get("Common_YES"), Language.Get("Common_NO"), 16, UIInput.KeyboardType.Default, false, false, true, false, false);
        _hud.InputWnd.Closed += SaveWorldWndOnClosed;
    }

    private void LoadMenu()
    {
        StartCoroutine(LoadMenuCoroutine());
    }

    /// <summary>
    /// Fades out if needed and, in multiplayer, waits until the connection is closed. It then
    /// starts the menu load with activation held back and activates it only after _allowLoadScene
    /// is set by the save task or a "don't save" choice.
    /// </summary>
    private IEnumerator LoadMenuCoroutine()
    {
        if (!_hud.Fade)
        {
            _hud.Fading(true, 0.05f);
            yield return new WaitForSeconds(0.05f);
        }

        if (Globals.IsMultiplayerMode)
        {
            while (Multiplayer.Instance.IsConnected)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        _loadMenuAsync = Application.LoadLevelAsync("Menu");
        _loadMenuAsync.allowSceneActivation = false;

        while (!_allowLoadScene)
        {
            yield return new WaitForSeconds(0.1f);
        }
        _loadMenuAsync.allowSceneActivation = true;
        yield return _loadMenuAsync;
    }

    /// <summary>
    /// Opens the game menu: closes the toolbox, disables input and, in single-player, pauses time
    /// after 0.1 s so the menu can appear first.
    /// </summary>
    private void MenuButtonOnClick()
    {
        if (ToolboxWnd.IsShowing)
        {
            ShowToolbox(Toolbox.WindowType.None);
        }

        _hud.GameMenuWnd.Enabled = true;
        _hud.GameMenuWnd.Closed += GameMenuWndOnClosed;
        SetInputState(false);

        if (!Globals.IsMultiplayerMode)
        {
            this.DelayedStart(TimeController.PauseTime, 0.1f);
        }
    }

    #region Event handlers

    /// <summary>
    /// One-shot: unsubscribes itself, closes every window that may be open and clears the progress
    /// bar, then offers to save the world as it was received. Input is disabled 0.1 s later.
    /// </summary>
    private void MultiplayerOnConnectionLost()
    {
        Multiplayer.Instance.ConnectionLost -= MultiplayerOnConnectionLost;
        if (_hud.Fade)
        {
            _hud.Fading(false, 0.5f);
        }
        if (GameMenuWnd.IsShowing)
        {
            _hud.GameMenuWnd.Close();
        }
        if (PlayersListWnd.IsShowing)
        {
            _hud.PlayersListWnd.Close();
        }
        if (DefaultWnd.IsShowing)
        {
            _hud.MessageWnd.Close(DefaultWnd.Result.LeftButton);
        }
        if (OptionsWnd.IsShowing)
        {
            _hud.OptionsWnd.Close();
        }
        if (ProgressBar.Instance != null && ProgressBar.Instance.Enabled)
        {
            ProgressBar.Instance.Enabled = false;
            ProgressBar.Instance.Reset();
        }
        _hud.InputWnd.Show(LangResources.Messages.SaveWorldTitle, LangResources.Errors.ErrorConnectionLost, Multiplayer.Instance.JoinedRoomName, true, Language.Get("Common_YES"), Language.Get("Common_NO"), 16, UIInput.KeyboardType.Default, false, false, true, false, false);
        _hud.InputWnd.Closed += SaveWorldWndOnClosed;

        this.DelayedStart(() => SetInputState(false), 0.1f);
    }

    /// <summary>
    /// Returns to play after the players list without calling SetInputState, so the look angle is
    /// not re-synced.
    /// </summary>
    private void PlayersListWndOnClosed()
    {
        _hud.PlayersListWnd.Closed -= PlayersListWndOnClosed;
        UserInput.Enabled = true;
        _hud.Enabled = true;
    }

    /// <summary>
    /// Shutdown save. It fades out and captures a screenshot to a temp file, empties pending
    /// background tasks, waits for a running auto-save, then queues one high-priority task that
    /// moves files and writes chunks. LoadMenu starts right away; the menu activates only once the
    /// task sets _allowLoadScene.
    /// </summary>
    private IEnumerator SaveGameCoroutine()
    {
        if (_autoSaver != null)
        {
            _autoSaver.Enabled = false;
        }
        _hud.Fading(true, 0.05f);
        _hud.Loader.Enabled = true;

        yield return new WaitForSeconds(0.05f);
        if (Globals.IsMultiplayerMode)
        {
            MultiplayerGame.Instance.DestroyEnemies();
        }
        yield return new WaitForSeconds(0.05f);

        var screenshotTempFile = new System.IO.FileInfo(string.Format(Constants.ScreenShotSaveTempPathMap, OptionsStorage.PersistentDataPath));
        ScreenShotMaker.Instance.TakeScreenShot(screenshotTempFile);

        // Waits until the end of the current frame after requesting the screenshot, before
        // clearing pending background tasks.
        yield return new WaitForEndOfFrame();

        ThreadProcessor.Instance.Clear();
        if (_autoSaver != null)
        {
            // Waits in 0.1 s steps while the auto-saver is saving, but gives up once its
            // SavingTime reaches 30000 and goes on with the final save.
            while (_autoSaver.Saving)
            {
                if (_autoSaver.SavingTime < 30000)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                else
                {
                    Logger.LogWarning("Waiting time exceeded limit!");
                    break;
                }
            }
        }
        
        ThreadProcessor.AddTask(() =>
        {
            // A multiplayer world lives in a temporary folder; it is moved into the save folder
            // named after Globals.WorldName, replacing any world of that name, and the level is
            // reloaded there and marked Saved.
            if (Globals.IsMultiplayerMode)
            {
                var onlineCoreDir = new System.IO.DirectoryInfo(System.IO.Path.Combine(OptionsStorage.PersistentDataPath, Constants.SaveSubDirName));
                if (!onlineCoreDir.Exists)
                {
                    onlineCoreDir.Create();
                }


                var fromDir = Globals.SavedGame.Path;
                var saveDir = new SavedGame(new System.IO.DirectoryInfo(string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath,
                                                Globals.WorldName)), Globals.WorldName);
                if (saveDir.Exists)
                {
                    saveDir.Delete();
                }
                System.Threading.Thread.Sleep(50);
                fromDir.MoveTo(saveDir.Path.FullName);
                Globals.SavedGame = saveDir;
                FileBase.Init(Globals.SavedGame);
                FileProcessor.Instance.Level.Init();
                FileProcessor.Instance.Level.MapType = MapType.Saved;
            }

            System.IO.FileInfo screenshotFile = null;
            // A failed screenshot move is logged and does not stop the world save.
            try
            {
                screenshotFile = new System.IO.FileInfo(string.Format(Constants.ScreenShotSavePathMap, OptionsStorage.PersistentDataPath, Globals.WorldName));
                if (!screenshotFile.Directory.Exists)
                {
                    screenshotFile.Directory.Create();
                }
                else if (screenshotFile.Exists)
                {
                    screenshotFile.Delete();
                }
                screenshotTempFile.MoveTo(screenshotFile.FullName);
            }
            catch(Exception ex)
            {
                Logger.LogException(new Exception(string.Format(@"Problem with saving screenshot: /r/n screenshotFile: {0} /r/n screenshotTempFile: {1}", screenshotFile, screenshotTempFile), ex));
            }

            var toSave = new System.Collections.Generic.List<Chunk>();
            // Survival and saved worlds write only chunks changed or holding entities or tile
            // entities, skipping null entries and StubChunk placeholders. Other worlds write every
            // chunk and become Saved maps from here on.
            if (Globals.IsSurvival || Globals.MapType == MapType.Saved)
            {
                Chunk chunk;
                var chunks = Map.Chunks;
                for (int i = 0, iLength = chunks.GetLength(0); i < iLength; i++)
                {
                    for (int j = 0, jLength = chunks.GetLength(1); j < jLength; j++)
                    {
                        chunk = chunks[i, j];
                        if (chunk == null || (!chunk.WasChanged && chunk.Entities.Count <= 0 && chunk.TileEntities.Count <= 0)
                            || chunk is StubChunk)
                        {
                            continue;
                        }
                        toSave.Add(chunk);
                    }
                }
            }
            else
            {
                toSave = Map.ToList();
                Globals.MapType = MapType.Saved;
            }
            FileProcessor.Instance.Save(toSave);
            // Set only after Save returns, releasing the menu scene held by LoadMenuCoroutine.
            _allowLoadScene = true;
        }, ThreadProcessor.Priority.High);

        LoadMenu();
    }

    /// <summary>
    /// Yes validates the name in order (empty, non-ASCII, disallowed), stopping at the first
    /// failure. No sets _allowLoadScene itself, since no save task will, and loads the menu.
    /// </summary>
    private void SaveWorldWndOnClosed(DefaultWnd.Result result, string worldName = null)
    {
        _hud.InputWnd.Closed -= SaveWorldWndOnClosed;
        switch (result)
        {
            case DefaultWnd.Result.LeftButton:
                if (String.IsNullOrEmpty(worldName))
                {
                    _hud.MessageWnd.Closed += NotAllowedWorldNameMessageWndOnClosed;
                    // The error message is shown 0.1 s later; its close handler, subscribed just
                    // above, reopens the name prompt.
                    this.DelayedStart(() => _hud.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.PleaseEnterWorldName), 0.1f);
                }
                else if (!Tools.IsASCIIString(worldName))
                {
                    _hud.MessageWnd.Closed += NotAllowedWorldNameMessageWndOnClosed;
                    this.DelayedStart(() => _hud.MessageWnd.Show(LangResources.Errors.Error, Language.Get("Constants.Messages.EnglishOnly")), 0.1f);
                }
                else if (!Tools.IsAllowedName(worldName))
                {
                    _hud.MessageWnd.Closed += NotAllowedWorldNameMessageWndOnClosed;
                    this.DelayedStart(() => _hud.MessageWnd.Show(LangResources.Errors.Error, Language.Get("Constants.Messages.SpecialCharacter")), 0.1f);
                }
                else
                {
                    Globals.WorldName = worldName;
                    StartCoroutine(SaveGameCoroutine());
                }
                break;
            case DefaultWnd.Result.RightButton:
                _allowLoadScene = true;
                LoadMenu();
                break;
            default:
                throw new ArgumentOutOfRangeException("result");
        }
    }

    /// <summary>
    /// After an invalid-name message, unsubscribes and shows the save prompt again with the room
    /// name prefilled.
    /// </summary>
    private void NotAllowedWorldNameMessageWndOnClosed(DefaultWnd.Result result)
    {
        _hud.MessageWnd.Closed -= NotAllowedWorldNameMessageWndOnClosed;
        _hud.InputWnd.Show(LangResources.Messages.SaveWorldTitle, LangResources.Errors.ErrorConnectionLost, Multiplayer.Instance.JoinedRoomName, true, Language.Get("Common_YES"), Language.Get("Common_NO"), 16, UIInput.KeyboardType.Default, false, false, true, false, false);
        _hud.InputWnd.Closed += SaveWorldWndOnClosed;
    }

    /// <summary>
    /// Raised for clicks on blocks in survival. The byte id is read as a Material; bed, crafting
    /// table, chest and furnace open their interactions, and any other block does nothing here.
    /// </summary>
    private void BlockOnClicked(byte blockId, Vector3i position, byte metadata)
    {
        switch ((Material)blockId)
        {
            case Material.Bed:
                Sleep(position, metadata);
                break;
            case Material.CraftingTable:
                ShowToolbox(Toolbox.WindowType.Craft);
                // A crafting table offers all recipes, while the inventory's craft button shows
                // only SimpleRecipes.
                _hud.Toolbox.Craft.SetRecipesList(CraftingFactory.Instance.AllRecipes);
                break;
            case Material.Chest:
                // Chest and furnace windows bind to the tile entity stored at the block's position
                // in its chunk.
                ChestTileEntity tileEntity = Map.GetChunk(Chunk.ToChunkPosition(position)).GetChunkBlockTileEntity<ChestTileEntity>(position);
                ShowToolbox(Toolbox.WindowType.Chest);
                _hud.Toolbox.Chest.Initialize(tileEntity);
                break;
            case Material.Furnace:
            case Material.BurningFurnace:
                FurnaceTileEntity furnace = Map.GetChunk(Chunk.ToChunkPosition(position)).GetChunkBlockTileEntity<FurnaceTileEntity>(position);
                ShowToolbox(Toolbox.WindowType.Furnace);
                _hud.Toolbox.Furnace.Initialize(furnace);
                break;
        }
    }

    /// <summary>
    /// When sleeping is allowed, the player is placed one block below the bed, faces away from the
    /// bed's direction and is frozen for two seconds, with the bed stored as the new spawn point.
    /// Unless a mob is moved in, time is advanced 1.5 s in; after 2 s position, view, gravity and
    /// input are restored.
    /// </summary>
    private void Sleep(Vector3i position, byte metadata)
    {
        if (Player.CanSleep())
        {
            _playerSleeping = true;
            Quaternion currentRotation = Player.Head.transform.localRotation;
            Vector3 currentPosition = Player.transform.position;
            Vector3i direction = BedBlock.GetDirectionV3i(metadata);
            Player.SetPosition(position + Vector3i.Down);
            Player.SpawnBedPosition = position;
            Player.Look(Quaternion.LookRotation(-(Vector3)direction));
            UserInput.Enabled = false;
            Player.IsGravity = false;
            _hud.Fading(true, 1.5f);

            if (!NeedToWakeUp())
            {
                // Rounds ticks down to a multiple of 24000 and adds 23399; Math.Max stops time
                // from going backwards. Example: ticks 30000 give 24000 + 23399 = 47399.
                this.DelayedStart(() => TimeController.Instance.Init(Math.Max(TimeController.Instance.Ticks, TimeController.Instance.Ticks / 24000L * 24000L + 23399L)), 1.5f);
            }
            this.DelayedStart(() =>
            {
                _playerSleeping = false;
                Player.SetPosition(currentPosition);
                Player.Look(currentRotation);
                _hud.Fading(false, 0.5f);
                Player.IsGravity = true;
                UserInput.Enabled = true;
            }, 2f);
        }
        else
        {
            // The refusal message depends on whether an enemy is nearby.
            _hud.SystemMessagesWnd.Add((Player.IsEnemyNearby() ? LangResources.Messages.YouCantSleepMonstersNearby : LangResources.Messages.YouCanOnlySleepAtNight), Color.yellow);
        }
    }

    /// <summary>
    /// Scans every chunk's entities in array order and returns the first EntityMob whose senses can
    /// see the player, or null.
    /// </summary>
    private Mob GetFirstAggressiveMob()
    {
        Mob entityMob;
        Chunk chunk;
        var chunks = Map.Chunks;
        for (int i = 0, iLength = chunks.GetLength(0); i < iLength; i++)
        {
            for (int j = 0, jLength = chunks.GetLength(1); j < jLength; j++)
            {
                chunk = chunks[i, j];
                if (chunk == null)
                {
                    continue;
                }
                for (int e = 0; e < chunk.Entities.Count; e++)
                {
                    entityMob = chunk.Entities[e] as EntityMob;
                    if (object.ReferenceEquals(entityMob, null))
                    {
                        continue;
                    }

                    if (entityMob.EntitySenses.CanSee(Player, true))
                    {
                        return entityMob;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Wake-up roll: GetBoolWithProbability gets 0.05. On success, the first mob that can see the
    /// player is hidden for two seconds and moved to terrain height at a random offset from the
    /// player (Next(3, 10) on each of x and z); true then skips the time skip in Sleep.
    /// </summary>
    private bool NeedToWakeUp()
    {
        if (!Tools.GetBoolWithProbability(0.05f))
        {
            return false;
        }
        var mob = GetFirstAggressiveMob();
        if (mob == null)
        {
            return false;
        }

        Logger.Log("Moving: " + mob.name);
        mob.gameObject.SetActive(false);
        this.DelayedStart(() => mob.gameObject.SetActive(true), 2f);

        Vector3 playerPosition = Player.Position;

        Chunk chunk = Player.Chunk;
        if (chunk == null)
        {
            return false;
        }
        int deltaX = chunk.Randomizer.Next(3, 10), deltaY, deltaZ = chunk.Randomizer.Next(3, 10);
        playerPosition += new Vector3(deltaX, 0, deltaZ);
        chunk = Map.GetChunk(Chunk.ToChunkPosition(Vector3i.Unity2MapPosition(playerPosition)));

        if (chunk == null)
        {
            return false;
        }
        Vector3i column = Chunk.ToLocalPosition(Vector3i.Unity2MapPosition(playerPosition));
        // The mob's y is the height map value of the target column in its chunk, so it lands on
        // the terrain surface there.
        deltaY = chunk.HeightMap[column.x][column.z];
        Logger.Log("DeltaX: " + deltaX + "; DeltaY: " + deltaY + "; DeltaZ: " + deltaZ);
        playerPosition.y = deltaY;
        mob.Position = playerPosition;
        return true;
    }

    /// <summary>
    /// Toggles the inventory; survival rebuilds the inventory view before each opening.
    /// </summary>
    private void ToolboxOnShowPaletteBtnClicked()
    {
        if (ToolboxWnd.IsShowing)
        {
            ShowToolbox(Toolbox.WindowType.None);
        }
        else
        {
            if (Globals.IsSurvival)
            {
                _hud.Toolbox.Inventory.Initialize();
            }
            ShowToolbox(Toolbox.WindowType.Inventory);
        }
    }

    private void ToolboxWndOnCloseButtonClicked()
    {
        ShowToolbox(Toolbox.WindowType.None);
    }

    /// <summary>
    /// While a toolbox window is open, input is off and movement zeroed; on close, input returns
    /// after 0.1 s. Top buttons, joystick and, in split-control mode, the crosshair follow the same
    /// state.
    /// </summary>
    private void ShowToolbox(Toolbox.WindowType windowType)
    {
        _hud.ShowToolboxWindow(windowType);
        if (ToolboxWnd.IsShowing)
        {
            UserInput.Enabled = false;
            Player.SetStrafingAndForward(0f, 0f);
        }
        else
        {
            this.DelayedStart(() => UserInput.Enabled = true, 0.1f);
        }
        _hud.SetTopButtonsState(!ToolboxWnd.IsShowing);
        _hud.Joystick.Enabled = !ToolboxWnd.IsShowing;
        if (OptionsStorage.IsSplitControlMode)
        {
            _hud.Cross.gameObject.SetActive(!ToolboxWnd.IsShowing);
        }
    }

    /// <summary>
    /// Flips the HUD flag and player gravity together, so they stay opposite.
    /// </summary>
    private void FlyBtnOnClick()
    {
        _hud.IsFlyMode = !_hud.IsFlyMode;
        Player.IsGravity = !Player.IsGravity;
    }

    /// <summary>
    /// The sneak button toggles: a sneaking player is released, otherwise crouched.
    /// </summary>
    private void HUDSneakBtnOnClick()
    {
        if (Player.IsSneaking)
        {
            UserInputOnCrouchReleased();
        }
        else
        {
            UserInputOnCrouchPressed();
        }
    }

    /// <summary>
    /// Press-and-hold variant: true crouches, false releases.
    /// </summary>
    private void HUDSneakBtnOnPress(bool state)
    {
        if (!state)
        {
            UserInputOnCrouchReleased();
        }
        else
        {
            UserInputOnCrouchPressed();
        }
    }

    private void HUDJumpBtnOnPress(bool state)
    {
        Player.IsJumping = state;
    }

    private void InventoryOnCraftButtonClicked()
    {
        ShowToolbox(Toolbox.WindowType.Craft);
        _hud.Toolbox.Craft.SetRecipesList(CraftingFactory.Instance.SimpleRecipes);
    }

    private void InventoryOnArmorButtonClicked()
    {
        ShowToolbox(Toolbox.WindowType.Armor);
        _hud.Toolbox.Armor.Initialize();
    }

    private void CraftOnCraftButtonClicked(Recipe recipe)
    {
        CraftingFactory.Instance.DoCraft(recipe, Player.Inventory);
    }

    /// <summary>
    /// ToolboxOnSelect event handler.
    /// </summary>
    /// <param name="itemStack">Selected inventory item.</param>
    /// <param name="isHotkey">True if item selected from hotbar.</param>
    private void ToolboxOnSelect(ItemStack itemStack, bool isHotkey)
    {
        // A stack without an item is ignored; a null stack still reaches SetCurrentItem.
        if (itemStack != null && itemStack.Item == null)
        {
            return;
        }
        Player.SetCurrentItem(itemStack);
        // The item name label is set only for hotbar picks made while the toolbox is closed.
        if (itemStack != null && isHotkey && !ToolboxWnd.IsShowing)
        {
            _hud.Toolbox.Hotkeys.BlockNameLabel.Text = itemStack.DisplayItemName;
        }
    }

    /// <summary>
    /// OnArmorChange event handler.
    /// </summary>
    private void OnArmorChanged()
    {
        _hud.ArmorUI.SetValue(Player.Inventory.TotalArmorValue);
        _hud.InitChatWindow();
        // While the HUD is disabled (a window or death screen is up) the armor indicator is hidden
        // after its value is refreshed.
        if (!_hud.Enabled && _hud.ArmorUI.Enabled)
        {
            _hud.ArmorUI.Enabled = false;
        }
    }

    /// <summary>
    /// Start of a touch or press. Read-only multiplayer guests do nothing. In survival, food starts
    /// an eat animation and a sword a swing, both without block highlight. Otherwise the dig
    /// animation runs, and the targeted block is recorded only when no entity is targeted.
    /// </summary>
    private void UserInputDigStart(Ray ray)
    {
        if (Globals.IsMultiplayerMode && Multiplayer.Instance.IsReadOnly && !Multiplayer.Instance.IsOwner)
        {
            return;
        }
        if (Globals.IsSurvival && (Player.ReadyToEat || (Player.Inventory.CurrentItem != null && Player.Inventory.CurrentItem.ItemId == (short)Material.Food)))
        {
            Player.Model.ItemGo.EatAnimation();
            _hud.HideHighlightBlock(Map, ray);
            return;
        }

        if (Globals.IsSurvival && Player.Inventory.CurrentItem != null && Player.Inventory.CurrentItem.ItemId == (short)Material.Sword)
        {
            Player.Model.ItemGo.DigAnimation(true);
            _hud.HideHighlightBlock(Map, ray);
            return;
        }

        Player.Model.ItemGo.DigAnimation();
        if (_target == null)
        {
            _digStartedBlockPosition = RayBoxCollision.Raycast(Map, true, ray);
            _hud.HighlightBlock(Map, ray);
        }
    }

    /// <summary>
    /// Release of a dig. In survival, food finishes eating and a sword stops here. Otherwise the
    /// block breaks only if the ray still hits the block recorded at DigStart; the highlight is
    /// always hidden.
    /// </summary>
    private void UserInputOnDig(Ray digDirection)
    {
        if (Globals.IsMultiplayerMode && Multiplayer.Instance.IsReadOnly && !Multiplayer.Instance.IsOwner)
        {
            return;
        }
        if (Globals.IsSurvival)
        {
            if (Player.ReadyToEat || (Player.Inventory.CurrentItem != null && Player.Inventory.CurrentItem.ItemId == (short)Material.Food))
            {
                Player.Eat();
                Player.Model.ItemGo.StopEatAnimation();
                return;
            }
            Player.Model.ItemGo.StopEatAnimation();
            if (Player.Inventory.CurrentItem != null && Player.Inventory.CurrentItem.ItemId == (short)Material.Sword)
            {
                return;
            }
        }

        Vector3i? worldCoords = RayBoxCollision.Raycast(Map, true, digDirection);
        if (worldCoords.HasValue && _digStartedBlockPosition.HasValue &&_digStartedBlockPosition.Value == worldCoords.Value)
        {
            Block block = Map.GetBlock(worldCoords.Value);
            // Light is read at the cell in front of the hit face (solid set false), since the hit
            // block's own light data is not used.
            var outWorldCoord = RayBoxCollision.Raycast(Map, false, digDirection);
            var blockData = Map.GetBlockData(outWorldCoord.Value);
            var light = 1f;
            if (!blockData.IsStub)
            {
                // Sky light is shifted by the sun offset and floored at 1, then the larger of it
                // and block light indexes LightCoef. Example: sky 3 with offset -5 gives 1; with
                // block light 4 the index is 4.
                light = LightComputer.LightCoef[Mathf.Max(Mathf.Max(1, blockData.SkyLight + SunLightController.CurrentLightLevelOffset), blockData.BlockLight)];
            }
            DigBlock(Map, block, worldCoords.Value, light);
        }
        
        _hud.HideHighlightBlock();
    }

    /// <summary>
    /// Breaking needs CanBlockBreak. Drops come only if the inventory can harvest the block, but
    /// the block is broken and the map notified either way.
    /// </summary>
    public void DigBlock(Map map, Block block, Vector3i position, float light)
    {
        if (block != null && block.CanBlockBreak())
        {
            if (Player.Instance.Inventory.CanHarvestBlock(block))
            {
                block.HarvestBlock(Map, position);
            }
            block.BreakBlock(Map, position, light);
            Player.OnBlockDestroyed();
            Map.NotifyBlockChange(position);
        }
    }

    /// <summary>
    /// Ends any dig, swing or eat animation, hides the highlight (for the given ray when there is
    /// one) and clears the entity target.
    /// </summary>
    private void UserInputDigStop(Ray? ray)
    {
        Player.Model.ItemGo.StopDigAnimation();
        if (Globals.IsSurvival)
        {
            Player.Model.ItemGo.StopEatAnimation();
        }
        if (ray != null)
        {
            _hud.HideHighlightBlock(Map, ray.Value);
        }
        else
        {
            _hud.HideHighlightBlock();
        }
        _target = null;
    }

    /// <summary>
    /// Nearest collidable entity along the ray within Globals.InteractionDistance. Candidates come
    /// from the player's box stretched along the ray and grown by 1; each is tested against its box
    /// enlarged by CollisionBorderSize, and distance shrinks to each hit so later entities must be
    /// closer.
    /// </summary>
    private Entity Raycast(Ray buildDirection)
    {
        Entity target = null;

        Vector3 origin = buildDirection.origin;
        Vector3 direction = buildDirection.direction;
        float distance = Globals.InteractionDistance;
        var entities = Map.GetEntitiesWithinAABBExcludingEntity(Player, Player.BoundingBox.AddCoord(direction.x * distance, direction.y * distance, direction.z * distance).Expand(1f, 1f, 1f));

        for (int i = 0; i < entities.Count; i++)
        {
            Entity entity = entities[i];
            if (!entity.CanBeCollidedWith)
            {
                continue;
            }

            var entityBorder = entity.CollisionBorderSize;
            AABB entityAABB = entity.BoundingBox.Expand(entityBorder, entityBorder, entityBorder);

            // A ray starting inside an entity's box picks it at distance 0.
            if (entityAABB.IsVec3Inside(origin))
            {
                if (0f <= distance)
                {
                    target = entity;
                    distance = 0.0f;
                }
            }
            else
            {
                float result = RayBoxCollision.RayBoxIntersection(buildDirection, entityAABB.Center, entityAABB.Size);

                if (!(result < float.MaxValue) || !(result < distance))
                {
                    continue;
                }
                target = entity;
                distance = result;
            }
        }
        return target;
    }

    /// <summary>
    /// InputOnBuild event handler.
    /// </summary>
    /// <param name="buildDirection">Direction to build a block.</param>
    private void UserInputOnBuild(Ray buildDirection)
    {
        _target = Raycast(buildDirection);
        if (_target != null)
        {
            Vector3i? blockCoords = RayBoxCollision.Raycast(Map, true, buildDirection);
            if ((blockCoords.HasValue && Vector3i.DistanceSquared(blockCoords.Value, Player.Position3i) > Vector3i.DistanceSquared(_target.Position3i, Player.Position3i)) || !blockCoords.HasValue)
            {
                Player.Model.ItemGo.BuildAnimation(true);
                ItemStack current = Player.Inventory.CurrentItem;
                // OnItemUse returning true consumes the action, so no hit or attack follows.
                if (current != null && current.OnItemUse(Map, _target))
                {
                    return;
                }

                var livingEntity = _target as LivingEntity;
                if (livingEntity != null && current != null)
                {
                    current.HitEntity(livingEntity, Player);
                }
                Player.AttackTarget(_target);
                return;
            }
        }

        Player.Model.ItemGo.BuildAnimation(true);
        // PerformActionOnBlock returns true when the block handled the click itself, such as
        // opening a window, and then nothing is placed.
        bool canPlaceItem = !Map.PerformActionOnBlock(buildDirection);
        if (!canPlaceItem)
        {
            return;
        }

        // This check comes after the block action, so read-only guests can still use blocks but
        // cannot place items.
        if (Globals.IsMultiplayerMode && Multiplayer.Instance.IsReadOnly && !Multiplayer.Instance.IsOwner)
        {
            return;
        }
        if (Player.Inventory.CurrentItem != null && Player.Model.ItemGo.ItemStack != null)
        {
            Map.UseItem(buildDirection, Player.Inventory.CurrentItem);
        }
    }

    /// <summary>
    /// InputOnJump event handler.
    /// </summary>
    private void UserInputOnJump()
    {
        Player.IsJumping = true;
    }

    private void JoystickOnJumpButtonPressed(bool state)
    {
        Player.IsJumping = state;
    }

    /// <summary>
    /// InputOnLook event handler.
    /// </summary>
    /// <param name="rotation">Player rotation.</param>
    private void UserInputOnLook(Quaternion rotation, int fingerIndex)
    {
        if (fingerIndex != _hud.Joystick.WorkingFinger)
        {
            Player.Look(rotation);
        }
    }

    /// <summary>
    /// InputOnMove event handler.
    /// </summary>
    /// <param name="position">Mouse position.</param>
    private void UserInputOnMove(Vector2 position)
    {
        // Joystick or keyboard input arrives as a 2D vector; y is passed first and x negated
        // second.
        Player.SetStrafingAndForward(position.y, -position.x);
    }

    private void UserInputOnMoveModeChanged(bool isFlyMode)
    {
        Player.IsGravity = !isFlyMode;
        _hud.IsFlyMode = isFlyMode;
    }

    private void UserInputOnSelect(bool state, Ray ray)
    {
        // No highlight for read-only guests, while the joystick is in use, or while an entity is
        // targeted.
        if ((Globals.IsMultiplayerMode && Multiplayer.Instance.IsReadOnly && !Multiplayer.Instance.IsOwner) || _hud.Joystick.IsWorking)
        {
            return;
        }
        if (_target != null)
        {
            return;
        }
        if (state)
        {
            _hud.HighlightBlock(Map, ray, false);
        }
        else
        {
            _hud.HideHighlightBlock(Map, ray);
        }
    }

    /// <summary>
    /// On foot, crouch input sneaks; while flying (no gravity) it moves the player down.
    /// </summary>
    private void UserInputOnCrouchReleased()
    {
        if (Player.IsGravity)
        {
            Player.CrouchReleased();
        }
        else
        {
            Player.IsMoveDown = false;
        }
    }

    private void UserInputOnCrouchPressed()
    {
        if (Player.IsGravity)
        {
            Player.Crouch();
        }
        else
        {
            Player.IsMoveDown = true;
        }
    }

    /// <summary>
    /// Escape closes the topmost state in order: nothing while a dialog-type window is open or the
    /// player sleeps; the death window quits to title; the toolbox closes; an open menu returns to
    /// the game; otherwise the menu opens after 0.1 s with input locked.
    /// </summary>
    private void UserInputOnEscapePressed()
    {
        // is escape occurs in many wnd
        if ((DefaultWnd.IsShowing || ReportAbuseWnd.IsShowing || PlayersListWnd.IsShowing || OptionsWnd.IsShowing || HelpWnd.IsShowing) || _playerSleeping)
        {
            return;
        }
        if (DieWnd.IsShowing)
        {
            OnDieWndClosed(DieWnd.Result.QuitToTitle);
        }
        else if (ToolboxWnd.IsShowing)
        {
            ShowToolbox(Toolbox.WindowType.None);
            SetInputState(true);
        }
        else
        {
            if (GameMenuWnd.IsShowing)
            {
                GameMenuWndOnClosed(GameMenuWnd.Result.BackToGame);
            }
            else
            {
                this.DelayedStart(MenuButtonOnClick, new WaitForSeconds(0.1f));
                UserInput.Lock = true;
            }
        }
    }

    #endregion

    /// <summary>
    /// Enables or disables the HUD and player input together. Disabling also zeroes movement so the
    /// player does not keep walking.
    /// </summary>
    private void SetInputState(bool state)
    {
        _hud.Enabled = state;

        if (state)
        {
            // Euler angles come in 0–360; pitch above 90 is mapped into negative values, e.g. 350
            // becomes -10, so the input's look angle starts from the player's actual view.
            float angle = Player.Instance.Rotation.eulerAngles.x;
            if (angle > 90f)
            {
                angle -= 360f;
            }
            UserInput.RotationAngle = new Vector2(Player.Instance.Rotation.eulerAngles.y, angle);
            // Input comes back on a short delay rather than in the same call.
            this.DelayedStart(() => UserInput.Enabled = true, 0.01f);
        }
        else
        {
            UserInput.Enabled = false;
            Player.SetStrafingAndForward(0, 0);
        }
    }

    private void OptionsWndOnClosed()
    {
        _hud.OptionsWnd.Closed -= OptionsWndOnClosed;
        // Reapplies the options with the HUD layout included, then returns to play.
        InitOptions(true);
        BackToGame();
        this.DelayedStartPause(TimeController.ResumeTime, 0.1f);
    }

    #endregion

    #region Random block pick up

    private void DroppableItemOnItemPickedUp(DroppableItem droppableItem)
    {
        // The pickup is disposed only if the whole stack fit (StackSize reaches 0); otherwise the
        // leftover is detached and put back above the player.
        if (Player.Inventory.AddItemStackToInventory(droppableItem.ItemStack) && droppableItem.ItemStack.StackSize == 0)
        {
            droppableItem.Dispose();
            // Marks the chunk changed once its last entity is gone, since the save filter would
            // otherwise skip a chunk with no entities and keep the old drop on disk.
            if (droppableItem.Chunk.Entities.Count == 0)
            {
                droppableItem.Chunk.WasChanged = true;
            }
        }
        else
        {
            droppableItem.transform.parent = null;
            droppableItem.transform.position = Player.transform.position + _droppableItemCorrectPosVector;
        }
        _hud.Toolbox.SyncWithInventory();
    }

    #endregion

    /// <summary>
    /// One-shot: unsubscribes at once, logs heap sizes and reports device and memory data as an
    /// analytics event, then forces garbage collection and unloads unused assets.
    /// </summary>
    private void MemoryControllerOnMemoryWarning()
    {
        _memoryController.MemoryWarning -= MemoryControllerOnMemoryWarning;
        Logger.Log("GetMonoHeapSize=" + Profiler.GetMonoHeapSize());
        Logger.Log("GetMonoUsedSize=" + Profiler.GetMonoUsedSize());
        Logger.Log("GetRuntimeMemorySize(Map)=" + Profiler.GetRuntimeMemorySize(Map));

        string eventName = "MemoryWarning";
        var eventParameters = new System.Collections.Generic.Dictionary<string, string>();
        eventParameters.Add("GameMode", Globals.IsMultiplayerMode ? "Multiplayer" : Globals.IsSurvival ? "Survival" : "Singleplayer");
        eventParameters.Add("DeviceModel", SystemInfo.deviceModel);
        eventParameters.Add("OSversion", SystemInfo.operatingSystem);
        eventParameters.Add("UnusedMemory", Profiler.GetTotalUnusedReservedMemory().ToString());
        eventParameters.Add("AllocatedMemory", Profiler.GetTotalAllocatedMemory().ToString());
        eventParameters.Add("ReservedMemory", Profiler.GetTotalReservedMemory().ToString());
        eventParameters.Add("SystemMemory", SystemInfo.systemMemorySize.ToString());
        eventParameters.Add("MapName", Globals.WorldName);
        Flurry.LogEventWithParameters(eventName, eventParameters);

        GC.Collect();
        Resources.UnloadUnusedAssets();
    }
}
