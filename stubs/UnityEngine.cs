// Stands in for the Unity engine: only the members that the scripts in src/ call, and a frame loop for the host
// program that plays Unity's part. Nothing is rendered.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Component> components = new List<Component>();

        internal bool destroyed;

        public static T FindObjectOfType<T>() where T : Object
        {
            // Inactive objects are found as well, unlike Unity, which skips inactive GameObjects;
            // only destroyed ones are left out.
            return components.Where(component => component.alive).OfType<T>().FirstOrDefault();
        }

        // The stand-in loads no other scene, so there is nothing to keep.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static void Destroy(Object target)
        {
            // Takes effect at once, unlike Unity, which destroys the object after the current
            // Update loop.
            target.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            // Only the flag changes; unlike Unity, no OnEnable or OnDisable is sent.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            // Awake is sent below even when the object is inactive, unlike Unity, which waits
            // until the object becomes active.
            components.Add(component);
            (component as MonoBehaviour)?.send("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        internal bool alive { get { return !destroyed && !gameObject.destroyed; } }
    }

    public class Transform : Component
    {
        public Vector3 localScale = new Vector3(1, 1, 1);
    }

    public class MonoBehaviour : Component
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int frame;
        }

        static readonly List<Routine> routines = new List<Routine>();
        static int frameCount;

        bool started;

        // For the host: whether any coroutine still waits for a frame or a download.
        public static bool CoroutinesWaiting { get { return routines.Count > 0; } }

        // For the host: one frame, with Start before a behaviour's first Update and the coroutines after the Updates.
        public static void RunFrame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            MonoBehaviour[] active = components.OfType<MonoBehaviour>().Where(behaviour => behaviour.alive && behaviour.gameObject.activeSelf).ToArray();
            foreach (MonoBehaviour behaviour in active.Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                behaviour.send("Start");
            }
            foreach (MonoBehaviour behaviour in active.Where(behaviour => behaviour.alive))
            {
                behaviour.send("Update");
            }
            foreach (Routine routine in routines.ToArray())
            {
                if (!routine.owner.alive)
                {
                    routines.Remove(routine);
                }
                else if (routine.steps.Current is WWW www ? www.isDone : frameCount > routine.frame)
                {
                    step(routine);
                }
            }
        }

        public void StartCoroutine(IEnumerator steps)
        {
            Routine routine = new Routine { owner = this, steps = steps };
            routines.Add(routine);
            step(routine);
        }

        public void StartCoroutine(string methodName, object value)
        {
            StartCoroutine((IEnumerator)find(methodName).Invoke(this, new[] { value }));
        }

        internal void send(string message)
        {
            try
            {
                find(message)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                log(e.InnerException);
            }
        }

        MethodInfo find(string methodName)
        {
            return GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        static void step(Routine routine)
        {
            try
            {
                if (routine.steps.MoveNext())
                {
                    routine.frame = frameCount;
                    return;
                }
            }
            catch (Exception e)
            {
                log(e);
            }
            routines.Remove(routine);
        }

        static void log(Exception e)
        {
            Debug.Log(e.GetType().Name + ": " + e.Message);
        }
    }

    public struct Vector2
    {
        public Vector2(float x, float y)
        {
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        // Set by the host.
        public static string persistentDataPath { get; set; }

        public static void OpenURL(string url)
        {
            // Only prints the address, where Unity opens it in the browser.
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    // Kept as key=value lines in a file in Application.persistentDataPath, so that values survive a restart.
    public static class PlayerPrefs
    {
        static string path { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        public static int GetInt(string key, int defaultValue)
        {
            return load().TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = load();
            prefs[key] = value;
            // Writes the file at once, whereas Unity keeps changes in memory until
            // PlayerPrefs.Save or the application quits.
            File.WriteAllLines(path, prefs.Select(pair => pair.Key + "=" + pair.Value));
        }

        static Dictionary<string, int> load()
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, int>();
            }
            return File.ReadAllLines(path).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]));
        }
    }

    // Starts the download at once: http(s) through HttpClient, file:// from disk.
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();

        readonly Task<byte[]> download;

        public WWW(string url)
        {
            Uri uri = new Uri(url);
            download = uri.IsFile ? Task.Run(() => File.ReadAllBytes(uri.LocalPath)) : client.GetByteArrayAsync(uri);
        }

        public bool isDone { get { return download.IsCompleted; } }

        public string error { get { return download.IsFaulted ? download.Exception.InnerException.Message : null; } }

        public string text { get { return Encoding.UTF8.GetString(download.Result); } }

        public Texture2D texture
        {
            get
            {
                Texture2D texture = new Texture2D(0, 0);
                texture.LoadImage(download.Result);
                return texture;
            }
        }
    }

    // Keeps the PNG's bytes and reads its size from the header; no pixels are decoded.
    public class Texture2D : Object
    {
        byte[] png;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }

        public int height { get; private set; }

        public bool LoadImage(byte[] data)
        {
            // Width and height are big-endian at bytes 16 and 20, in the IHDR chunk that follows the signature.
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            png = data;
            // Always true, unlike Unity, which returns false for data it cannot decode.
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return png;
        }
    }

    public class Sprite
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot are ignored; the sprite only carries the texture.
            return new Sprite { texture = texture };
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }
}
