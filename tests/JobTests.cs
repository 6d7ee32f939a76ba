// One test per job of the game (DESIGN.md, "Jobs"), each driving the scenes the host builds through
// frames, touches, clicks and popup taps as a player would, and asserting what the job delivers.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Callevel;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tests launch the game through the shared helpers, drive it frame by frame with the host's
/// touches, drags, clicks, console commands and popup answers, and then assert on scene objects,
/// save files, the log lines written by the backend and ad hooks, and recorded sound ids. Game time
/// passes only inside Until, Wait and Steer, so anything expected to appear later is polled with
/// Until and a limit in game seconds. PlayAndDie and LaunchShowingLoadingTexts bundle the two most
/// repeated sequences: a steered run ended by a missed landing, and a launch that samples the
/// loading label every frame.
/// </summary>
public class JobTests : JobTest
{
    /// <summary>
    /// First throws when no object has the name, active or not, so a missing object fails the test
    /// here rather than in an assertion; Text and Progress both read through this.
    /// </summary>
    static GameObject Obj(string name) => Engine.Objects.First(go => go.name == name);
    static string Text(string name) => Obj(name).GetComponent<Text>().text;
    /// <summary>
    /// The bar's material float is the continue countdown's position; the continue tests read it to
    /// check that the countdown runs, pauses and restarts.
    /// </summary>
    static float Progress() => Obj("ProgressBar").GetComponent<Image>().material.GetFloat("_Progress");

    /// <summary>Plays (perfectly steered) for that many seconds, then misses a landing and waits for the continue popup.</summary>
    void PlayAndDie(float seconds)
    {
        StartRun();
        Steer(seconds);
        // At x = 5 the ball is beside every platform, so the next landing misses; the continue
        // popup then gets 3 game seconds to appear.
        SteerOff();
        Assert.True(Until(() => Active("ContinuePopup"), 3));
    }

    List<string> LaunchShowingLoadingTexts()
    {
        // Launch calls this block once per frame; GameObject.Find returns null for a missing or
        // inactive label, and the null check skips that frame.
        var shown = new List<string>();
        Launch(eachFrame: () =>
        {
            var label = GameObject.Find("LoadingText")?.GetComponent<Text>().text;
            // Repeats are dropped, so the list holds each distinct label in the order it was first
            // shown, and its last entry is the final text before the game scene.
            if (label != null && !shown.Contains(label)) shown.Add(label);
        });
        return shown;
    }

    [Fact]
    public void Job01_LaunchSendsStartEventsShowsLoadingProgressAndLoadsTheGame()
    {
        var shown = LaunchShowingLoadingTexts();
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Contains("Loading... 0%", shown);
        // An intermediate percentage must be seen, so progress is reported in steps and not just
        // at 0% and the end.
        Assert.Contains(shown, t => t.StartsWith("Loading... ") && t.EndsWith("%") && t != "Loading... 0%" && t != "Loading... 100%");
        Assert.Equal("Starting...", shown.Last());
        // The events are sent after the scene loads, so they are polled for 2 seconds; a count of
        // exactly one also rules out a duplicate send.
        Assert.True(Until(() => Logged("[Backend] event application_start value= online=True") == 1 && Logged("[Backend] event advertising_id") == 1, 2));
        Assert.True(Active("PlayButton"));
        Assert.NotEmpty(Game.PlatformSpawner.StandardPlatformPool.InUse());
    }

    [Fact]
    public void Job02_TutorialTeachesBothSwipesCountsDownIsRememberedAndItsButtonStartsPlay()
    {
        // With tutorialDone false, Launch writes no tutorial save, and the test expects the
        // tutorial instead of the start menu.
        Launch(tutorialDone: false);
        var tuto = Find<Animator>("TutoUI");
        var swipe = Find<Animator>("SwipeHelper");
        var camera = Game.GameCameraController.Camera;
        Assert.False(Active("StartMenu"));
        // While the tutorial runs, the camera culls with the mask GameScenes names for hidden
        // platforms; after the end button it goes back to -1, every layer.
        Assert.Equal(GameScenes.PlatformsHiddenMask, camera.cullingMask);
        Assert.Equal(("Step1Idle", "TutoSwipeRight"), (tuto.currentState, swipe.currentState));

        Host.Touch(540);
        Wait(0.1f);
        // Dragging right from 540 to 800 completes step one; the drag back to 200 completes the
        // left swipe without lifting the finger.
        Host.Drag(800);
        Assert.True(Until(() => tuto.currentState == "Step1ToStep2", 3));
        Assert.Equal("TutoSwipeLeft", swipe.currentState);
        Host.Drag(200);
        Assert.True(Until(() => !Active("SwipeHelper"), 3));
        Host.Release();
        Assert.Equal("Step2Out", tuto.currentState);
        // The tutorial is saved as played before its end button is clicked.
        Assert.True(TutorialPersistance.loadFromFile().hasPlayedTutorial);

        Host.Click("EndTutoButton");
        Wait(0.2f);
        Assert.False(Active("TutoUI"));
        Assert.True(Active("StartMenu"));
        Assert.Equal(-1, camera.cullingMask);
        StartRun();
        Wait(1);
        Assert.True(Active("InGameMenu"));
        Assert.True(Ball.position.z > 1);
    }

    [Fact]
    public void Job03_ARunBouncesTheBallForwardOverThePlatformsSteeredByDragsWithTheCameraFollowingAndPlatformsRecycled()
    {
        Launch();
        // The nearest platform and its z are kept so the end of the test can tell whether it was
        // recycled.
        var first = Game.PlatformSpawner.StandardPlatformPool.InUse().OrderBy(p => p.transform.position.z).First();
        var firstZ = first.transform.position.z;
        var camera = Game.GameCameraController.Camera.transform;
        Host.Touch(540);
        // The finger stays down after the touch that starts the run, so the drags below steer the
        // ball.
        Assert.True(Until(() => Game.GameProgression.gameObject.activeSelf, 2));

        // The finger is held and dragged towards the platform the ball lands on next.
        var finger = 540f;
        var xs = new List<float>();
        var ys = new List<float>();
        // With a condition that is never true, Until runs the whole 10 seconds, 600 frames,
        // calling the block before each one.
        Until(() => false, 10, () =>
        {
            var next = Game.PlatformSpawner.StandardPlatformPool.InUse().Where(p => p.transform.position.z > Ball.position.z - 0.4f)
                .OrderBy(p => p.transform.position.z).First();
            // The finger moves by the ball's horizontal gap to the next platform times 60, so a
            // gap of 0.5 moves it 30 further that frame.
            finger += (next.transform.position.x - Ball.position.x) * 60;
            Host.Drag(finger);
            xs.Add(Ball.position.x);
            ys.Add(Ball.position.y);
        });
        // The ball reached both sides of the band from -0.5 to 0.5, so the drags moved it both
        // ways.
        Assert.True(xs.Min() < -0.5f && xs.Max() > 0.5f);
        Assert.True(ys.Max() - ys.Min() > 0.5f);
        Assert.True(Game.GameProgression.gameObject.activeSelf);
        Assert.False(Active("ContinuePopup"));
        // After 10 seconds z must be at least 16 and at most 18 times
        // GameProgression.ForwardBySeconde.
        Assert.InRange(Ball.position.z, 10 * 1.6f, 10 * 1.8f * GameProgression.ForwardBySeconde);
        // The camera stays 5 units behind the ball, compared to one decimal place.
        Assert.Equal(-5, camera.position.z - Ball.position.z, 1);
        // The first platform is either back in the pool and inactive or reused further ahead.
        Assert.True(!first.activeSelf || first.transform.position.z > firstZ);
        Assert.All(Game.PlatformSpawner.StandardPlatformPool.InUse(), p => Assert.True(p.transform.position.z > camera.position.z));
    }

    [Fact]
    public void Job04_ScoringCountsTimePerfectCombosAndTheCheckpointBeatsTheHighScoreAndKeepsTheBest()
    {
        Launch();
        var bonuses = new List<int>();
        // Only the added amount of each change is kept, so the list is the sequence of perfect
        // bonuses.
        Game.ScoreManager.onScoreChangedByPerfectOrReset += (total, added) => bonuses.Add(added);
        StartRun();
        // Steering stops at the first speed level change or after 12 seconds, whichever comes
        // first.
        Steer(12, () => Game.GameProgression.SpeedLevelIndex == 1);
        // A perfect combo adds 1, 2, 3, 4 and 5, then stays at 5.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 5 }, bonuses.Take(6));
        Assert.Contains(10, bonuses);
        Assert.Equal("+10", Text("PerfectText"));
        // The score is the sum of bonuses plus 0.25 per second of real play; bonuses summing 40
        // after 10 seconds give 42.5, compared to one decimal place.
        Assert.Equal(bonuses.Sum() + 0.25f * Game.GameProgression.CurrentRealTime, Game.ScoreManager.score, 1);
        Assert.True(Obj("HighScoreText").GetComponent<Text>().enabled);

        // With the host offline, the test expects the won-skin popup right after the miss and no
        // continue popup.
        Host.Execute("offline");
        SteerOff();
        Assert.True(Until(() => Active("WinSkinPopup"), 3));
        while (Host.Click("WonSkinOkButton")) Wait(0.1f);
        Assert.True(Active("RestartMenu"));
        var score = Game.ScoreManager.score;
        Assert.Equal(score, ScorePersistantData.loadFromFile().maxScore);
        Host.Click("RestartButton");
        Wait(0.2f);
        // The restart menu shows the best score with one decimal, as the save holds it.
        Assert.Equal(score.ToString("0.0"), Text("BestScoreText"));
    }

    [Fact]
    public void Job05_TheCheckpointSpeedsUpAndChangesSongWorldSkinAndSkyboxColours()
    {
        Launch();
        var song = Game.AllMusic.CurrentMusic;
        var sky = Game.GameCameraController.Camera.GetComponent<Skybox>().material;
        Assert.Equal(song.skin.TopGradientColor, sky.GetColor("_TopColor"));
        // Recording starts before the run, so the check below sees that the transition sound has
        // not played yet.
        var sounds = RecordSounds();
        StartRun();
        // The host's display announces the next speed before the level index changes, and no
        // transition sound has played by then.
        Assert.True(Steer(12, () => Host.Show().Contains("\"SPEED 1\"")));
        Assert.DoesNotContain(6, sounds);
        Assert.True(Steer(4, () => Game.GameProgression.SpeedLevelIndex == 1));
        Assert.Contains(6, sounds); // the transition sound
        var next = Game.AllMusic.CurrentMusic;
        Assert.NotSame(song, next);
        Assert.Same(next.skin, Game.WorldSkinner.GetCurrentSkin());
        // A tenth of a second after the change, time runs at 1.9 and the sky is between the old
        // and the new colours.
        Steer(0.1f);
        Assert.Equal(1.9f, Game.GameProgression.TimeScale, 3);
        var fading = sky.GetColor("_TopColor");
        Assert.NotEqual(song.skin.TopGradientColor, fading);
        Assert.NotEqual(next.skin.TopGradientColor, fading);
        Steer(0.2f);
        // By 0.3 seconds after the change the sky has fully reached the new song's colours.
        Assert.Equal(next.skin.TopGradientColor, sky.GetColor("_TopColor"));
        Assert.Equal(next.skin.BottomGradientColor, sky.GetColor("_BottomColor"));
    }

    [Fact]
    public void Job06_AWatchedVideoContinuesTheRunWhereTheBallFell()
    {
        Launch();
        PlayAndDie(4);
        // The platform the ball missed is kept so its centre can be compared with where the
        // continued run resumes.
        var missed = Game.BallCollisionHandler.MissingPlatform;
        Wait(1);
        // One second after the popup, the countdown is between 0.15 and 0.25.
        Assert.InRange(Progress(), 0.15f, 0.25f);

        Host.Click("WatchVideoButton");
        // The loading screen covers the wait from the click on, until the reward popup replaces
        // it.
        Assert.True(Active("LoadingScreen"));
        Assert.True(Until(() => Active("RewardSuccessPopup"), 5));
        Assert.False(Active("LoadingScreen") || Active("ContinuePopup"));
        // The continued run puts the ball over the centre of the platform it missed.
        Assert.Equal(missed.GetComponent<MeshRenderer>().bounds.center.x, Ball.position.x);

        var z = Ball.position.z;
        // A tap on the reward popup closes it and resumes play.
        Host.Touch(540);
        Wait(0.1f);
        Host.Release();
        Assert.False(Active("RewardSuccessPopup"));
        Steer(3);
        Assert.True(Ball.position.z > z + 2);
        Assert.True(Game.GameProgression.gameObject.activeSelf);
        Assert.False(Active("RestartMenu"));
    }

    [Fact]
    public void Job06_AFailedVideoSaysSoAndRestartsTheCountdownAndGivingUpEndsTheRun()
    {
        Launch();
        PlayAndDie(4);
        // Going offline before the click makes the video fail; up to 15 seconds are allowed for
        // the failure popup.
        Host.Execute("offline");
        Host.Click("WatchVideoButton");
        Assert.True(Until(() => MNPopup.Current?.message == "No videos available,\nplease try again.", 15));
        Assert.Equal(1, Logged("[MNPopup] No internet connection"));
        Assert.False(Active("LoadingScreen"));
        var paused = Progress();
        Wait(0.5f);
        // The countdown stands still while the failure popup is up.
        Assert.Equal(paused, Progress());
        Assert.True(Host.Popup("OK"));
        Wait(0.5f);
        // After OK the countdown restarts: 0.5 seconds later it is between 0.05 and 0.15.
        Assert.InRange(Progress(), 0.05f, 0.15f);

        // Closing the continue popup gives up the run, which ends in the restart menu with
        // progression inactive.
        Host.Click("ContinueCloseButton");
        Assert.False(Active("ContinuePopup"));
        Assert.True(Until(() => Active("RestartMenu"), 3));
        Assert.False(Game.GameProgression.gameObject.activeSelf);
    }

    [Fact]
    public void Job07_TheEndOfARunReportsItShowsWonSkinsThenAnInterstitialAndRestartsWithTheNextSong()
    {
        Launch();
        // 21 seconds of play reach both the 50 and the 200 point skins, so two won-skin popups
        // come one after the other.
        PlayAndDie(21);
        // The continue countdown runs out.
        Assert.True(Until(() => Active("WinSkinPopup"), 7));
        Assert.Equal(("ball1", "Score 50 points in a game", "50/50"), (Find<Image>("WonSkinImage").sprite.name, Text("WonSkinDescription"), Text("WonSkinProgress")));
        // No interstitial plays while won-skin popups are queued; it plays once after the last one
        // is dismissed.
        Assert.Equal(0, Logged("[Vungle] playAd"));
        Host.Click("WonSkinOkButton");
        Wait(0.1f);
        Assert.Equal(("ball2", "Score 200 points in a game"), (Find<Image>("WonSkinImage").sprite.name, Text("WonSkinDescription")));
        Host.Click("WonSkinOkButton");
        Wait(0.1f);
        Assert.True(Active("RestartMenu"));
        Assert.Equal(1, Logged("[Vungle] playAd MWMMEDI32690"));

        Assert.True(Until(() => Logged("[Backend] event achievement_completed value=achievement_score_200_points_in_a_game") == 1, 2));
        // The game report begins with the name of the song played, read before the restart changes
        // it.
        Assert.Equal(1, Logged("[Backend] event game_report_v2 value={\"world_name\":\"" + Game.AllMusic.CurrentMusic.name));
        Assert.Equal(1, Logged("[PlayGames] ReportProgress " + GPGSIds.achievement_score_50_points_in_a_game + " 100"));
        var saved = new AchievementStorage().GetSavedAchievements();
        Assert.True(saved[0].completed && saved[1].completed && !saved[8].completed);
        // The achievement at index 3 counts games out of 15, so one game gives 100 / 15, about
        // 6.67 percent.
        Assert.Equal(100f / 15, saved[3].percentCompleted, 3);

        var song = Game.AllMusic.CurrentMusic;
        Host.Click("RestartButton");
        Wait(0.2f);
        // Restarting moves to another song and puts the ball back at z = 0.
        Assert.NotSame(song, Game.AllMusic.CurrentMusic);
        Assert.True(Active("StartMenu"));
        Assert.Equal(0, Ball.position.z);
        StartRun();
        Steer(2);
        Assert.True(Ball.position.z > 2);
    }

    [Fact]
    public void Job08_AchievementsFromPlayGamesUnlockASkinShownAsNewThatCanBeChosenWhileLockedOnesExplainThemselves()
    {
        // Progress made on another device, kept by Play Games.
        GooglePlayGames.PlayGamesPlatform.Activate();
        // Progress reported before launch is picked up when the game signs in, as if made on
        // another device.
        Social.ReportProgress(GPGSIds.achievement_play_15_games, 100, null);
        Launch();
        Assert.Equal(1, Logged("[PlayGames] Authenticate -> signed in"));
        var button = Find<Animator>("SkinsButton");
        Assert.Equal("+1", Text("NewCountText"));
        Assert.True(button.GetBool("hasNew"));

        Host.Click("SkinsButton");
        Wait(0.1f);
        Assert.True(Active("SkinsMenu"));
        // Opening the skins menu clears the button's new flag.
        Assert.False(button.GetBool("hasNew"));
        var cells = Engine.Objects.Where(go => go.name == "SkinCell(Clone)" && go.activeInHierarchy).ToList();
        // One cell per achievement plus the default ball's cell.
        Assert.Equal(Achievement.Ids.Length + 1, cells.Count);
        // Only the default cell and the one for the skin unlocked from Play Games show no lock.
        Assert.Equal(new[] { 0, 4 }, Enumerable.Range(0, cells.Count).Where(i => !cells[i].GetComponent<SkinSelectionCell>().lockImage.gameObject.activeSelf));

        // Clicking a locked cell opens its explanation with current progress and leaves the ball
        // on the default mesh.
        Host.Click("SkinCell(Clone)", 2);
        Assert.True(Active("SkinInfoPopup"));
        Assert.Equal(("Score 50 points in a game", "0/50"), (Text("InfoDescription"), Text("InfoProgress")));
        Host.Click("InfoCloseButton");
        Assert.False(Active("SkinInfoPopup"));
        Assert.Equal("default", Obj("Ball").GetComponent<MeshFilter>().mesh.name);

        // Clicking the unlocked cell selects its skin: the menu closes, and the mesh, button
        // sprite and saved choice all become ball4.
        Host.Click("SkinCell(Clone)", 5);
        Wait(0.1f);
        Assert.False(Active("SkinsMenu"));
        Assert.Equal("ball4", Obj("Ball").GetComponent<MeshFilter>().mesh.name);
        Assert.Equal("ball4", Find<Image>("SkinsButton").sprite.name);
        Assert.Equal("ball4", BallSkinStorage.loadFromFile("default").selectedSkin);
    }

    [Fact]
    public void Job09_NoAdsAnswersUnpaidRestoresNothingAndAProcessedPurchaseRemovesAdsAndGrantsItsSkin()
    {
        Launch();
        var canvas = (RectTransform)Obj("Canvas").transform;
        var camera = Game.GameCameraController.Camera;
        // While ads are on, the canvas bottom sits 200 up and the camera's field of view is 70;
        // the purchase below changes them to 0 and 60.
        Assert.Equal((200f, 70f), (canvas.offsetMin.y, camera.fieldOfView));

        Host.Click("NoAdsButton");
        Assert.True(Active("LoadingScreen"));
        Assert.True(Until(() => MNPopup.Current != null, 2));
        // The store declines the payment, and its reason is shown in an error popup.
        Assert.Equal(("Error", "Something went wrong. Failure reason = PaymentDeclined"), (MNPopup.Current.title, MNPopup.Current.message));
        Host.Popup("OK");
        Assert.False(Active("LoadingScreen"));

        // Restoring finds nothing to restore: both buttons stay and no purchase file is written.
        Host.Click("RestoreButton");
        Wait(0.1f);
        Assert.False(Active("LoadingScreen"));
        Assert.True(Active("NoAdsButton") && Active("RestoreButton"));
        Assert.False(File.Exists(SavePath("iapData.dat")));

        var iap = Find<IAPHandler>("IAPHandler");
        // The purchase is handed to ProcessPurchase directly, as the store would after a payment,
        // with a product built from the no-ads id.
        var product = new Product(new ProductDefinition(IAPHandler.NoAdsProductId, ProductType.NonConsumable));
        Assert.Equal(PurchaseProcessingResult.Complete, iap.ProcessPurchase(new PurchaseEventArgs(product)));
        Assert.Equal(1, Logged("[MoPub] destroyBanner"));
        Assert.False(Active("NoAdsButton") || Active("RestoreButton"));
        Assert.True(Active("NoAdsOwned"));
        Assert.Equal((0f, 60f), (canvas.offsetMin.y, camera.fieldOfView));
        // Buying no ads completes the achievement at index 7 and wins its skin, shown at once in
        // the won-skin popup.
        Assert.True(AchievementManager.instance.achievements[7].completed);
        Assert.Equal(1, Logged("[PlayGames] ReportProgress " + GPGSIds.achievement_buy_no_ads + " 100"));
        Assert.True(Active("WinSkinPopup"));
        Assert.Equal(("ball8", "Buy no ads"), (Find<Image>("WonSkinImage").sprite.name, Text("WonSkinDescription")));
        Assert.True(Until(() => Logged("[Backend] event inapp_purchased value=" + IAPHandler.NoAdsProductId) == 1, 2));
        Assert.True(Find<NoAdsHandler>("NoAdsHandler").hasNoAds());
        Assert.Contains(IAPHandler.NoAdsProductId, File.ReadAllText(SavePath("iapData.dat")));
    }

    [Fact]
    public void Job10_AdsGoThroughTheMediationWaterfallsFallBackToMoPubAndAdMobAndTheBannerIsShownAndReloaded()
    {
        // Three networks are set to return no fill before launch, so the waterfall falls through
        // them.
        AdStubs.NoFill.UnionWith(new[] { "vungle", "unity", "applovin" });
        Launch();
        Assert.True(Until(() => Logged("[Backend] mediation config for") == 1, 1));
        Assert.True(Until(() => Logged("[MoPub] showBanner YOUR_MOPUB_BANNER_AD_UNIT_ID True") == 1, 2));
        // 31 seconds of play keep the banner on screen past 30 seconds before play stops.
        PlayAndDie(31);
        // The death interstitial was prepared down the whole waterfall, in the config's order, then from MoPub.
        var steps = new[] { "[Vungle] adPlayable MWMMEDI32690 False", "[UnityAds] GetPlacementState obdeRexDeathInterstitial -> NoFill",
            "[AppLovin] event LOADINTERFAILED", "[MoPub] onInterstitialLoaded YOUR_MOPUB_DEATH_INTERSTITIAL_AD_UNIT_ID" };
        // For each step, the index of the first log line starting with it, or -1 when none does.
        var at = steps.Select(step => Logs.FindIndex(l => l.StartsWith(step))).ToList();
        // The first step must be found and each one must come after the one before; a missing
        // later step gives -1, which breaks the order, as in 3, 8, -1.
        Assert.True(at[0] >= 0 && at.Zip(at.Skip(1), (a, b) => a < b).All(ordered => ordered));
        // The banner, shown for over 30 seconds, is reloaded when play stops.
        Assert.Equal(1, Logged("[MoPub] destroyBanner"));
        Assert.Equal(2, Logged("[MoPub] showBanner YOUR_MOPUB_BANNER_AD_UNIT_ID True"));

        // The rewarded video's first choice now has no fill either, so the reward has to come
        // through the next fallback.
        AdStubs.NoFill.Add("mopub");
        Host.Click("WatchVideoButton");
        Assert.True(Until(() => Active("RewardSuccessPopup"), 15));
        Assert.Equal(1, Logged("[MoPub] onRewardedVideoFailed YOUR_MOPUB_CONTINUE_REWARDED_AD_UNIT_ID"));
        Assert.Equal(1, Logged("[AdMob] OnAdRewarded"));
        // The rotation goes on: the next rewarded video asks MoPub first again.
        Assert.Equal(0, BouncingBallAds.AdsPersistentData.loadFromFile().currentAdProviderIndex);

        // Tapping the reward popup resumes play; after a short steered stretch and a miss, the
        // death interstitial prepared earlier is shown once.
        Host.Touch(540);
        Wait(0.1f);
        Host.Release();
        Steer(2);
        SteerOff();
        Assert.True(Until(() => Active("WinSkinPopup"), 3));
        while (Host.Click("WonSkinOkButton")) Wait(0.1f);
        Assert.Equal(1, Logged("[MoPub] showInterstitialAd YOUR_MOPUB_DEATH_INTERSTITIAL_AD_UNIT_ID"));
    }

    [Fact]
    public void Job11_AnalyticsEventsAreKeptOfflineAndSentInOrderOnceBackOnline()
    {
        // Reachability is set before launch, so the start events are stored instead of sent.
        Application.internetReachability = NetworkReachability.NotReachable;
        Launch();
        var stored = new CallevelEventStorage().GetSavedEvents();
        Assert.Equal(new[] { "application_start", "advertising_id" }, stored.Select(e => e.event_type));
        Assert.All(stored, e => Assert.False(e.online));
        Assert.Equal(0, Logged("[Backend] event"));

        Host.Execute("online");
        StartRun();
        Steer(1);
        SteerOff();
        // Back online, the game report is sent, and the stored events go out before it.
        Assert.True(Until(() => Logged("[Backend] event game_report_v2") == 1, 3));
        var sent = Logs.Where(l => l.StartsWith("[Backend] event ")).ToList();
        // Exactly three events: the two stored at launch, still marked offline, in their order,
        // and then the game report sent online; the storage ends up empty.
        Assert.Equal(3, sent.Count);
        Assert.StartsWith("[Backend] event application_start value= online=False", sent[0]);
        Assert.StartsWith("[Backend] event advertising_id", sent[1]);
        Assert.EndsWith("online=True", sent[2]);
        Assert.Empty(new CallevelEventStorage().GetSavedEvents());
    }

    [Fact]
    public void Job12_TheSongPlaysDuringARunAndTheVolumeButtonMutesIt()
    {
        Launch();
        Wait(1);
        // No one-shot sound plays before the run starts.
        Assert.Equal(0, Logged("[Audio] PlayOneShot"));
        var sounds = RecordSounds();
        StartRun();
        Steer(3);
        var played = Logged("[Audio] PlayOneShot");
        // Three seconds of steered play give between 4 and 12 one-shot sounds.
        Assert.InRange(played, 4, 12);
        Assert.Contains(3, sounds); // perfect
        Assert.Contains(76, sounds); // the melody: a main note of either song
        // Offline, the miss leads straight to the restart menu.
        Host.Execute("offline");
        SteerOff();
        Assert.True(Until(() => Active("RestartMenu"), 3));
        Assert.Contains(7, sounds); // death
        Host.Click("RestartButton");

        var volume = Find<Image>("VolumeButton");
        Assert.Equal("VolumeOn", volume.sprite.name);
        Host.Click("VolumeButton");
        Assert.Equal("VolumeOff", volume.sprite.name);
        // The button's sprite and the music player's muted flag change together.
        Assert.True(MusicPlayer.instance.isMuted);
        StartRun();
        Steer(3);
        // A muted run of the same length plays no further one-shot sound.
        Assert.Equal(played, Logged("[Audio] PlayOneShot"));
    }

    [Fact]
    public void Job13_TheBackKeyAsksBeforeQuittingCancelKeepsTheGameAndQuitEndsIt()
    {
        Launch();
        Host.Execute("key escape");
        // The quit popup does not open in the same step as the key; it is there 0.2 seconds later.
        Assert.Null(MNPopup.Current);
        Wait(0.2f);
        Assert.Equal(new[] { "Quit", "Cancel" }, MNPopup.Current.actionNames);
        Assert.Equal("You are about to quit the game.", MNPopup.Current.message);
        Host.Popup("Cancel");
        // Cancel closes the popup at once and no quit is requested.
        Assert.Null(MNPopup.Current);
        Wait(0.2f);
        Assert.False(Engine.QuitRequested);

        Host.Execute("key escape");
        Wait(0.2f);
        Host.Popup("Quit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void Job14_TextsShowInTheDevicesLanguage()
    {
        var culture = CultureInfo.CurrentUICulture;
        // The culture is changed before launch, so all the texts below, the loading labels
        // included, are in French.
        CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
        try
        {
            Assert.Equal("Démarrage...", LaunchShowingLoadingTexts().Last());
            Assert.Equal("Chargement...", Text("LoadingScreenText"));
            Host.Click("SkinsButton");
            Wait(0.1f);
            Host.Click("SkinCell(Clone)", 2);
            Assert.Equal("Marquer 50 points en une partie", Text("InfoDescription"));
            // Offline, the no-ads button answers with the no-connection popup in French.
            Host.Execute("offline");
            Host.Click("NoAdsButton");
            Assert.Equal(("Pas de connexion internet", "Connectez-vous à internet et réessayez."), (MNPopup.Current.title, MNPopup.Current.message));
        }
        finally
        {
            // The old culture is put back even when an assertion fails, so the following tests see
            // their usual texts.
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
