// Stand-in for Unity's rendering, animation, particle and audio components: no renderer, only the
// state the scripts set (materials, colours, camera settings, animator states, particle play state),
// kept for the screen print and the tests. Renderer bounds and the camera's screen-to-world mapping
// are computed from the transforms, as the game's collision and steering code needs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class AnimationClip : Object { }

    /// <summary>A mesh's local bounds, set by whoever builds it.</summary>
    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    /// <summary>Shader properties by name; `color` is "_Color" and `mainTexture` is "_MainTex".</summary>
    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
        }

        public Texture mainTexture { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public float GetFloat(string property) => _floats.TryGetValue(property, out var value) ? value : 0f;
        public void SetFloat(string property, float value) => _floats[property] = value;
        public Color GetColor(string property) => _colors.TryGetValue(property, out var value) ? value : default;
        public void SetColor(string property, Color value) => _colors[property] = value;
    }

    public class MaterialPropertyBlock { }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        bool _ownMaterial;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        /// <summary>The renderer's own copy of its shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!_ownMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    _ownMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _ownMaterial = true;
            }
        }

        /// <summary>World bounds: the mesh's bounds through this object's position and scale.</summary>
        public Bounds bounds
        {
            get
            {
                var position = transform.position;
                var mesh = GetComponent<MeshFilter>()?.mesh;
                if (mesh == null) return new Bounds(position, Vector3.zero);
                var s = transform.lossyScale;
                var scale = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
                var local = mesh.bounds;
                return new Bounds(position + Vector3.Scale(local.center, s), Vector3.Scale(local.size, scale));
            }
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A perspective camera looking along its transform's forward axis over the whole screen.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int cullingMask { get; set; } = -1;
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>Screen pixels (x, y) at z world units in front of the camera, to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var halfHeight = position.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var halfWidth = halfHeight * Screen.width / Screen.height;
            var local = new Vector3(
                (position.x / Screen.width * 2 - 1) * halfWidth,
                (position.y / Screen.height * 2 - 1) * halfHeight,
                position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Skybox : Behaviour
    {
        public Material material { get; set; }
    }

    /// <summary>Keeps the state last played and the bool parameters.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        /// <summary>The state last asked for by Play, null after Rebind (stand-in only).</summary>
        public string currentState { get; private set; }

        public void Play(string stateName) => currentState = stateName;

        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;

        /// <summary>Back to the default state with default parameters.</summary>
        public void Rebind()
        {
            currentState = null;
            _bools.Clear();
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>Colour and alpha keys; a new gradient is white and opaque from start to end.</summary>
    public class Gradient
    {
        GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        /// <summary>A copy of the keys: changing it changes nothing until it is set back.</summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colorKeys.Clone();
            set => _colorKeys = (GradientColorKey[])value.Clone();
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphaKeys.Clone();
            set => _alphaKeys = (GradientAlphaKey[])value.Clone();
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    /// <summary>Play state only: playing from Play until Stop, or until its duration ends when not looping.</summary>
    public class ParticleSystem : Component
    {
        bool _playing;
        float _playedAt;
        float _duration = 5f;
        bool _loop = true;
        MinMaxGradient _colorOverLifetime = new Gradient();

        public Color startColor { get; set; } = Color.white;

        public bool isPlaying => _playing && (_loop || Time.time < _playedAt + _duration);

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                system._playing = true;
                system._playedAt = Time.time;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var system in Systems(withChildren)) system._playing = false;
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>Reads and writes through to its system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }

            public float duration { get => _system._duration; set => _system._duration = value; }
            public bool loop { get => _system._loop; set => _system._loop = value; }
        }

        /// <summary>Reads and writes through to its system.</summary>
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem _system;
            internal ColorOverLifetimeModule(ParticleSystem system) { _system = system; }

            public MinMaxGradient color { get => _system._colorOverLifetime; set => _system._colorOverLifetime = value; }
        }

        public struct MinMaxGradient
        {
            public Gradient gradient;
            public Color color;

            public MinMaxGradient(Gradient gradient)
            {
                this.gradient = gradient;
                color = default;
            }

            public MinMaxGradient(Color color)
            {
                gradient = null;
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Logs the clip it would play.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
            {
                Debug.LogWarning("[Audio] PlayOneShot was called with a null AudioClip");
                return;
            }
            Debug.Log("[Audio] PlayOneShot " + clip.name);
        }
    }
}
