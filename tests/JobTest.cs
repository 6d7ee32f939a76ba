// Shared by the job tests: the game started from the host's scenes with the backend stand-in on
// loopback, the host's input driver, and a player's perfect steering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public abstract class JobTest : GameTest
{
    static readonly string BackendBase = BackendStub.Start();
    protected readonly HostDriver Host = new HostDriver();

    protected JobTest()
    {
        Environment.SetEnvironmentVariable("STUB_WEB_BASE", BackendBase);
    }

    protected int Logged(string text) => Logs.Count(l => l.Contains(text));

    protected static string SavePath(string file) => Path.Combine(Application.persistentDataPath, file);

    /// <summary>Builds the launch scene and runs frames until the game scene is up; by default as a player who has done the tutorial.</summary>
    protected void Launch(bool tutorialDone = true, Action eachFrame = null)
    {
        if (tutorialDone) File.WriteAllText(SavePath("tutorial.dat"), "{\"hasPlayedTutorial\":true}");
        GameScenes.Register();
        Engine.LoadScene(0);
        Until(() => SceneManager.GetActiveScene().buildIndex == 1, 5, eachFrame);
        Wait(0.5f);
    }

    /// <summary>Runs frames until the condition holds (true) or the game seconds run out (false).</summary>
    protected static bool Until(Func<bool> condition, float seconds, Action eachFrame = null)
    {
        for (var i = 0; i < seconds * 60; i++)
        {
            if (condition()) return true;
            eachFrame?.Invoke();
            Engine.Frame();
        }
        return condition();
    }

    protected static bool Active(string name) => Engine.Objects.Any(go => go.name == name && go.activeInHierarchy);
    protected static GameController Game => Find<GameController>("GameController");
    protected static Transform Ball => Game.playerX.transform;

    /// <summary>A tap on the play button that starts the run once the ball's current bounce ends.</summary>
    protected void StartRun()
    {
        Host.Touch(540);
        Wait(0.1f);
        Host.Release();
        Until(() => Game.GameProgression.gameObject.activeSelf, 2);
    }

    /// <summary>
    /// A player's perfect steering (steering is not what these tests check): before each frame the
    /// ball is put over the centre of the platform it lands on next. Stops early when told to.
    /// </summary>
    protected static bool Steer(float seconds, Func<bool> until = null) => Until(until ?? (() => false), seconds, () =>
    {
        var next = Game.PlatformSpawner.StandardPlatformPool.InUse()
            .Where(p => p.transform.position.z > Ball.position.z - 0.4f)
            .OrderBy(p => p.transform.position.z).FirstOrDefault();
        if (next != null) Game.playerX.ResetPosition(next.GetComponent<MeshRenderer>().bounds.center.x);
    });

    /// <summary>
    /// The ids of the notes and effects the music player hands to its extension from now on (the
    /// editor extension plays no clip for the effect ids below 21).
    /// </summary>
    protected static List<int> RecordSounds()
    {
        var field = typeof(MusicPlayer).GetField("_musicPlayerExtension", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var recorder = new SoundRecorder { inner = (IMusicPlayerExtension)field.GetValue(MusicPlayer.instance) };
        field.SetValue(MusicPlayer.instance, recorder);
        return recorder.ids;
    }

    class SoundRecorder : IMusicPlayerExtension
    {
        public IMusicPlayerExtension inner;
        public readonly List<int> ids = new List<int>();
        public void Initialize(MusicPlayer musicPlayer, Action<bool> callback) => inner.Initialize(musicPlayer, callback);
        public void PlayNote(int noteId, int velocity, int trackId)
        {
            ids.Add(noteId);
            inner.PlayNote(noteId, velocity, trackId);
        }
        public void StopNote(int noteId, int velocity, int trackId) => inner.StopNote(noteId, velocity, trackId);
        public void FullStop() => inner.FullStop();
    }

    /// <summary>Steers the ball far off the platforms, so the next landing misses.</summary>
    protected static void SteerOff() => Game.playerX.ResetPosition(5);
}
