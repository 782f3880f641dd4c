// Stand-in for Unity's UnityEngine.Resources (not Unity's code). Assets come from the Resources
// folder beside the program: text assets <path>.txt, ScriptableObjects <path>.json through
// JsonUtility; art this repository does not have (Sprite, AudioClip, Texture, Material, Mesh,
// AnimationClip) is a blank placeholder named after the path; prefabs come from the host's builders.
// Loaded assets are cached, so loading a path twice gives the same object, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> cache = new Dictionary<(Type, string), Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        static string FileOf(string path, string ext) => Path.Combine(Root, path.Replace('\\', '/') + ext);

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        /// <summary>Without a type: a prefab, else a text asset, else nothing.</summary>
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            lock (cache)
            {
                if (cache.TryGetValue((type, path), out var hit) && hit) return hit;
                var o = Make(path, type);
                if (o) cache[(type, path)] = o;
                return o;
            }
        }
        static Object Make(string path, Type type)
        {
            string name = path.Split('/').Last();
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var p = Engine.Prefab(path);
                if (p || type == typeof(GameObject)) return p;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
                return File.Exists(FileOf(path, ".txt")) ? new TextAsset(File.ReadAllText(FileOf(path, ".txt"))) { name = name } : null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                // The file does not say its type: only a concrete asset type can be read.
                if (type.IsAbstract || type == typeof(ScriptableObject) || !File.Exists(FileOf(path, ".json"))) return null;
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.name = name;
                JsonUtility.FromJsonOverwrite(File.ReadAllText(FileOf(path, ".json")), so);
                Engine.Awaken(so);
                return so;
            }
            Object art = type == typeof(Sprite) ? new Sprite { texture = new Texture2D(100, 100) { name = name } }
                : type == typeof(AudioClip) ? new AudioClip()
                : type == typeof(Texture) || type == typeof(Texture2D) ? new Texture2D(100, 100)
                : type == typeof(Material) ? new Material(Shader.Find("Standard"))
                : type == typeof(Mesh) ? new Mesh()
                : type == typeof(AnimationClip) ? new AnimationClip()
                : null;
            if (art != null) art.name = name;
            return art;
        }

        /// <summary>Every asset of the type among the files under the folder.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(Root, Path.ChangeExtension(f, null)).Replace('\\', '/')).Distinct()
                .Select(p => Load(p, systemTypeInstance)).Where(o => o).ToArray();
        }

        /// <summary>Scene objects of the type, active or not (assets are not included).</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var go in Engine.objects.ToArray())
            {
                if (go is T g) r.Add(g);
                r.AddRange(go.comps.OfType<T>());
            }
            return r.ToArray();
        }
    }
}
