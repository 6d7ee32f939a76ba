// The engine's part: the game's two scenes built in code, as a Unity scene would hold them. Scene 0 is
// the launch (loading text, analytics start, the singletons kept across scenes), scene 1 the game
// (player, platforms, camera, menus, popups, ads, store). Placeholder assets (meshes, sprites,
// textures, materials, animation clips) are made here; songs and note clips come from Resources/.
using System;
using System.Collections.Generic;
using Callevel;
using CustomComponents;
using GameScene;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the game's two scenes in code and wires, by direct field assignment, the references a
/// scene file would hold. HostDriver reads PlatformsHiddenMask back to tell whether the camera is
/// hiding the platforms.
/// </summary>
public static class GameScenes
{
    /// <summary>Culling mask the camera uses while the tutorial hides the platforms (all but their layer, 8).</summary>
    public const int PlatformsHiddenMask = ~(1 << 8);

    /// <summary>Registers both scenes; then Engine.LoadScene(0) starts the game.</summary>
    public static void Register()
    {
        // Seeds Unity's random generator with a fixed value before anything is built, so runs
        // given the same commands start from the same random sequence.
        UnityEngine.Random.InitState(1);
        // Only the builder delegates are handed over here. Nothing is created until
        // Engine.LoadScene is asked for index 0 or 1.
        Engine.RegisterScene(0, BuildLaunch);
        Engine.RegisterScene(1, BuildGame);
    }

    /// <summary>
    /// The launch scene has one manager object holding the event sender and its GamesQuery, a
    /// translated loading label on its own canvas, and three bare singleton objects that get no
    /// references here.
    /// </summary>
    static void BuildLaunch()
    {
        var launch = new GameObject("LaunchSceneManager");
        var sender = launch.AddComponent<CallevelEventSender>();
        // The sender and its GamesQuery share one object, and the sender gets the query directly
        // rather than looking it up.
        sender.GamesQuery = launch.AddComponent<GamesQuery>();
        var manager = launch.AddComponent<LaunchSceneManager>();
        manager.CallevelEventSender = sender;
        // Passing true makes Label add TranslatedUIText instead of a plain Text. The canvas is a
        // root UI object with no parent.
        manager.LoadingMessage = Label("LoadingText", UI("LaunchCanvas", null).transform, "Loading...", true);

        new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
        new GameObject("ObdeRexManager").AddComponent<ObdeRexManager>();
        new GameObject("AndroidBackController").AddComponent<AndroidBackController>();
    }

    /// <summary>
    /// Creates the managers first, then songs, camera, start platform, player, particles, prefabs
    /// and UI. Every cross-reference is assigned only at the end, once all the objects it needs
    /// exist.
    /// </summary>
    static void BuildGame()
    {
        // Created first so that its Start (which sets the world skin) runs before the others' Start.
        var game = new GameObject("GameController").AddComponent<GameController>();

        // The game scene makes its own CallevelEventSender and GamesQuery pair, separate from the
        // launch scene's. This sender goes to GameController and IAPHandler.
        var callevel = new GameObject("CallevelEventSender");
        var sender = callevel.AddComponent<CallevelEventSender>();
        sender.GamesQuery = callevel.AddComponent<GamesQuery>();

        // Among the managers, this is the only one built on an inactive object. GameProgression is
        // added while its object is switched off.
        var progression = Make("GameProgression", null, false).AddComponent<GameProgression>();
        var scoreManager = new GameObject("ScoreManager").AddComponent<ScoreManager>();
        var notesPlayer = new GameObject("GameNotesPlayer").AddComponent<GameNotesPlayer>();
        var worldSkinner = new GameObject("WorldSkinner").AddComponent<WorldSkinner>();
        var transition = new GameObject("WorldTransitionController").AddComponent<WorldTransitionController>();
        var spawner = new GameObject("PlatformSpawner").AddComponent<PlatformSpawner>();
        var continuer = new GameObject("GameContinuer").AddComponent<GameContinuer>();
        var iap = new GameObject("IAPHandler").AddComponent<IAPHandler>();
        var noAds = new GameObject("NoAdsHandler").AddComponent<NoAdsHandler>();
        var banner = new GameObject("BannerDisplayer").AddComponent<BannerDisplayer>();
        var interstitial = new GameObject("InterstitialDisplayer").AddComponent<InterstitialDisplayer>();
        var reward = new GameObject("RewardVideoDisplayer").AddComponent<RewardVideoDisplayer>();
        var skinHolder = new GameObject("BallSkinHolder").AddComponent<BallSkinHolder>();

        // Songs, each with its world skin.
        var allMusic = new GameObject("AllMusic").AddComponent<AllMusic>();
        // Two songs, each with top, bottom and particle gradient colours for its world skin. Each
        // song's name also selects its MIDI asset under Resources/Songs.
        allMusic.Musics = new[]
        {
            Song("SongA", allMusic.transform, new Color(0.2f, 0.4f, 0.9f), new Color(0.9f, 0.5f, 0.7f), new Color(1f, 0.8f, 0.3f)),
            Song("SongB", allMusic.transform, new Color(0.1f, 0.7f, 0.5f), new Color(0.05f, 0.1f, 0.3f), new Color(0.5f, 1f, 0.9f)),
        };

        // Camera with its skybox.
        var cameraObject = new GameObject("Main Camera");
        // Places the camera 3.5 up and 5 behind the origin, tilted 20 degrees about the x axis so
        // it looks down at the track.
        cameraObject.transform.position = new Vector3(0, 3.5f, -5);
        cameraObject.transform.rotation = Quaternion.AngleAxis(20, Vector3.right);
        var camera = cameraObject.AddComponent<Camera>();
        // The skybox material carries only a name. HostDriver later prints its _TopColor and
        // _BottomColor values.
        cameraObject.AddComponent<Skybox>().material = new Material { name = "Skybox" };
        cameraObject.AddComponent<Animator>();
        var cameraController = cameraObject.AddComponent<GameCameraController>();
        cameraObject.AddComponent<EnableCameraDepthInForward>();

        // The start platform, where the ball waits and the tutorial shows its swipe bands.
        var startPlatform = new GameObject("StartPlatform");
        // The start platform's renderer is kept for the tutorial handler, which receives it as
        // platformRenderer.
        var startRenderer = Body(startPlatform, Box("StartPlatform", 2.4f, 0.2f, 2.4f), new Material { name = "StartPlatform" });
        var tuto = startPlatform.AddComponent<TutoPlatformHandler>();

        // The player: steered in x, bounced in y and moved forward in z on the same object; the ball
        // mesh (skinned, rolling) and its particles are children.
        var player = new GameObject("Player");
        // The X controller, the ZY controller, the collision handler and the feedback all sit on
        // the one Player object, so they move the same transform.
        var playerX = player.AddComponent<PlayerXController>();
        var playerZY = player.AddComponent<PlayerZYController>();
        var collision = player.AddComponent<BallCollisionHandler>();
        var feedback = player.AddComponent<PlayerFeedback>();
        // This child's renderer is the one shared as playerZY.mesh, collision.player and
        // feedback.ballRenderer. HostDriver reports the ball as hidden when it is disabled.
        var ball = Make("Ball", player.transform);
        var ballRenderer = Body(ball, Box("Ball", 0.4f, 0.4f, 0.4f), new Material { name = "Ball" });
        ball.AddComponent<PlayerSkinner>().ballSkinHolder = skinHolder;
        // A duration of 1 makes this a one-second, non-looping burst.
        var death = Particles("DeathParticles", player.transform, 1f);
        var particleHandler = Make("BallParticles", player.transform).AddComponent<ParticleHandler>();

        // World particles following the ball.
        var worldParticles = new GameObject("WorldParticles").AddComponent<WorldParticleSystemHandler>();
        // Eight world particle levels, each a one-element array around a system left at its
        // default settings, because Particles is called without a duration.
        var levels = new ParticleSystem[8][];
        for (var i = 0; i < levels.Length; i++) levels[i] = new[] { Particles("Level" + i + "Particles", worldParticles.transform) };
        (worldParticles.level0Particles, worldParticles.level1Particles, worldParticles.level2Particles, worldParticles.level3Particles) = (levels[0], levels[1], levels[2], levels[3]);
        (worldParticles.level4Particles, worldParticles.level5Particles, worldParticles.level6Particles, worldParticles.level7Particles) = (levels[4], levels[5], levels[6], levels[7]);
        worldParticles.playerZYController = playerZY;
        worldParticles.gameProgression = progression;
        var ambient = new GameObject("AmbientParticles");
        ambient.AddComponent<ParticleSystem>();
        // The ambient object gets its ParticleSystem before WorldParticleSystem, and only the ZY
        // controller is handed to it.
        ambient.AddComponent<WorldParticleSystem>().playerZYController = playerZY;

        // Prefabs: a platform, the checkpoint, ball skin particles, a skin cell.
        GameObject platformPrefab, checkpointPrefab, cellPrefab;
        // These arrays are declared outside the using block so they stay usable after the prefab
        // scope closes.
        ParticleSystem[] comboBase, comboFull, comboOnce;
        // Objects made inside this block are created under Engine.PrefabScope. The scope is
        // disposed at the closing brace, so objects made after it are not covered.
        using (Engine.PrefabScope())
        {
            platformPrefab = PlatformPrefab();
            checkpointPrefab = CheckpointPrefab();
            comboBase = new[] { Particles("ComboBaseParticles", null) };
            comboFull = new[] { Particles("ComboFullParticles", null) };
            comboOnce = new[] { Particles("ComboOnceParticles", null, 1f) };
            cellPrefab = CellPrefab();
        }
        // Every skin gets the same three combo particle arrays; they are not copied per skin.
        skinHolder.ballSkins = Skins(comboBase, comboFull, comboOnce);

        // The UI.
        var canvas = UI("Canvas", null);
        // The play button is a BRAROTIAButton directly under the canvas. HostDriver finds it by
        // the name PlayButton for pointer down and up, and the same component goes to playerX,
        // game and continuer.
        var playButton = UI("PlayButton", canvas.transform).AddComponent<BRAROTIAButton>();

        var startMenu = UI("StartMenu", canvas.transform).AddComponent<StartMenu>();
        startMenu.ScoreText = Label("BestScoreText", startMenu.transform, "0.0");
        startMenu.scoreManager = scoreManager;
        // The skins menu starts inactive. The skins button opens it and SkinsCloseButton closes
        // it.
        var skinsMenu = UI("SkinsMenu", canvas.transform, false);
        var skinsButton = UI("SkinsButton", startMenu.transform);
        skinsButton.AddComponent<Animator>();
        var access = skinsButton.AddComponent<BallSkinsAccessButton>();
        access.nbNewText = Label("NewCountText", skinsButton.transform, "");
        var currentSkin = skinsButton.AddComponent<CurrentSkinSprite>();
        currentSkin.ballSkinHolder = skinHolder;
        currentSkin.imageComponent = skinsButton.AddComponent<Image>();
        // The two listeners run in the order given, so the menu is activated before access.OnClick
        // runs.
        Clickable(skinsButton, () => skinsMenu.SetActive(true), access.OnClick);

        var bottomMenu = UI("BottomMenu", startMenu.transform);
        // The buy button ends up as bottom.noAdsOff and the inactive owned badge as
        // bottom.noAdsOn.
        var noAdsButton = MakeButton("NoAdsButton", bottomMenu.transform, noAds.onBuyNoAds);
        var noAdsOwned = UI("NoAdsOwned", bottomMenu.transform, false);
        noAdsOwned.AddComponent<Image>();
        var restoreButton = UI("RestoreButton", bottomMenu.transform);
        var restore = restoreButton.AddComponent<RestoreHandler>();
        Clickable(restoreButton, restore.restore);
        var volumeButton = UI("VolumeButton", bottomMenu.transform);
        var volume = volumeButton.AddComponent<VolumeSwitch>();
        volume.ImageBtn = volumeButton.AddComponent<Image>();
        (volume.ColorWhenMute, volume.ColorWhenNotMute) = (new Color(0.5f, 0.5f, 0.5f), Color.white);
        (volume.SpriteWhenMute, volume.SpriteWhenNotMute) = (new Sprite { name = "VolumeOff" }, new Sprite { name = "VolumeOn" });
        var bottom = bottomMenu.AddComponent<BottomMenuController>();
        (bottom.noAdsOn, bottom.noAdsOff, bottom.noAdsHandler) = (noAdsOwned, noAdsButton, noAds);
        // Only the restore button is listed for NoadsHider to act on.
        var hider = bottomMenu.AddComponent<NoadsHider>();
        (hider.noAdsHandler, hider.gameObjects) = (noAds, new[] { restoreButton });

        // The in-game menu starts inactive, and GameController receives it as InGameMenu.
        var inGameMenu = UI("InGameMenu", canvas.transform, false);
        var scoreBackground = UI("ScoreBackground", inGameMenu.transform).AddComponent<Image>();
        // Label returns the Text component, so ScoreText is added through its gameObject to the
        // same object.
        var scoreText = Label("ScoreText", inGameMenu.transform, "0.0").gameObject.AddComponent<ScoreText>();
        scoreText.scoreManager = scoreManager;
        (scoreText.normalSprite, scoreText.highScoreBeatenSprite) = (new Sprite { name = "ScoreNormal" }, new Sprite { name = "ScoreBest" });
        scoreText.highScoreBeatenText = Label("HighScoreText", inGameMenu.transform, "NEW BEST!");
        scoreText.backgroundImage = scoreBackground;
        (scoreText.normalTextColor, scoreText.bestScoreTextColor) = (Color.white, new Color(1f, 0.85f, 0.2f));
        // A one-second, non-looping burst under the in-game menu, used for the best-score effect.
        scoreText.particleEmitterBestScore = Particles("BestScoreParticles", inGameMenu.transform, 1f);
        // The perfect label starts empty. An Animator is added to it later, when feedback is
        // wired.
        var perfectText = Label("PerfectText", inGameMenu.transform, "");

        // The swipe helper and the tutorial UI start active, unlike the menus around them.
        var swipeHelper = UI("SwipeHelper", canvas.transform);
        swipeHelper.AddComponent<Image>();
        swipeHelper.AddComponent<Animator>();
        var swipe = swipeHelper.AddComponent<SwipeHelperController>();
        (swipe.startMenuAnim, swipe.tutoSwipeRightAnim, swipe.tutoSwipeLeftAnim) = (Clip("StartMenu"), Clip("TutoSwipeRight"), Clip("TutoSwipeLeft"));

        var tutoUI = UI("TutoUI", canvas.transform);
        var tutoAnimations = tutoUI.AddComponent<TutoUIAnimations>();
        tutoAnimations.animator = tutoUI.AddComponent<Animator>();
        (tutoAnimations.step1IdleAnimation, tutoAnimations.step1ToStep2Animation, tutoAnimations.step2OutAnimation) = (Clip("Step1Idle"), Clip("Step1ToStep2"), Clip("Step2Out"));
        var tutoText = Label("TutoText", tutoUI.transform, "Swipe to move the ball");
        // The end-tutorial and restart buttons call GameController methods directly.
        MakeButton("EndTutoButton", tutoUI.transform, game.OnEndTutoButtonClick);

        var restartMenu = UI("RestartMenu", canvas.transform, false);
        MakeButton("RestartButton", restartMenu.transform, game.OnRestartButtonClick);

        // The continue popup starts inactive, and its duration is set to 5.
        var continuePopup = UI("ContinuePopup", canvas.transform, false).AddComponent<ContinuePopupScript>();
        Label("ContinueTitle", continuePopup.transform, "Continue?");
        continuePopup.progressBar = UI("ProgressBar", continuePopup.transform).AddComponent<Image>();
        continuePopup.progressBar.material = new Material { name = "ProgressBar" };
        continuePopup.duration = 5;
        MakeButton("WatchVideoButton", continuePopup.transform, continuePopup.OnDisplayAd);
        MakeButton("ContinueCloseButton", continuePopup.transform, continuePopup.OnCloseButton);
        // The reward success popup is parented to the canvas, not to the continue popup, and
        // starts inactive.
        continuePopup.rewardSuccessPopup = UI("RewardSuccessPopup", canvas.transform, false);
        Label("RewardSuccessText", continuePopup.rewardSuccessPopup.transform, "Touch to continue");

        var winPopup = UI("WinSkinPopup", canvas.transform, false).AddComponent<WinPlayerSkinPopup>();
        winPopup.skinImage = UI("WonSkinImage", winPopup.transform).AddComponent<Image>();
        winPopup.achievementDescription = Label("WonSkinDescription", winPopup.transform, "", true);
        winPopup.achievementProgress = Label("WonSkinProgress", winPopup.transform, "");
        MakeButton("WonSkinOkButton", winPopup.transform, winPopup.OnButtonOkClick);

        // The skin info popup starts active: its Awake hides it.
        var infoPopup = UI("SkinInfoPopup", canvas.transform).AddComponent<SkinPopupInfo>();
        infoPopup.skinImage = UI("InfoSkinImage", infoPopup.transform).AddComponent<Image>();
        infoPopup.achievementDescription = Label("InfoDescription", infoPopup.transform, "", true);
        infoPopup.achievementProgress = Label("InfoProgress", infoPopup.transform, "");
        MakeButton("InfoCloseButton", infoPopup.transform, infoPopup.hide);

        // The skin list sits inside the skins menu and builds its cells from cellPrefab. It also
        // gets the info popup, the menu and the skin holder.
        var skinList = UI("SkinList", skinsMenu.transform).AddComponent<SkinSelectionList>();
        (skinList.popupInfo, skinList.cellPrefab, skinList.menu, skinList.ballSkinsHolder) = (infoPopup, cellPrefab, skinsMenu, skinHolder);
        MakeButton("SkinsCloseButton", skinsMenu.transform, () => skinsMenu.SetActive(false));

        // This one inactive loading screen is shared by NoAdsHandler, RestoreHandler and
        // RewardVideoDisplayer.
        var loadingScreen = UI("LoadingScreen", canvas.transform, false);
        Label("LoadingScreenText", loadingScreen.transform, "Loading...", true);

        // The resizer sits on the canvas and gets the camera along with the no-ads handler.
        var resizer = canvas.AddComponent<BannerUIResizer>();
        (resizer.noAdsHandler, resizer.mainCamera) = (noAds, camera);

        // References, as the scene holds them.
        game.PlatformSpawner = spawner;
        game.GameProgression = progression;
        game.GameCameraController = cameraController;
        game.playerZY = playerZY;
        game.playerX = playerX;
        game.playerFeedback = feedback;
        game.AllMusic = allMusic;
        game.GameNotesPlayer = notesPlayer;
        game.BallCollisionHandler = collision;
        game.ScoreManager = scoreManager;
        game.WorldSkinner = worldSkinner;
        game.WorldTransitionController = transition;
        game.StartMenu = startMenu;
        game.RestartMenu = restartMenu;
        game.InGameMenu = inGameMenu;
        game.TutoUI = tutoUI;
        game.ScoreText = scoreText;
        game.TutoPlatformHandler = tuto;
        game.SwipeHelperController = swipe;
        game.SwipeHelperUI = swipeHelper;
        game.CallevelEventSender = sender;
        game.gameContinuer = continuer;
        // The same play button also goes to playerX.playButton and continuer.playButton.
        game.startPlayButton = playButton;

        progression.scoreManager = scoreManager;
        (scoreManager.collisionHandler, scoreManager.GameNotesPlayer) = (collision, notesPlayer);

        // The transition controller reaches the music, notes player, camera, collision handler and
        // skinner through these fields.
        transition.Progression = progression;
        transition.AllMusic = allMusic;
        transition.GameNotesPlayer = notesPlayer;
        transition.GameCameraController = cameraController;
        transition.BallCollisionHandler = collision;
        transition.WorldSkinner = worldSkinner;

        spawner.Progression = progression;
        spawner.ScoreManager = scoreManager;
        spawner.StandardPlatform = platformPrefab;
        // The field name CheckpointPerfab is kept as the component declares it.
        spawner.CheckpointPerfab = checkpointPrefab;
        spawner.AllMusic = allMusic;
        spawner.Player = player;
        spawner.WorldTransitionController = transition;
        // Sets the spawner's SpawnRightPositionMax field to 0.8.
        spawner.SpawnRightPositionMax = 0.8f;
        spawner.animationPlatformSpawn = Clip("PlatformSpawn");

        cameraController.collisionHandler = collision;
        (cameraController.CameraFadeInClip, cameraController.CameraFadeOutClip) = (Clip("CameraFadeIn"), Clip("CameraFadeOut"));
        cameraController.progressionManager = progression;
        cameraController.scoreManager = scoreManager;
        // The controller holds the same Camera component HostDriver reads through
        // GameCameraController.Camera.
        cameraController.Camera = camera;
        (cameraController.platformHiddenLayerMask, cameraController.platformShownLayerMask) = (PlatformsHiddenMask, -1);

        tuto.skinner = worldSkinner;
        tuto.platformRenderer = startRenderer;
        tuto.SwipeHelperController = swipe;
        tuto.tutoText = tutoText;
        tuto.tutoUI = tutoUI;
        tuto.tutoUIAnimations = tutoAnimations;
        (tuto.swipeRightText, tuto.swipeCenterText) = ("Swipe right", "Swipe to the center");

        (playerX.playButton, playerX.Camera) = (playButton, camera);
        (playerZY.collisionHandler, playerZY.mesh, playerZY.Platform) = (collision, ballRenderer, startPlatform);
        (collision.gameProgressionManager, collision.platformSpawner, collision.player) = (progression, spawner, ballRenderer);
        (feedback.scoreManager, feedback.collisionHandler, feedback.deathFeedback, feedback.ballRenderer) = (scoreManager, collision, new[] { death }, ballRenderer);
        feedback.perfectTextFeedback = perfectText;
        // The Animator for the perfect feedback is added to the perfect label's own object.
        feedback.perfectAnimator = perfectText.gameObject.AddComponent<Animator>();
        feedback.perfectAnimationClip = Clip("Perfect");
        (particleHandler.ballSkinHolder, particleHandler.scoreManager, particleHandler.worldSkinner, particleHandler.collisionHandler) = (skinHolder, scoreManager, worldSkinner, collision);

        continuer.continuePopup = continuePopup;
        continuer.GameProgression = progression;
        continuer.PlayerFeedback = feedback;
        continuer.interstitialDisplayer = interstitial;
        continuer.rewardVideoDisplayer = reward;
        continuer.ballSkinHolder = skinHolder;
        continuer.winPlayerSkinPopup = winPopup;
        continuer.playButton = playButton;
        // The continuer gets the popups, the ad displayers, the skin holder and the GameController
        // itself.
        continuer.gameController = game;

        // The IAP handler uses the game scene's sender, not the launch scene's.
        iap.CallevelEventSender = sender;
        (noAds.inAppHandler, noAds.loadingScreen, noAds.ballSkinHolder, noAds.winPlayerSkinPopup) = (iap, loadingScreen, skinHolder, winPopup);
        (restore.loader, restore.iAPHandler) = (loadingScreen, iap);
        (banner.noAdsHandler, banner.progression) = (noAds, progression);
        (interstitial.gameProgression, interstitial.noAdsHandler) = (progression, noAds);
        // The reward video displayer gets only the shared loading screen.
        reward.loadingScreen = loadingScreen;
    }

    /// <summary>
    /// Makes a child of AllMusic holding a Music component, plus a grandchild WorldSkin with the
    /// three colours. Resources.Load returns null when Songs/&lt;name&gt; has no TextAsset.
    /// </summary>
    static Music Song(string name, Transform parent, Color top, Color bottom, Color particles)
    {
        var song = Make(name, parent);
        var music = song.AddComponent<Music>();
        music.MidiFile = Resources.Load<TextAsset>("Songs/" + name);
        music.skin = Make(name + "Skin", song.transform).AddComponent<WorldSkin>();
        (music.skin.TopGradientColor, music.skin.BottomGradientColor, music.skin.ParticlesGradientColor) = (top, bottom, particles);
        return music;
    }

    /// <summary>The default ball, then one ball unlocked by each achievement.</summary>
    static List<BallSkin> Skins(ParticleSystem[] comboBase, ParticleSystem[] comboFull, ParticleSystem[] comboOnce)
    {
        var skins = new List<BallSkin>();
        // Starting at -1 adds the default skin ahead of one skin per achievement. Achievement.Ids
        // has 17 entries, so 18 skins result; for example, i = 7 gives "ball8", linked to Ids[7].
        for (var i = -1; i < Achievement.Ids.Length; i++)
        {
            // For i of zero or more, the skin number is i + 1, so the first achievement's skin is
            // "ball1".
            var id = i < 0 ? "default" : "ball" + (i + 1);
            skins.Add(new BallSkin
            {
                id = id,
                ballSelectorSprite = new Sprite { name = id },
                ballMesh = Box(id, 0.4f, 0.4f, 0.4f),
                texture = new Texture { name = id },
                baseFeedback = comboBase,
                fullFeedback = comboFull,
                fullOnceFeedback = comboOnce,
                linkedAchievementID = i < 0 ? "" : Achievement.Ids[i],
                needAchievement = i >= 0,
            });
        }
        return skins;
    }

    /// <summary>
    /// A single material is shared as the mesh material, the on-material and the perfect-precision
    /// material. The 1.6 by 0.2 by 1 box gives the platform its size.
    /// </summary>
    static GameObject PlatformPrefab()
    {
        var platform = new GameObject("Platform");
        var material = new Material { name = "Platform" };
        Body(platform, Box("Platform", 1.6f, 0.2f, 1), material);
        platform.AddComponent<Animator>();
        platform.AddComponent<PlatformDestroyer>().idleAnim = Clip("PlatformIdle");
        var onOff = platform.AddComponent<PlatformOnOffIndicator>();
        (onOff.onMaterial, onOff.platformPassedAnimation) = (material, Clip("PlatformPassed"));
        platform.AddComponent<PlatformOscillator>();
        platform.AddComponent<PlatformPerfectPrecision>().Materials = new[] { material };
        platform.AddComponent<PlatformPerfectIndicator>().animationClips = new[] { Clip("Perfect1"), Clip("Perfect2"), Clip("Perfect3"), Clip("Perfect4") };
        platform.AddComponent<BoostPlatformJumpAmplitudeIndicator>();
        return platform;
    }

    /// <summary>
    /// The checkpoint is 3.6 wide against the platform's 1.6. Its hit particles and empty label are
    /// children of the prefab.
    /// </summary>
    static GameObject CheckpointPrefab()
    {
        var checkpoint = new GameObject("Checkpoint");
        Body(checkpoint, Box("Checkpoint", 3.6f, 0.2f, 1), new Material { name = "Checkpoint" });
        checkpoint.AddComponent<Animator>();
        checkpoint.AddComponent<CheckpointDestroyer>().idleAnim = Clip("CheckpointIdle");
        var manager = checkpoint.AddComponent<CheckpointPlatformManager>();
        manager.onHitParticles = new[] { Particles("CheckpointParticles", checkpoint.transform, 1f) };
        manager.animationOnHit = Clip("CheckpointHit");
        manager.textOnCheckpoint = Label("CheckpointLabel", checkpoint.transform, "");
        return checkpoint;
    }

    /// <summary>
    /// The skin cell is a root UI object with a BRAROTIAImage, a child lock Image and a click
    /// handler wired to its own OnClick.
    /// </summary>
    static GameObject CellPrefab()
    {
        var cell = UI("SkinCell", null);
        var component = cell.AddComponent<SkinSelectionCell>();
        component.image = cell.AddComponent<BRAROTIAImage>();
        component.baseMaterial = new Material { name = "SkinCell" };
        component.lockImage = UI("Lock", cell.transform).AddComponent<Image>();
        Clickable(cell, component.OnClick);
        return cell;
    }

    static GameObject Make(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        // With false, the child keeps its local values instead of its world position, so it sits
        // at the parent's origin.
        if (parent != null) go.transform.SetParent(parent, false);
        // The object is switched off only after parenting.
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>A UI object: a RectTransform in place of the plain transform.</summary>
    static GameObject UI(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        // HostDriver recognises UI roots by checking that their transform is a RectTransform.
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    static Text Label(string name, Transform parent, string text, bool translated = false)
    {
        var go = UI(name, parent);
        // Both branches are typed as Text, so TranslatedUIText must derive from Text.
        var label = translated ? go.AddComponent<TranslatedUIText>() : go.AddComponent<Text>();
        label.text = text;
        return label;
    }

    static GameObject MakeButton(string name, Transform parent, UnityAction onClick)
    {
        var go = UI(name, parent);
        Clickable(go, onClick);
        return go;
    }

    /// <summary>
    /// Adds one Button and registers each listener in argument order.
    /// </summary>
    static void Clickable(GameObject go, params UnityAction[] listeners)
    {
        var button = go.AddComponent<Button>();
        foreach (var listener in listeners) button.onClick.AddListener(listener);
    }

    static MeshRenderer Body(GameObject go, Mesh mesh, Material material)
    {
        go.AddComponent<MeshFilter>().mesh = mesh;
        var renderer = go.AddComponent<MeshRenderer>();
        // Assigns sharedMaterial, so objects given the same Material instance share it.
        renderer.sharedMaterial = material;
        return renderer;
    }

    /// <summary>
    /// The mesh has no vertices; the size is recorded only as bounds centred at the origin.
    /// </summary>
    static Mesh Box(string name, float x, float y, float z) => new Mesh { name = name, bounds = new Bounds(Vector3.zero, new Vector3(x, y, z)) };

    static ParticleSystem Particles(string name, Transform parent, float duration = 0)
    {
        var particles = Make(name, parent).AddComponent<ParticleSystem>();
        // Zero or a negative duration leaves the system at its defaults.
        if (duration <= 0) return particles;
        // main is a module struct whose setters write through to the particle system.
        var main = particles.main;
        main.duration = duration;
        main.loop = false;
        return particles;
    }

    /// <summary>
    /// An empty clip that carries only its name.
    /// </summary>
    static AnimationClip Clip(string name) => new AnimationClip { name = name };
}
