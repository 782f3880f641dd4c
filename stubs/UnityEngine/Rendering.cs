// Stand-in for Unity's rendering and animation types (not Unity's code). Nothing is drawn or
// animated: these keep the state the game sets and reads (materials with property tables, renderer
// flags, texts, camera settings, animator parameters). Renderer.isVisible tests the bounds against
// the enabled cameras' view frustums; Camera.ScreenPointToRay uses the camera's pose and field of view.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
    public enum ReflectionProbeUsage { Off, BlendProbes }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for a shader name it does not know. This stub returns a new Shader
        /// with that name for any string, and a different object on each call.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object { public int width = 1, height = 1; }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
        }
        T Get<T>(string key, T def) => props.TryGetValue(key, out var v) && v is T t ? t : def;
        /// <summary>
        /// Unity answers from the shader's declared properties. Here a name counts only if a setter
        /// stored it on this material or on the material it was copied from.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name) || props.ContainsKey(name + "#ST");
        public void SetFloat(string name, float v) => props[name] = v;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int v) => props[name] = (float)v;
        public void SetColor(string name, Color c) => props[name] = c;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetTexture(string name, Texture t) => props[name] = t;
        public void SetTextureScale(string name, Vector2 s) { var st = Get(name + "#ST", new Vector4(1, 1, 0, 0)); props[name + "#ST"] = new Vector4(s.x, s.y, st.z, st.w); }
        public Vector2 GetTextureScale(string name) { var st = Get(name + "#ST", new Vector4(1, 1, 0, 0)); return new Vector2(st.x, st.y); }
        public void SetTextureOffset(string name, Vector2 o) { var st = Get(name + "#ST", new Vector4(1, 1, 0, 0)); props[name + "#ST"] = new Vector4(st.x, st.y, o.x, o.y); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    }

    public class Mesh : Object
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
        public int subMeshCount = 1;
    }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public float pixelsPerUnit = 100;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(texture ? texture.width / pixelsPerUnit : 1, texture ? texture.height / pixelsPerUnit : 1, 0));
    }
    public class Font : Object { }
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; internal set; } = "";
    }

    public static class SortingLayer
    {
        static readonly List<string> layers = new List<string> { "Default" };
        /// <summary>Layers get ids in the order they are first named.</summary>
        public static int NameToID(string name) { if (!layers.Contains(name)) layers.Add(name); return layers.IndexOf(name); }
        internal static string IDToName(int id) => id >= 0 && id < layers.Count ? layers[id] : "Default";
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        [NonSerialized] readonly HashSet<Material> own = new HashSet<Material>();
        public bool enabled = true;
        public bool receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        public int sortingOrder, sortingLayerID;
        // Lightmaps are baked into the scene, not into the object: a clone comes out without them.
        [NonSerialized] public int lightmapIndex = -1, realtimeLightmapIndex = -1;
        [NonSerialized] public Vector4 lightmapScaleOffset = new Vector4(1, 1, 0, 0), realtimeLightmapScaleOffset = new Vector4(1, 1, 0, 0);
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }

        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])(value ?? new Material[0]).Clone(); }
        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        /// <summary>Like Unity, reading materials gives this renderer its own copies of the shared ones.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++)
                    if (mats[i] && !own.Contains(mats[i])) { mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" }; own.Add(mats[i]); }
                return (Material[])mats.Clone();
            }
            set => sharedMaterials = value;
        }
        public Material material { get => materials.FirstOrDefault(); set => sharedMaterial = value; }

        internal virtual Bounds localBounds => GetComponent<MeshFilter>()?.sharedMesh is Mesh m && m ? m.bounds : new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds => Collider.WorldBox(transform, localBounds);
        /// <summary>True when an enabled camera's frustum holds a corner or the centre of the bounds.</summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy && Camera.allCameras.Any(c => (c.cullingMask & (1 << gameObject.layer)) != 0 && c.Sees(bounds));
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        internal override Bounds localBounds => sprite ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Batching only speeds up drawing, and nothing is drawn here.</summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public Font font;
        public int fontSize;
        public float characterSize = 1;
    }

    public enum CameraClearFlags { Skybox = 1, Nothing = 4 }
    public class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        static readonly List<Camera> made = new List<Camera>();
        public Camera() { lock (made) made.Add(this); }
        /// <summary>
        /// Here this is always the screen's width over its height and cannot be set. Unity's
        /// Camera.aspect can be set, and otherwise follows the camera's viewport.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>Enabled cameras on active objects.</summary>
        public static Camera[] allCameras
        {
            get { lock (made) { made.RemoveAll(c => !c); return made.Where(c => c.isActiveAndEnabled && !c.gameObject.asset).ToArray(); } }
        }
        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
        public Ray ScreenPointToRay(Vector3 p)
        {
            float th = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (2 * p.x / Screen.width - 1) * th * aspect, y = (2 * p.y / Screen.height - 1) * th;
            // The ray starts at the camera's position, whereas Unity's starts on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }
        /// <summary>The inverse of ScreenPointToRay (the host aims its desktop clicks with it).</summary>
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = transform.InverseTransformDirection(w - transform.position);
            float th = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((v.x / (v.z * th * aspect) + 1) * Screen.width / 2, (v.y / (v.z * th) + 1) * Screen.height / 2, v.z);
        }
        /// <summary>False only when all corners of the box are beyond one plane of the view frustum.</summary>
        internal bool Sees(Bounds b)
        {
            float th = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), tw = th * aspect;
            Vector3 mn = b.min, mx = b.max;
            var p = Enumerable.Range(0, 8).Select(i => transform.InverseTransformDirection(
                new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z) - transform.position)).ToArray();
            return !(p.All(v => v.z < nearClipPlane) || p.All(v => v.z > farClipPlane) || p.All(v => v.x > v.z * tw) || p.All(v => v.x < -v.z * tw)
                || p.All(v => v.y > v.z * th) || p.All(v => v.y < -v.z * th));
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class Projector : Behaviour
    {
        public Material material;
        public float fieldOfView = 60, farClipPlane = 100, aspectRatio = 1;
        public int ignoreLayers;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; } = Sky();
        public static Color fogColor { get; set; } = Grey;
        static Color Grey => new Color(0.5f, 0.5f, 0.5f);
        static Material Sky() => new Material(Shader.Find("Skybox/Procedural")) { name = "Default-Skybox" };
    }

    public class ParticleSystem : Component
    {
        public uint randomSeed;
        /// <summary>The system's clock; there are no particles to move.</summary>
        public float time { get; private set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Clear() => time = 0;
        /// <summary>Like Unity's, advances the clock and leaves the system paused.</summary>
        public void Simulate(float t) { time += t; isPlaying = false; }
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
    /// <summary>Keeps parameters and IK goals; scripts beside an enabled Animator get OnAnimatorIK each frame.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        sealed class IK { public Vector3 p; public Quaternion r = Quaternion.identity; public float pw, rw; }
        readonly Dictionary<AvatarIKGoal, IK> ik = new Dictionary<AvatarIKGoal, IK>();
        IK Goal(AvatarIKGoal g) => ik.TryGetValue(g, out var v) ? v : ik[g] = new IK();
        public Vector3 lookAtPosition { get; private set; }
        public float lookAtWeight { get; private set; }
        public void SetBool(string name, bool v) => parameters[name] = v;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        /// <summary>
        /// The trigger stays true until it is set again. Unity resets a trigger once a transition
        /// consumes it, and warns about parameter names the controller does not define.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public void SetLookAtPosition(Vector3 p) => lookAtPosition = p;
        public void SetLookAtWeight(float w) => lookAtWeight = w;
        public void SetIKPosition(AvatarIKGoal g, Vector3 p) => Goal(g).p = p;
        public void SetIKRotation(AvatarIKGoal g, Quaternion r) => Goal(g).r = r;
        public void SetIKPositionWeight(AvatarIKGoal g, float w) => Goal(g).pw = w;
        public void SetIKRotationWeight(AvatarIKGoal g, float w) => Goal(g).rw = w;
    }

    public class AnimationClip : Object { }
    /// <summary>Legacy animation player: it holds its clips and plays one it has (no pose is kept).</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        public bool playAutomatically = true;
        public void AddClip(AnimationClip clip, string newName) { if (clip) clips[newName] = clip; else Debug.LogError("AddClip: the clip for " + newName + " is null"); }
        public bool Play(string animation)
        {
            if (!clips.ContainsKey(animation)) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            return true;
        }
    }
}
