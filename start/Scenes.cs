/*
 * Setup registers Load as the engine's scene loader and MakeAsset as its asset provider; Load
 * copies GAME_SERVER_URL into LocalDB when it is set and then builds the Loader scene by name, or
 * DuckGame for any other name. Each builder makes its root objects inactive, wires every field the
 * game's components read, then activates the roots, so each component's Awake finds its references
 * already set. MakeAsset answers Resources paths by their first folder with prefabs that carry
 * just the components the game reads. Sprites, clips and colours come from shared helpers and one
 * four-colour palette, named by index so counts match what the scripts expect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Unity's part for the game's two scenes: builds "DuckGame" and "Loader" as their scene files hold
/// them (objects inactive until every field is set), and makes the assets loaded by path as blank
/// placeholders: road tiles, ducks, ducklings, avatars, particle effects, decorations and art.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Tile types that BuildTile bends 45 degrees left; a type in neither list, such as l0, r2a or
    /// c1, is built straight.
    /// </summary>
    static readonly List<string> leftTurns = new List<string> { "l1", "l2a", "l2b", "l2c", "l3", "l4", "sl3" };
    static readonly List<string> rightTurns = new List<string> { "r1", "r3", "r4", "sr3" };

    /// <summary>
    /// Made once by RankLabelPrefab and shared by GameManager and every duck BuildDuck makes,
    /// including the Ducks prefabs.
    /// </summary>
    static RankLabelScript rankLabelPrefab;

    /// <summary>Hooks the scenes and assets into the engine; the server address comes from GAME_SERVER_URL.</summary>
    public static void Setup()
    {
        // Makes relative paths resolve beside the program's files, whatever directory it was
        // started from.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        // From here on the engine builds scenes and resolves asset paths through this class
        // instead of scene and Resources files.
        Engine.sceneLoader = Load;
        Engine.assetProvider = MakeAsset;
    }

    public static void Load(string scene)
    {
        string serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
        // A missing or empty variable leaves LocalDB.server_url unchanged.
        if (!string.IsNullOrEmpty(serverUrl)) LocalDB.server_url = serverUrl;
        // Only the exact name Loader picks the picker scene; any other name, including an unknown
        // one, builds DuckGame.
        if (scene == "Loader") BuildLoader();
        else BuildDuckGame();
    }

    // ---------------------------------------------------------------- helpers

    static GameObject Obj(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        // A null parent leaves the object at the scene root.
        if (parent != null) go.transform.SetParent(parent);
        // Passing false keeps the object and its children asleep until the caller has filled in
        // its components.
        go.SetActive(active);
        return go;
    }

    static T Ui<T>(string name, Transform parent) where T : Component, new()
    {
        GameObject go = Obj(name, parent);
        RectTransform rect = go.AddComponent<RectTransform>();
        // The RectTransform goes on first; when T is RectTransform that same component is
        // returned, otherwise T is added beside it, e.g. Ui<Text> gives an object with both.
        return rect as T ?? go.AddComponent<T>();
    }

    static Sprite[] Sprites(string name, int count)
    {
        Sprite[] sprites = new Sprite[count];
        // Names run from name0 upward, e.g. Sprites("stage", 4) gives stage0 to stage3, so each
        // index a script uses has its own named sprite.
        for (int i = 0; i < count; i++) sprites[i] = new Sprite { name = name + i };
        return sprites;
    }

    static AudioClip[] Clips(string name, int count)
    {
        AudioClip[] clips = new AudioClip[count];
        for (int i = 0; i < count; i++) clips[i] = new AudioClip { name = name + i };
        return clips;
    }

    static Button Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        Button b = Ui<Button>(name, parent);
        // A null action gives a button with no listener.
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// Four colours shared by reference: ColorManager, the fever pieces, the ducks and the avatar
    /// colours all hold this same array, so a change to one element shows everywhere.
    /// </summary>
    static readonly Color[] palette = { new Color(1, 0.8f, 0.1f), new Color(0.2f, 0.6f, 1), new Color(1, 0.3f, 0.5f), new Color(0.4f, 0.9f, 0.3f) };

    // ---------------------------------------------------------------- DuckGame

    static void BuildDuckGame()
    {
        // Inactive until the last block, so GameManager wakes only after every field below is
        // assigned.
        GameObject managers = Obj("GameManager", null, false);
        GameManager gm = managers.AddComponent<GameManager>();
        GameObject services = Obj("Services", null, false);
        services.AddComponent<AdsManager>();
        services.AddComponent<AnalyticsManager>();
        services.AddComponent<LocalizationManager>();
        services.AddComponent<PrefabManager>();
        ColorManager colors = services.AddComponent<ColorManager>();
        colors.levelColors = new ColorTheme[4];
        // One level colour theme per palette colour, its side colour taken in order.
        for (int i = 0; i < 4; i++) colors.levelColors[i] = new ColorTheme { sideColor = palette[i] };
        colors.universeThemes = new UniverseTheme[4];
        for (int i = 0; i < 4; i++)
        {
            // Fog and floor are the palette rotated by one and two, so within a universe they
            // always differ; e.g. meadow (3) gets fog palette[0] and floor palette[1].
            colors.universeThemes[i] = new UniverseTheme { type = (UniverseType)i, fogColor = palette[(i + 1) % 4], floorColor = palette[(i + 2) % 4], decorationDensity = 0.6f };
        }
        colors.feverMat = new Material();
        colors.sideMat = new Material();
        colors.floorMat = new Material();
        colors.feverColors = palette;

        // Cameras
        GameObject rig = Obj("CameraRig", null, false);
        CameraScript cameraScript = rig.AddComponent<CameraScript>();
        GameObject mainCamera = Obj("Main Camera", rig.transform);
        // The MainCamera tag is the one Unity's Camera.main looks up.
        mainCamera.tag = "MainCamera";
        Camera mainCam = mainCamera.AddComponent<Camera>();
        // CameraScript moves the rig, and the camera rides along as its child.
        cameraScript.mainCamera = mainCamera.transform;
        GameObject bossRig = Obj("BossCamera", null, false);
        BossCamera bossCamera = bossRig.AddComponent<BossCamera>();
        bossCamera.bossCam = Obj("Boss Camera", bossRig.transform).AddComponent<Camera>();
        // The boss camera keeps a reference to the main Camera component as well as its own.
        bossCamera.mainCam = mainCam;

        // Road
        GameObject world = Obj("World", null, false);
        RoadScript road = Obj("Road", world.transform).AddComponent<RoadScript>();
        // The floor sits beside the road under World, half a unit below the origin.
        road.floor = Obj("Floor", world.transform);
        road.floor.transform.position = new Vector3(0, -0.5f, 0);
        road.sideMaterial = colors.sideMat;
        road.floorMaterial = colors.floorMat;
        road.confetti = Obj("Confetti", world.transform).AddComponent<ConfettiScript>();
        // The four confetti emitters start inactive under the confetti object that owns them.
        road.confetti.confettiLeft1 = Obj("ConfettiLeft1", road.confetti.transform, false).AddComponent<ParticleSystem>();
        road.confetti.confettiLeft2 = Obj("ConfettiLeft2", road.confetti.transform, false).AddComponent<ParticleSystem>();
        road.confetti.confettiRight1 = Obj("ConfettiRight1", road.confetti.transform, false).AddComponent<ParticleSystem>();
        road.confetti.confettiRight2 = Obj("ConfettiRight2", road.confetti.transform, false).AddComponent<ParticleSystem>();
        road.confetti.aSource = road.confetti.gameObject.AddComponent<AudioSource>();
        GameObject startTile = Obj("StartTile", world.transform);
        // The start tile faces 45 degrees about Y rather than along Z.
        startTile.transform.eulerAngles = Vector3.up * 45;
        // Built by the same BuildTile as the RoadTiles assets, as an st0 tile.
        gm.startTile = BuildTile(startTile, "st0");
        gm.road = road;

        // The player's duck
        GameObject player = Obj("PlayerDuck", world.transform);
        // The duck goes on the layer named Car before its components are added.
        player.layer = LayerMask.NameToLayer("Car");
        // Same builder as the Ducks prefabs, so it has the same parts as every Ducks prefab other
        // than Duckling.
        gm.playerCar = BuildDuck(player);

        // Canvas
        GameObject canvas = Obj("Canvas", null, false);
        RectTransform canvasTransform = canvas.AddComponent<RectTransform>();
        canvasTransform.sizeDelta = new Vector2(1080, 1920);
        // Size and rect both give the 1080 by 1920 portrait frame, so code reading either sees the
        // same size.
        canvasTransform.rect = new Rect(0, 0, 1080, 1920);
        gm.canvasTransform = canvasTransform;
        RectTransform safeArea = Ui<RectTransform>("SafeArea", canvas.transform);
        safeArea.rect = new Rect(0, 0, 1080, 1920);
        safeArea.gameObject.AddComponent<SafeZone>();
        // Every interface object below hangs under the safe area, not the canvas itself.
        Transform ui = safeArea.transform;

        // The full-screen touch area carries MouseManager; Program presses and releases the touch
        // on this object.
        MouseManager touch = Ui<Image>("TouchArea", ui).gameObject.AddComponent<MouseManager>();
        gm.rewardContainer = Ui<RectTransform>("RewardContainer", ui);
        gm.title = Obj("Title", ui);
        gm.levelObject = Obj("Level", ui);
        gm.levelLabel = Ui<Text>("LevelLabel", gm.levelObject.transform);
        gm.nextLevelLabel = Ui<Text>("NextLevelLabel", gm.levelObject.transform);
        GameObject picker = Ui<Image>("LevelPickerCorner", gm.levelObject.transform).gameObject;
        picker.AddComponent<EventTrigger>();
        picker.AddComponent<TripleTapToOpenLevelPicker>();
        gm.levelView = Obj("LevelView", ui);
        gm.duckLayout = Ui<RectTransform>("DuckLayout", gm.levelView.transform);
        ((RectTransform)gm.duckLayout).rect = new Rect(0, 0, 600, 60);
        gm.scoreImage = Ui<Image>("ScoreImage", ui);
        gm.scoreLabel = Ui<Text>("ScoreLabel", ui);
        gm.bestScoreLabel = Ui<Text>("BestScoreLabel", ui);
        gm.instructionLabel = Ui<Text>("InstructionLabel", Obj("Instruction", ui).transform);
        LocalizedText instruction = gm.instructionLabel.gameObject.AddComponent<LocalizedText>();
        instruction.key = "TAP TO RESTART";
        // The localisation key doubles as the English fallback text.
        instruction.defaultEnglish = "TAP TO RESTART";
        // The intro and its title, text and image start hidden.
        gm.introObject = Obj("Intro", ui, false);
        gm.introTitle = Ui<Text>("IntroTitle", gm.introObject.transform);
        gm.introText = Ui<Text>("IntroText", gm.introObject.transform);
        gm.introImage = Ui<Image>("IntroImage", gm.introObject.transform);
        gm.bossSprite = new Sprite { name = "boss" };
        // Four intro sprites, world0 to world3, the same count as UniverseType's values.
        gm.introSprites = Sprites("world", 4);
        gm.tutorial = Obj("Tutorial", ui).AddComponent<Animator>();
        gm.tube = Obj("Tube", world.transform).transform;

        // Revive starts hidden; its two buttons call GameManager's respawn and cancel handlers.
        gm.reviveObject = Obj("Revive", ui, false);
        gm.respawnImage = Ui<Image>("RespawnImage", gm.reviveObject.transform);
        gm.respawnLabel = Ui<Text>("RespawnLabel", gm.reviveObject.transform);
        Button("ReviveButton", gm.reviveObject.transform, gm.RespawnTapped);
        Button("NoThanksButton", gm.reviveObject.transform, gm.CancelRespawnTapped);

        StageScript stage = Ui<RectTransform>("StageView", ui).gameObject.AddComponent<StageScript>();
        stage.container = Obj("Container", stage.transform);
        stage.stageImage = Ui<Image>("StageImage", stage.container.transform);
        stage.nextStageImage = Ui<Image>("NextStageImage", stage.container.transform);
        stage.stageImages = Sprites("stage", 4);
        RectTransform levelsRect = Ui<RectTransform>("Levels", stage.container.transform);
        levelsRect.rect = new Rect(0, 0, 360, 46);
        // Ten level slots, stored at indexes 0 to 9 but named Level1 to Level10.
        stage.levels = new LevelScript[10];
        for (int i = 0; i < 10; i++)
        {
            LevelScript level = Ui<Image>("Level" + (i + 1), levelsRect).gameObject.AddComponent<LevelScript>();
            level.check = Obj("Check", level.transform, false);
            level.outline = Obj("Outline", level.transform, false);
            level.label = Ui<Text>("Label", level.transform);
            // Each slot also points back at the shared Levels rect.
            level.parent = levelsRect;
            stage.levels[i] = level;
        }
        gm.stageView = stage;

        // Prefabs the game manager makes its labels from
        GameObject progressPrefab = Engine.NewPrefab("ProgressDuck");
        ProgressDuck progress = progressPrefab.AddComponent<ProgressDuck>();
        // The prefab's RectTransform is added beside ProgressDuck on its root and handed to it as
        // rTRN.
        progress.rTRN = progressPrefab.AddComponent<RectTransform>();
        progress.sliceImage = Ui<Image>("Slice", progressPrefab.transform);
        progress.duckImage = Ui<Image>("Duck", progressPrefab.transform);
        progress.crownImage = Ui<Image>("Crown", progressPrefab.transform);
        progress.progressImage = Ui<Image>("Progress", progressPrefab.transform);
        gm.progressPrefab = progress;
        GameObject rewardPrefab = Engine.NewPrefab("RewardLabel");
        rewardPrefab.AddComponent<RectTransform>();
        RewardLabelScript reward = rewardPrefab.AddComponent<RewardLabelScript>();
        reward.label = Ui<Text>("Label", rewardPrefab.transform);
        gm.rewardLabelPrefab = reward;
        GameObject avatarLabelPrefab = Engine.NewPrefab("AvatarLabel");
        avatarLabelPrefab.AddComponent<RectTransform>();
        AvatarLabelScript avatarLabel = avatarLabelPrefab.AddComponent<AvatarLabelScript>();
        avatarLabel.label = Ui<Text>("Label", avatarLabelPrefab.transform);
        avatarLabel.image = Ui<Image>("Flag", avatarLabelPrefab.transform);
        avatarLabel.countriesImages = Sprites("flag", 5);
        // Five names for five flag sprites, one of each per index.
        avatarLabel.names = new[] { "Ada", "Bo", "Cleo", "Dan", "Eli" };
        gm.avatarLabelPrefab = avatarLabel;
        // The same cached rank label prefab that BuildDuck hands every duck.
        gm.rankLabelPrefab = RankLabelPrefab();
        gm.avatarColors1 = palette;
        gm.avatarColors2 = new[] { Color.white, Color.black };
        gm.showAvatarColors = true;
        gm.showRank = true;
        gm.ducklings = true;
        // The four GameManager switches set here are all true.
        gm.respawnOpponents = true;

        gm.ambientSource = managers.AddComponent<AudioSource>();
        // Ambient sound and music get separate sources on the GameManager object.
        gm.musicSource = managers.AddComponent<AudioSource>();
        gm.musicClip = new AudioClip { name = "music" };
        gm.loseClip = new AudioClip { name = "lose" };
        gm.winClip = new AudioClip { name = "win" };

        // Settings fan
        SettingsButton settings = Ui<RectTransform>("Settings", ui).gameObject.AddComponent<SettingsButton>();
        settings.title = Obj("SettingsTitle", settings.transform);
        settings.settingsButton = Button("SettingsButton", settings.transform, settings.ToggleSettings);
        settings.soundButton = Button("SoundButton", settings.transform, settings.ToggleSound);
        settings.soundIcon = Ui<Image>("Icon", settings.soundButton.transform);
        settings.vibratebutton = Button("VibrateButton", settings.transform, settings.ToggleVibrate);
        settings.vibrateIcon = Ui<Image>("Icon", settings.vibratebutton.transform);
        settings.gdprButton = Button("GDPRButton", settings.transform, settings.ClickGDPR);
        settings.noAdsButton = Button("NoAdsButton", settings.transform, settings.NoAdsButtonTapped);
        settings.restoreButton = Button("RestoreButton", settings.transform, settings.RestoreButtonTapped);
        // Three sound sprites and three snapshots, one per SoundState value; the snapshots are
        // named in that enum's order, on, musicOff, off.
        settings.soundSprites = Sprites("sound", 3);
        // Two vibrate sprites, one per VibrateState value.
        settings.vibrateSprites = Sprites("vibrate", 2);
        settings.snapshots = new[] { new AudioMixerSnapshot { name = "On" }, new AudioMixerSnapshot { name = "MusicOff" }, new AudioMixerSnapshot { name = "Off" } };

        // Skins
        AvatarManager avatars = Obj("Avatars", ui).AddComponent<AvatarManager>();
        // The avatar button sits in the settings fan but opens AvatarManager's grid.
        settings.avatarButton = Button("AvatarButton", settings.transform, avatars.ShowGrid);
        SkinsButton skins = settings.avatarButton.gameObject.AddComponent<SkinsButton>();
        skins.unreadLabel = Ui<Text>("Unread", settings.avatarButton.transform);
        skins.badge = Obj("Badge", settings.avatarButton.transform);
        skins.rays = Obj("Rays", settings.avatarButton.transform);
        skins.icon = Ui<Image>("Icon", settings.avatarButton.transform);
        avatars.skinsButton = skins;
        avatars.avatarBG = Obj("AvatarBG", avatars.transform);
        // The skins button and the avatar manager share one unread label.
        avatars.unreadLabel = skins.unreadLabel;
        avatars.grid = Ui<RectTransform>("Grid", avatars.avatarBG.transform);
        Button("CloseGrid", avatars.avatarBG.transform, avatars.HideGrid);
        avatars.avatarFade = Obj("AvatarFade", avatars.avatarBG.transform);
        GameObject cellPrefab = Engine.NewPrefab("AvatarCell");
        cellPrefab.AddComponent<RectTransform>();
        AvatarCell cell = cellPrefab.AddComponent<AvatarCell>();
        cell.avatarBG = Ui<Image>("BG", cellPrefab.transform);
        cell.avatarImage = Ui<Image>("Avatar", cellPrefab.transform);
        cell.avatarLabel = Ui<Text>("Label", cellPrefab.transform);
        cell.outline = cellPrefab.AddComponent<Outline>();
        // The click handler is bound to this prefab's AvatarCell.
        cellPrefab.AddComponent<Button>().onClick.AddListener(cell.AvatarCellTapped);
        avatars.avatarCellPrefab = cell;

        AvatarPopup popup = Obj("AvatarPopup", ui).AddComponent<AvatarPopup>();
        popup.popupBG = Obj("PopupBG", popup.transform, false);
        // The fade behind the popup is a button that hides it, kept inactive like the popup
        // background.
        popup.fade = Button("Fade", popup.transform, avatars.HidePopup).gameObject;
        popup.fade.SetActive(false);
        popup.rays = Obj("Rays", popup.popupBG.transform, false);
        popup.title = Ui<Text>("Title", popup.popupBG.transform);
        popup.description = Ui<Text>("Description", popup.popupBG.transform);
        popup.avatarImage = Ui<Image>("Avatar", popup.popupBG.transform);
        popup.avatarBG = Ui<Image>("AvatarBG", popup.popupBG.transform);
        popup.aSource = popup.gameObject.AddComponent<AudioSource>();
        popup.starParty = Ui<RectTransform>("StarParty", popup.popupBG.transform).gameObject;
        popup.starParty.SetActive(false);
        StarParty party = popup.starParty.AddComponent<StarParty>();
        // The star party starts hidden, and its rectTRN is the popup's avatar image, not its own
        // rect.
        party.rectTRN = (RectTransform)popup.avatarImage.transform;
        GameObject starPrefab = Engine.NewPrefab("Star");
        StarParticle star = starPrefab.AddComponent<StarParticle>();
        star.rectTRN = starPrefab.AddComponent<RectTransform>();
        star.star = Ui<Image>("Star", starPrefab.transform).transform;
        star.tail = Ui<Image>("Tail", starPrefab.transform).transform;
        // StarParty gets the star prefab as its RectTransform, the component StarParticle also
        // stores as rectTRN.
        party.particlePrefab = star.rectTRN;

        // Race interface
        ThrustButton thrust = Ui<Image>("ThrustButton", ui).gameObject.AddComponent<ThrustButton>();
        // Ui<Image> already added the Image, so GetComponent returns that one.
        thrust.image = thrust.GetComponent<Image>();
        thrust.thrustOff = new Sprite { name = "thrustOff" };
        thrust.thrustOn = new Sprite { name = "thrustOn" };
        FeverMeterScript meter = Ui<RectTransform>("FeverMeter", ui).gameObject.AddComponent<FeverMeterScript>();
        meter.rTRN = (RectTransform)meter.transform;
        meter.bgImage = Ui<Image>("BG", meter.transform);
        meter.progressImage = Ui<Image>("Progress", meter.bgImage.transform);
        meter.maxImage = Ui<Image>("Max", meter.bgImage.transform);
        FeverButton feverButton = Ui<RectTransform>("FeverButton", ui).gameObject.AddComponent<FeverButton>();
        feverButton.anim = feverButton.gameObject.AddComponent<Animator>();
        feverButton.feverGroup = Obj("FeverGroup", feverButton.transform);
        // Text and rays start hidden; the progress image under the same group stays active.
        feverButton.feverText = Obj("FeverText", feverButton.feverGroup.transform, false);
        feverButton.feverRays = Obj("FeverRays", feverButton.feverGroup.transform, false);
        feverButton.progressImage = Ui<Image>("Progress", feverButton.feverGroup.transform);

        RankLevelScript rank = Ui<RectTransform>("RankLevel", ui).gameObject.AddComponent<RankLevelScript>();
        rank.rTRN = (RectTransform)rank.transform;
        rank.hideGroup = Obj("HideGroup", rank.transform);
        rank.rankingProgress = Ui<Image>("RankingProgress", rank.hideGroup.transform);
        rank.lastRankingProgress = Ui<Image>("LastRankingProgress", rank.hideGroup.transform);
        rank.rankLabel = Ui<Text>("RankLabel", rank.hideGroup.transform);
        rank.laurel = Obj("Laurel", rank.hideGroup.transform);
        // Rank-up and score view start hidden while the rest of the group is active.
        rank.rankUp = Obj("RankUp", rank.transform, false);
        rank.scoreView = Obj("ScoreView", rank.transform, false);
        rank.scoreLabel = Ui<Text>("ScoreLabel", rank.scoreView.transform);

        TipManager tips = Obj("Tips", ui).AddComponent<TipManager>();
        tips.popup = Button("Popup", tips.transform, tips.Close).gameObject;
        tips.popup.SetActive(false);
        tips.label = Ui<Text>("Label", tips.popup.transform);
        tips.illustration = Ui<Image>("Illustration", tips.popup.transform);
        tips.hand = Obj("Hand", tips.popup.transform, false);
        // Both the popup and its restart button call Close.
        tips.restart = Button("Restart", tips.popup.transform, tips.Close).gameObject;
        tips.restartText = Ui<Text>("Text", tips.restart.transform);
        tips.mini = Obj("Mini", tips.transform, false);
        tips.miniLabel = Ui<Text>("Label", tips.mini.transform);
        tips.miniIllustration = Ui<Image>("Illustration", tips.mini.transform);
        tips.miniHand = Obj("Hand", tips.mini.transform, false);
        // Five sprites each, tip0 to tip4 and minitip0 to minitip4, matching TipType from nosteer
        // to jump; swipe and none get none.
        tips.sprites = Sprites("tip", 5);
        tips.miniSprites = Sprites("minitip", 5);

        Obj("FPS", ui).AddComponent<OptimizeFPS>();

        // Scene order: the game manager wakes first, the canvas last.
        managers.SetActive(true);
        // Services, cameras and world then wake in turn, and the canvas last, so the interface
        // scripts find the road, duck and managers awake.
        services.SetActive(true);
        rig.SetActive(true);
        bossRig.SetActive(true);
        world.SetActive(true);
        canvas.SetActive(true);
    }

    static RankLabelScript RankLabelPrefab()
    {
        // The first call builds the prefab; later calls, from BuildDuckGame or BuildDuck, reuse
        // it.
        if (rankLabelPrefab) return rankLabelPrefab;
        GameObject go = Engine.NewPrefab("RankLabel");
        go.AddComponent<RectTransform>();
        rankLabelPrefab = go.AddComponent<RankLabelScript>();
        rankLabelPrefab.label = Ui<Text>("Label", go.transform);
        return rankLabelPrefab;
    }

    /// <summary>A duck with what PlayerCar reads: body, model, crown, particles, sounds.</summary>
    static PlayerCar BuildDuck(GameObject go)
    {
        // Body and collider are added before PlayerCar, so both already exist on the object when
        // it is added.
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>();
        PlayerCar duck = go.AddComponent<PlayerCar>();
        duck.models = Obj("Models", go.transform);
        duck.anim = duck.models.AddComponent<Animator>();
        duck.modelParent = Obj("ModelParent", duck.models.transform).transform;
        GameObject model = Obj("Model", duck.modelParent);
        duck.rend = model.AddComponent<Renderer>();
        // Two materials on the model's renderer.
        duck.rend.materials = new[] { new Material(), new Material() };
        duck.model = model.transform;
        // Crown and fever trail start inactive; the three particle systems stay active.
        duck.crown = Obj("Crown", duck.models.transform, false).transform;
        duck.myParticleSystem = Obj("Bubbles", go.transform).AddComponent<ParticleSystem>();
        duck.feverStars = Obj("FeverStars", go.transform).AddComponent<ParticleSystem>();
        duck.feverParty = Obj("FeverParty", go.transform).AddComponent<ParticleSystem>();
        duck.feverTrail = Obj("FeverTrail", go.transform, false).AddComponent<TrailRenderer>();
        duck.feverMaterial = new Material { name = "fever" };
        duck.feverColors = palette;
        duck.rankLabelPrefab = RankLabelPrefab();
        duck.feverSource = go.AddComponent<AudioSource>();
        // Two fever sources beside the single feverSource.
        duck.feverSources = new[] { go.AddComponent<AudioSource>(), go.AddComponent<AudioSource>() };
        duck.bubbleSource = go.AddComponent<AudioSource>();
        duck.bubbleLoopSource = go.AddComponent<AudioSource>();
        duck.bounceSource = go.AddComponent<AudioSource>();
        duck.poffSource = go.AddComponent<AudioSource>();
        duck.duckSource = go.AddComponent<AudioSource>();
        // Each sound set has three clips, named fever0 to fever2 and so on.
        duck.feverClips = Clips("fever", 3);
        duck.feverClip = new AudioClip { name = "feverOn" };
        duck.bubbleClips = Clips("bubble", 3);
        duck.bounceClips = Clips("bounce", 3);
        duck.poffClips = Clips("poff", 3);
        duck.duckClips = Clips("quack", 3);
        duck.jumpClip = new AudioClip { name = "jump" };
        duck.splashClip = new AudioClip { name = "splash" };
        return duck;
    }

    /// <summary>
    /// A road tile of the given type: 0.6 long, turning 45 degrees for the curves, with its lanes,
    /// fence, sides, fever pieces, start line and arrows.
    /// </summary>
    static RoadTile BuildTile(GameObject go, string type)
    {
        RoadTile tile = go.AddComponent<RoadTile>();
        // Enum.Parse throws on a name RoadType lacks; callers pass st0 or a name MakeAsset has
        // checked.
        tile.roadType = (RoadType)Enum.Parse(typeof(RoadType), type);
        // Only s1 is marked horizontal.
        tile.horizontal = tile.roadType == RoadType.s1;
        float turn = leftTurns.Contains(type) ? -45 : (rightTurns.Contains(type) ? 45 : 0);
        // Ramps rise or fall 0.2 over the tile; curves never also rise, since no type is in both
        // the turn and rise lists.
        float rise = type == "bridgeUp" || type == "u1" ? 0.2f : (type == "bridgeDown" || type == "d1" ? -0.2f : 0);
        // The radius that makes a 45-degree arc 0.6 long, the same as a straight tile: 0.6 / (π/4)
        // ≈ 0.764.
        float radius = 0.6f / (Mathf.PI / 4);
        // A curve ends on that arc: x = ±0.764 × (1 − cos 45°) ≈ ±0.224 and z = 0.764 × sin 45° ≈
        // 0.540; a straight tile ends 0.6 ahead.
        Vector3 end = turn == 0 ? new Vector3(0, rise, 0.6f)
            : new Vector3(Mathf.Sign(turn) * radius * (1 - Mathf.Cos(Mathf.PI / 4)), rise, radius * Mathf.Sin(Mathf.PI / 4));
        tile.origo = Obj("Origo", go.transform).transform;
        // Origo is the turn's centre, one radius to the side the road bends, or the tile's own
        // position for straight tiles.
        tile.origo.localPosition = new Vector3(turn == 0 ? 0 : Mathf.Sign(turn) * radius, 0, 0);
        tile.endPoint = Obj("EndPoint", go.transform).transform;
        tile.endPoint.localPosition = end;
        // The end point turns with the road, so lanes placed under it face the new heading.
        tile.endPoint.localEulerAngles = new Vector3(0, turn, 0);
        tile.leftLane = Obj("LeftLane", tile.endPoint).transform;
        // Lanes lie 0.12 either side of the end point's centre line.
        tile.leftLane.localPosition = new Vector3(-0.12f, 0, 0);
        tile.rightLane = Obj("RightLane", tile.endPoint).transform;
        tile.rightLane.localPosition = new Vector3(0.12f, 0, 0);
        tile.fence = Obj("Fence", go.transform);
        tile.fenceCollider = Obj("FenceCollider", tile.fence.transform);
        tile.sides = Obj("Sides", go.transform);
        tile.feverRamp = FeverPiece("FeverRamp", go.transform);
        tile.feverStart = FeverPiece("FeverStart", go.transform);
        // Each fever piece is an inactive parent with one active Side child.
        tile.feverEnd = FeverPiece("FeverEnd", go.transform);
        tile.startLine = Obj("StartLine", go.transform, false);
        tile.arrow90 = Obj("Arrow90", go.transform, false);
        // Start line and both arrows are hidden.
        tile.arrow135 = Obj("Arrow135", go.transform, false);
        return tile;
    }

    static FeverSide FeverPiece(string name, Transform tile)
    {
        GameObject parent = Obj(name, tile, false);
        FeverSide side = Obj("Side", parent.transform).AddComponent<FeverSide>();
        side.rend = side.gameObject.AddComponent<Renderer>();
        side.indexes = new List<int> { 0 };
        side.feverColors = palette;
        return side;
    }

    /// <summary>The asset at a Resources path, as a blank placeholder; null where the game has none.</summary>
    static UnityEngine.Object MakeAsset(string path)
    {
        // Folder is the text before the first slash and name the text after the last, e.g.
        // RoadTiles/l2a gives RoadTiles and l2a; a path without a slash has an empty folder and
        // gets null.
        string folder = path.Contains("/") ? path.Substring(0, path.IndexOf('/')) : "";
        string name = path.Substring(path.LastIndexOf('/') + 1);
        GameObject go;
        switch (folder)
        {
            case "RoadTiles":
                // Unknown tile names return null here, so BuildTile's Enum.Parse only sees defined
                // names.
                if (!Enum.IsDefined(typeof(RoadType), name)) return null;
                go = Engine.NewPrefab(name);
                BuildTile(go, name);
                return go;
            case "Ducks":
                go = Engine.NewPrefab(name);
                // Only the name Duckling gets a Duckling with a sphere collider; every other Ducks
                // name gets a full duck from BuildDuck.
                if (name == "Duckling")
                {
                    go.AddComponent<Duckling>();
                    go.AddComponent<SphereCollider>();
                }
                else
                {
                    BuildDuck(go);
                }
                return go;
            case "Avatars":
                go = Engine.NewPrefab(name);
                // Avatar prefabs are a renderer with two materials.
                go.AddComponent<Renderer>().materials = new[] { new Material(), new Material() };
                return go;
            case "ParticleEffects":
                go = Engine.NewPrefab(name);
                go.AddComponent<ParticleSystem>();
                go.AddComponent<Rigidbody>();
                return go;
            case "Decoration":
                go = Engine.NewPrefab(name);
                Decoration decoration = go.AddComponent<Decoration>();
                // The decoration keeps a reference to its own sphere collider.
                decoration.collider = go.AddComponent<SphereCollider>();
                decoration.min = 0.5f;
                decoration.max = 1.2f;
                decoration.radius = 0.1f;
                return go;
            case "Ambient":
                // Ambient paths return an AudioClip, not a GameObject.
                return new AudioClip { name = name };
            default:
                // Any other folder, or a path with no slash, returns null.
                return null;
        }
    }

    // ---------------------------------------------------------------- Loader

    static void BuildLoader()
    {
        // The level picker's canvas stays inactive until its slider and labels are wired.
        GameObject canvas = Obj("Canvas", null, false);
        canvas.AddComponent<RectTransform>();
        LevelPicker picker = canvas.AddComponent<LevelPicker>();
        picker.slider = Ui<Slider>("Slider", canvas.transform);
        picker.slider.minValue = 1;
        // The slider spans levels 1 to 30 and starts at 1.
        picker.slider.maxValue = 30;
        picker.slider.value = 1;
        // The new value is dropped; SetLevel is called with no argument.
        picker.slider.onValueChanged.AddListener(value => picker.SetLevel());
        picker.label = Ui<Text>("Label", canvas.transform);
        picker.versionLabel = Ui<Text>("VersionLabel", canvas.transform);
        Button("PlayButton", canvas.transform, picker.PlayButtonTapped);
        // Play and video buttons call the picker's handlers directly.
        Button("VideoButton", canvas.transform, picker.VideoButtonTapped);
        canvas.SetActive(true);
    }
}
