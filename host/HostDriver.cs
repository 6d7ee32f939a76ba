// The host's input and screen: runs frames, delivers the touch on the play button, clicks, native
// popup taps, the back key and the network switch, and prints the screen as text. Main and the tests
// both drive the game through it.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HostDriver
{
    /// <summary>
    /// Every touch is at y 960; only x changes. The default x of 540 is used if Release comes
    /// before any touch.
    /// </summary>
    const float TouchY = 960;
    float _touchX = 540;

    /// <summary>Runs one command line; returns the text to print (the screen for show), or null.</summary>
    public string Execute(string line)
    {
        // Splits the line on spaces. Only click and popup use more than one argument.
        var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line does nothing and returns null.
        if (parts.Length == 0) return null;
        var arg = parts.Length > 1 ? parts[1] : null;
        switch (parts[0])
        {
            case "wait": Wait(Number(arg)); break;
            case "touch": Touch(Number(arg)); break;
            case "drag": Drag(Number(arg)); break;
            case "release": Release(); break;
            // Takes an optional second argument as the index, parsed as a float and truncated.
            // "click Foo 2" clicks the second active Foo.
            case "click": Click(arg, parts.Length > 2 ? (int)Number(parts[2]) : 1); break;
            // Rejoins the remaining words with single spaces, so a multi-word popup action passes
            // through.
            case "popup": Popup(string.Join(" ", parts.Skip(1))); break;
            // Only "key escape" is handled; any other key falls through to the unknown-command
            // reply.
            case "key" when arg == "escape": Input.PressKey(KeyCode.Escape); break;
            case "offline": Application.internetReachability = NetworkReachability.NotReachable; break;
            case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
            case "show": return Show();
            // Setting this flag stops both the Wait loop and the command loop in Main.
            case "quit": Engine.QuitRequested = true; break;
            default: return "unknown command: " + line;
        }
        return null;
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>Runs frames of 1/60 s for that much game time, or until the game quits.</summary>
    public void Wait(float seconds)
    {
        // The frame count is rounded: with 1/60 s frames, 0.5 gives 30 frames and 0.005 gives 0.
        var frames = Mathf.RoundToInt(seconds / Engine.FrameTime);
        for (var i = 0; i < frames && !Engine.QuitRequested; i++) Engine.Frame();
    }

    /// <summary>A finger down at screen x on the full-screen play button.</summary>
    public void Touch(float x)
    {
        _touchX = x;
        // The play button gets its pointer down before the touch is set. If no PlayButton is
        // found, only the touch is sent.
        PlayButton()?.OnPointerDown(new PointerEventData());
        Input.SetTouch(new Vector2(x, TouchY), TouchPhase.Began);
    }

    public void Drag(float x)
    {
        _touchX = x;
        Input.SetTouch(new Vector2(x, TouchY), TouchPhase.Moved);
    }

    public void Release()
    {
        Input.SetTouch(new Vector2(_touchX, TouchY), TouchPhase.Ended);
        // Release reverses Touch's order: the touch ends first, then the button gets its pointer
        // up.
        PlayButton()?.OnPointerUp(new PointerEventData());
    }

    static Selectable PlayButton() => GameObject.Find("PlayButton")?.GetComponent<Selectable>();

    /// <summary>Clicks the index-th (from 1) active object of that name: its button's listeners and click handlers.</summary>
    public bool Click(string name, int index = 1)
    {
        // Matches are taken in Engine.Objects order, counting only active ones, and index 1 is the
        // first match.
        var target = Engine.Objects.Where(go => go.name == name && go.activeInHierarchy).Skip(index - 1).FirstOrDefault();
        if (target == null)
        {
            Debug.Log("[Host] nothing active named " + name);
            return false;
        }
        target.GetComponent<Button>()?.onClick.Invoke();
        // Calls click handlers only on the target object itself, leaving out those on its
        // children.
        foreach (var handler in target.GetComponentsInChildren<IPointerClickHandler>().Where(h => ((Component)h).gameObject == target))
        {
            handler.OnPointerClick(new PointerEventData());
        }
        return true;
    }

    public bool Popup(string action) => MNPopup.Tap(action);

    /// <summary>The screen as text: the world (ball, camera, skybox, platforms, checkpoint), then the active UI.</summary>
    public string Show()
    {
        var text = new StringBuilder();
        var player = Find<PlayerZYController>();
        if (player != null)
        {
            var visible = player.mesh.enabled ? "" : " hidden";
            text.AppendLine($"ball {P(player.transform.position)}{visible}");
        }
        var camera = Find<GameCameraController>()?.Camera;
        if (camera != null)
        {
            // The camera is reported as hiding platforms only when its mask equals
            // PlatformsHiddenMask exactly.
            var platforms = camera.cullingMask == GameScenes.PlatformsHiddenMask ? " platforms hidden" : "";
            text.AppendLine($"camera {P(camera.transform.position)} fov {camera.fieldOfView:0}{platforms}");
            var sky = camera.GetComponent<Skybox>()?.material;
            if (sky != null) text.AppendLine($"skybox top {C(sky.GetColor("_TopColor"))} bottom {C(sky.GetColor("_BottomColor"))}");
        }
        var spawner = Find<PlatformSpawner>();
        if (spawner?.StandardPlatformPool != null)
        {
            // Lists platforms in use from nearest to farthest along z.
            foreach (var platform in spawner.StandardPlatformPool.InUse().OrderBy(p => p.transform.position.z))
            {
                var oscillating = platform.GetComponent<PlatformOscillator>().IsOscilling() ? " oscillating" : "";
                text.AppendLine($"platform x {F(platform.transform.position.x)} z {F(platform.transform.position.z)} scale {F(platform.transform.localScale.x)}{oscillating}");
            }
            var checkpoint = spawner.CheckPointDataObject?.CheckPoint;
            // The checkpoint is listed only while its object is active.
            if (checkpoint != null && checkpoint.activeSelf)
            {
                var label = checkpoint.GetComponent<CheckpointPlatformManager>().textOnCheckpoint.text;
                text.AppendLine($"checkpoint z {F(checkpoint.transform.position.z)} \"{label}\"");
            }
        }
        // Prints only active root UI objects, each with its active descendants.
        foreach (var root in Engine.Objects.Where(go => go.transform.parent == null && go.transform is RectTransform && go.activeSelf))
        {
            ShowUI(root, 0, text);
        }
        return text.ToString().TrimEnd();
    }

    static void ShowUI(GameObject go, int depth, StringBuilder text)
    {
        var label = go.GetComponent<Text>();
        // A label is shown only when enabled and non-empty, with its newlines flattened to spaces.
        var shown = label != null && label.enabled && label.text.Length > 0 ? " \"" + label.text.Replace("\n", " ") + "\"" : "";
        text.AppendLine(new string(' ', depth * 2) + go.name + shown);
        foreach (Transform child in go.transform)
        {
            if (child.gameObject.activeSelf) ShowUI(child.gameObject, depth + 1, text);
        }
    }

    /// <summary>
    /// Returns the first matching component in Engine.Objects order, or null.
    /// </summary>
    static T Find<T>() where T : Component =>
        Engine.Objects.Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);

    static string F(float value) => value.ToString("0.00", CultureInfo.InvariantCulture);
    static string P(Vector3 v) => $"x {F(v.x)} y {F(v.y)} z {F(v.z)}";
    static string C(Color c) => $"({F(c.r)}, {F(c.g)}, {F(c.b)})";
}
