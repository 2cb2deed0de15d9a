// Stand-in for Unity's built-in components and assets: Animation, audio, Camera, colliders, Rigidbody, Physics, renderers, materials, meshes, textures, particles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default, Once, Loop, PingPong, ClampForever }
    public enum QueueMode { CompleteOthers, PlayNow }

    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode = WrapMode.Once;
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    public class AnimationState
    {
        internal AnimationClip clip;
        internal bool playing;
        internal bool fresh;
        public string name { get; set; }
        public float time { get; set; }
        public float speed { get; set; }
        public float length { get { return clip.length; } }
        public float normalizedTime { get { return length > 0 ? time / length : 1f; } set { time = value * length; } }
        public float normalizedSpeed { get { return length > 0 ? speed / length : speed; } set { speed = value * length; } }
    }

    /// <summary>Named clips that advance each frame; a Once clip stops at its end; events are sent as messages when passed.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip m_Clip;
        [SerializeField] AnimationClip[] m_Clips = new AnimationClip[0];
        public bool playAutomatically = true;
        [NonSerialized] Dictionary<string, AnimationState> _states;
        [NonSerialized] readonly List<string> _queue = new List<string>();

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (_states == null)
                {
                    _states = new Dictionary<string, AnimationState>();
                    foreach (AnimationClip c in m_Clips.Concat(new[] { m_Clip }).Where(c => c != null))
                        if (!_states.ContainsKey(c.name)) _states[c.name] = new AnimationState { name = c.name, clip = c, speed = 1f };
                }
                return _states;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            m_Clips = m_Clips.Concat(new[] { clip }).ToArray();
            if (m_Clip == null) m_Clip = clip;
            _states = null;
        }

        public AnimationState this[string name] { get { AnimationState s; return name != null && States.TryGetValue(name, out s) ? s : null; } }
        public bool isPlaying { get { return States.Values.Any(s => s.playing); } }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.playing; }

        public bool Play() { return m_Clip != null && Play(m_Clip.name); }

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null) return false;
            foreach (AnimationState o in States.Values) if (o != s) o.playing = false;
            _queue.Clear();
            if (!s.playing) { s.time = s.speed < 0 ? s.length : 0f; s.fresh = true; }
            s.playing = true;
            return true;
        }

        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public AnimationState CrossFadeQueued(string animation) { return CrossFadeQueued(animation, 0.3f, QueueMode.CompleteOthers); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength) { return CrossFadeQueued(animation, fadeLength, QueueMode.CompleteOthers); }

        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue)
        {
            AnimationState s = this[animation];
            if (s == null) return null;
            if (queue == QueueMode.PlayNow || !isPlaying) { Play(animation); s.time = 0; }
            else _queue.Add(animation);
            return s;
        }

        public void Stop() { foreach (AnimationState s in States.Values) { s.playing = false; s.time = 0; } _queue.Clear(); }
        public void Rewind() { foreach (AnimationState s in States.Values) s.time = 0; }
        public IEnumerator GetEnumerator() { return States.Values.ToList().GetEnumerator(); }

        internal override void OnActivated() { if (enabled && playAutomatically && m_Clip != null && !isPlaying) Play(); }
        internal override void EnabledChanged(bool value) { OnActivated(); }

        internal void Advance(float dt)
        {
            foreach (AnimationState s in States.Values.Where(x => x.playing).ToList())
            {
                float from = s.time;
                s.time += dt * s.speed;
                float lo = Math.Min(from, s.time), hi = Math.Max(from, s.time);
                bool fresh = s.fresh;
                s.fresh = false;
                foreach (AnimationEvent e in s.clip.events)
                    if ((e.time > lo || (fresh && e.time >= lo)) && e.time <= hi)
                        gameObject.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
                if (s.time >= s.length || s.time < 0)
                {
                    WrapMode w = s.clip.wrapMode;
                    if (w == WrapMode.Loop) s.time = Mathf.Repeat(s.time, s.length);
                    else if (w == WrapMode.PingPong) { s.speed = -s.speed; s.time = Mathf.Clamp(s.time, 0, s.length); }
                    else if (w == WrapMode.ClampForever) s.time = Mathf.Clamp(s.time, 0, s.length);
                    else
                    {
                        s.time = Mathf.Clamp(s.time, 0, s.length);
                        s.playing = false;
                        if (_queue.Count > 0) { string next = _queue[0]; _queue.RemoveAt(0); Play(next); }
                    }
                }
            }
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public bool loop;
        public bool bypassEffects;
        public float pitch = 1f;
        public float volume = 1f;
        [NonSerialized] public float time;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public enum CameraClearFlags { Skybox, SolidColor, Depth, Nothing }

    /// <summary>A perspective camera over the screen; projection as Unity's, nothing drawn.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float depth;
        public int cullingMask = -1;
        public bool orthographic;
        public float orthographicSize = 1f;
        public CameraClearFlags clearFlags;

        public static Camera main
        {
            get { return EngineLoop.Live().Where(g => g.activeInHierarchy && g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }

        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } set { } }
        public float pixelWidth { get { return Screen.width; } }
        public float pixelHeight { get { return Screen.height; } }

        float Aspect { get { return (float)Screen.width / Screen.height; } }
        float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (orthographic) return new Vector3(l.x / (orthographicSize * Aspect) * 0.5f + 0.5f, l.y / orthographicSize * 0.5f + 0.5f, l.z);
            float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
            return new Vector3(l.x / (z * TanHalf * Aspect) * 0.5f + 0.5f, l.y / (z * TanHalf) * 0.5f + 0.5f, l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = orthographic ? orthographicSize : TanHalf * v.z;
            Vector3 l = new Vector3((v.x - 0.5f) * 2f * h * Aspect, (v.y - 0.5f) * 2f * h, v.z);
            return transform.position + transform.rotation * l;
        }

        public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z)); }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 far = ScreenToWorldPoint(new Vector3(p.x, p.y, 1f));
            Vector3 origin = orthographic ? ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)) : transform.position;
            return new Ray(origin, orthographic ? transform.forward : far - origin);
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>The world box of the collider; a plain collider spans its transform's scale.</summary>
        public virtual Bounds bounds { get { return WorldBox(Vector3.zero, Vector3.one); } }

        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Vector3 s = transform.lossyScale;
            Vector3 half = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
            Quaternion r = transform.rotation;
            Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
            Vector3 ext = new Vector3(
                Math.Abs(ax.x) * half.x + Math.Abs(ay.x) * half.y + Math.Abs(az.x) * half.z,
                Math.Abs(ax.y) * half.x + Math.Abs(ay.y) * half.y + Math.Abs(az.y) * half.z,
                Math.Abs(ax.z) * half.x + Math.Abs(ay.z) * half.y + Math.Abs(az.z) * half.z);
            return new Bounds(transform.TransformPoint(center), ext * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds { get { return WorldBox(center, size); } }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyConstraints { None, FreezeAll }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float mass = 1f;
        public RigidbodyConstraints constraints;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            float dt = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f;
            float m = mode == ForceMode.Force || mode == ForceMode.Impulse ? mass : 1f;
            velocity += force * (dt / m);
        }
    }

    /// <summary>Triggers from overlapping collider bounds each frame; velocity integrates when gravity is on.</summary>
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static HashSet<long> ignored = new HashSet<long>();
        static HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();

        static long Key(int a, int b) { return Math.Min(a, b) * 64L + Math.Max(a, b); }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (ignore) ignored.Add(Key(layer1, layer2));
            else ignored.Remove(Key(layer1, layer2));
        }

        public static bool Raycast(Ray ray, float distance, int layerMask)
        {
            foreach (GameObject go in EngineLoop.Live())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider c in go._components.OfType<Collider>())
                {
                    float d;
                    if (c.enabled && c.bounds.IntersectRay(ray, out d) && d <= distance) return true;
                }
            }
            return false;
        }

        internal static void Step(List<GameObject> live)
        {
            foreach (Rigidbody b in live.Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<Rigidbody>()).ToList())
            {
                if (b.isKinematic || b.constraints == RigidbodyConstraints.FreezeAll) continue;
                if (b.useGravity) b.velocity += gravity * Time.deltaTime;
                b.transform.position += b.velocity * Time.deltaTime;
            }
            var cols = live.Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<Collider>()).Where(c => c.enabled).ToList();
            var boxes = cols.Select(c => c.bounds).ToList();
            var now = new HashSet<Tuple<Collider, Collider>>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    if (a.gameObject == b.gameObject || ignored.Contains(Key(a.gameObject.layer, b.gameObject.layer))) continue;
                    bool moving = a.rigidbody != null || b.rigidbody != null;
                    if ((moving || a.isTrigger || b.isTrigger) && boxes[i].Intersects(boxes[j])) now.Add(Tuple.Create(a, b));
                }
            foreach (var p in now) Send(p, touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in touching.Where(p => !now.Contains(p)).ToList()) Send(p, "OnTriggerExit");
            touching = now;
        }

        static void Send(Tuple<Collider, Collider> p, string message)
        {
            if (p.Item1 && p.Item2 && p.Item1.gameObject.activeInHierarchy) p.Item1.gameObject.SendMessage(message, p.Item2, SendMessageOptions.DontRequireReceiver);
            if (p.Item1 && p.Item2 && p.Item2.gameObject.activeInHierarchy) p.Item2.gameObject.SendMessage(message, p.Item1, SendMessageOptions.DontRequireReceiver);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public Material[] m_Materials = new Material[0];
        [NonSerialized] internal bool _visible;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isVisible { get { return _visible; } }
        public Material material { get { if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Diffuse")) }; return m_Materials[0]; } set { m_Materials = new[] { value }; } }
        public Material[] materials { get { return m_Materials; } set { m_Materials = value; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

        /// <summary>OnBecameVisible and OnBecameInvisible when a renderer's bounds enter or leave the main camera's view.</summary>
        internal static void CheckVisibility(List<GameObject> live)
        {
            Camera cam = Camera.main;
            foreach (Renderer r in live.SelectMany(g => g._components.OfType<Renderer>()).ToList())
            {
                bool seen = cam != null && r.enabled && r.gameObject.activeInHierarchy && InView(cam, r.bounds);
                if (seen == r._visible) continue;
                r._visible = seen;
                r.gameObject.SendMessage(seen ? "OnBecameVisible" : "OnBecameInvisible", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        static bool InView(Camera cam, Bounds b)
        {
            Vector3 lo = b.min, hi = b.max;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            bool front = false;
            for (int i = 0; i < 8; i++)
            {
                Vector3 v = cam.WorldToViewportPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
                if (v.z <= 0) continue;
                front = true;
                minX = Math.Min(minX, v.x); maxX = Math.Max(maxX, v.x); minY = Math.Min(minY, v.y); maxY = Math.Max(maxY, v.y);
            }
            return front && maxX >= 0 && minX <= 1 && maxY >= 0 && minY <= 1;
        }
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public enum SkinQuality { Auto, Bone1, Bones2, Bones4 }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; }
        public SkinQuality quality { get; set; }
        public Mesh sharedMesh { get; set; }
        public bool updateWhenOffscreen { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Matrix4x4[] bindposes { get; set; }
        public BoneWeight[] boneWeights { get; set; }
        public int subMeshCount { get; set; }
        public int vertexCount { get { return vertices == null ? 0 : vertices.Length; } }
        public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }
        public void RecalculateNormals() { normals = new Vector3[vertexCount]; }
    }

    public class Shader : Object
    {
        internal static readonly Dictionary<string, Color> globals = new Dictionary<string, Color>();

        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalColor(string propertyName, Color color) { globals[propertyName] = color; }
        public static void SetGlobalVector(string propertyName, Vector4 vec) { globals[propertyName] = new Color(vec.x, vec.y, vec.z, vec.w); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Color color { get { return _props.ContainsKey("_Color") ? (Color)_props["_Color"] : Color.white; } set { _props["_Color"] = value; } }
        public void SetColor(string name, Color value) { _props[name] = value; }
        public void SetFloat(string name, float value) { _props[name] = value; }
        public float GetFloat(string name) { object v; return _props.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
    }

    public enum TextureFormat { Alpha8, ARGB4444, RGB24, RGBA32, ARGB32, RGB565, DXT1, DXT5, PVRTC_RGB2, PVRTC_RGBA2, PVRTC_RGB4, PVRTC_RGBA4, ETC_RGB4, ATC_RGB4, ATC_RGBA8, BGRA32, ATF_RGB_DXT1, ATF_RGBA_JPG, ATF_RGB_JPG }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels = new Color[0];

        public Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            _pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }
        public void Apply() { }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }

        public Color GetPixelBilinear(float u, float v)
        {
            if (_pixels.Length == 0) return Color.clear;
            int x = Mathf.Clamp((int)(u * width), 0, width - 1), y = Mathf.Clamp((int)(v * height), 0, height - 1);
            return _pixels[y * width + x];
        }

        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG() { return _pixels.SelectMany(c => new[] { (byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255) }).ToArray(); }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public float size { get; set; }
            public Color32 color { get; set; }
        }

        public bool enableEmission = true;
        public float startLifetime = 1f;
        public float startSize = 1f;
        [NonSerialized] Particle[] _particles = new Particle[0];
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void SetParticles(Particle[] particles, int size) { _particles = particles.Take(size).ToArray(); }
    }
}
