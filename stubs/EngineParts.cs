// Stand-in for the game engine's parts that the plugin touches (UnityEngine, UnityEngine.AI):
// colliders, rigidbodies, particles, audio, cameras, immediate-mode GUI, the clipboard, asset
// bundles, the resource lookup and the navigation mesh. Nothing is rendered or played: each part
// keeps the state that the plugin sets and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Collider : Component
    {
        /// <summary>The box's size before the transform's scale.</summary>
        public Vector3 size = new Vector3(1f, 1f, 1f);
        public bool isTrigger;

        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Bounds { size = new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z)) };
            }
        }
    }

    public enum ForceMode { VelocityChange }

    /// <summary>The frame loop moves the body by its velocity.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    }

    public class ParticleSystem : Component
    {
        public float emissionRate;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>How many one-shots this source has played.</summary>
        public int played;

        public void PlayOneShot(AudioClip clip) => played++;
    }

    public class AudioListener : Behaviour { }

    public class RenderTexture : Object { }

    public class Camera : Behaviour
    {
        public float depth;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public int targetDisplay;
        public RenderTexture targetTexture;
        public int cullingMask = -1;
    }

    /// <summary>Records what the current frame drew, so it can be read back.</summary>
    public static class GUI
    {
        public static readonly List<string> drawn = new List<string>();

        public static void Box(Rect position, string text) => drawn.Add(text);
        public static void Label(Rect position, string text) => drawn.Add(text);
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// <summary>
    /// Reads a placeholder bundle: a text file whose lines name a prefab and the components it
    /// carries ("Name: Type, Type"). Empty art fields of those components get blank children.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, string[]> prefabs = new Dictionary<string, string[]>();
        readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (string line in File.ReadAllLines(path).Where(l => l.Contains(':') && !l.StartsWith("#")))
            {
                string[] parts = line.Split(':', 2);
                bundle.prefabs[parts[0].Trim()] = parts[1].Split(',').Select(t => t.Trim()).ToArray();
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!loaded.TryGetValue(name, out GameObject prefab) && prefabs.TryGetValue(name, out string[] types))
            {
                prefab = loaded[name] = new GameObject(name, true);
                foreach (string typeName in types)
                {
                    Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null);
                    Component c = prefab.AddComponent(type);
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                    {
                        if (f.GetValue(c) == null && !f.IsDefined(typeof(HideInInspector)))
                        {
                            f.SetValue(c, Blank(f.FieldType, f.Name, prefab.transform));
                        }
                    }
                }
            }
            return prefab as T;
        }

        static object Blank(Type type, string name, Transform parent)
        {
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), 3);
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(Blank(type.GetElementType(), name + i, parent), i);
                }
                return array;
            }
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            var go = new GameObject(name, true);
            go.transform.parent = parent;
            if (type == typeof(GameObject))
            {
                return go;
            }
            Component c = go.AddComponent(type);
            if (c is AudioSource source)
            {
                source.clip = new AudioClip { name = name };
            }
            return c;
        }
    }

    public static class Resources
    {
        /// <summary>Also inactive objects and assets.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type) => Scene.Find(type, Scene.objects.ToList());
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    /// <summary>The whole level is one flat floor at height 0.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return Mathf.Abs(sourcePosition.y) <= maxDistance;
        }
    }
}
