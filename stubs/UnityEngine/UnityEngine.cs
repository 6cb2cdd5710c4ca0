// Stands in for the Unity engine, which can't run here: the members that the game's scripts call, done in
// plain C#, and Engine, the host's side of it, which runs the frames.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Start runs for every behaviour found when Frame begins, so an object built during a frame
    /// starts at the next one, as in Unity.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new();
        internal static List<IEnumerator> coroutines = new();

        // One frame: each new behaviour's Start, then every Update, then the coroutines that ran before it.
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            IEnumerator[] running = coroutines.ToArray();
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (objects.Contains(behaviour.gameObject))
                {
                    behaviour.Call("Update");
                }
            }
            foreach (IEnumerator routine in running)
            {
                object wait = routine.Current;
                if (!coroutines.Contains(routine) || wait is WaitForSeconds w && (w.left -= deltaTime) > 0 || wait is Task t && !t.IsCompleted || wait is IEnumerator e && coroutines.Contains(e))
                {
                    continue;
                }
                if (!routine.MoveNext())
                {
                    coroutines.Remove(routine);
                }
            }
        }
    }

    public class Object
    {
        public static T[] FindObjectsOfType<T>() => Engine.objects.SelectMany(o => o.components).OfType<T>().ToArray();

        // Copies the prefab with its components and their field values, placed at position if it is given.
        public static GameObject Instantiate(GameObject original, Vector3? position = null, Quaternion rotation = default)
        {
            GameObject copy = new GameObject();
            copy.transform.position = position ?? original.transform.position;
            foreach (Component component in original.components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }

        /// <summary>
        /// Removes the object at once, while Unity destroys it only after the current frame's
        /// Update loop; here, behaviours later in the same Frame skip their Update because of the
        /// objects.Contains check.
        /// </summary>
        public static void Destroy(GameObject obj) => Engine.objects.Remove(obj);
    }

    public class GameObject : Object
    {
        public Transform transform = new();
        internal List<Component> components = new();

        // A prefab is not in the scene: it doesn't run and isn't found until it is instantiated.
        public GameObject(bool prefab = false)
        {
            if (!prefab)
            {
                Engine.objects.Add(this);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        // Runs to its first wait that isn't over; Engine.Frame resumes it. Yielding the routine waits for its end.
        public IEnumerator StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is not Task { IsCompleted: true })
                {
                    Engine.coroutines.Add(routine);
                    break;
                }
            }
            return routine;
        }
    }

    public class Camera : Component
    {
        /// <summary>
        /// Any camera counts here, with no check of the MainCamera tag that Unity's Camera.main
        /// requires.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class AudioSource : Component
    {
        public float volume = 1;
    }

    public class Sprite
    {
        public string name;
    }

    public class SerializeField : Attribute { }

    public class TextArea : Attribute { }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public static Quaternion identity;
    }

    public static class Random
    {
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p = new Vector3(Next(), Next(), Next());
                return p.x * p.x + p.y * p.y + p.z * p.z <= 1 ? p : insideUnitSphere;
            }
        }

        static float Next() => (float)System.Random.Shared.NextDouble() * 2 - 1;
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public enum KeyCode
    {
        A = 'a', D = 'd', F = 'f', S = 's'
    }

    public static class Input
    {
        // The keys that the host holds down.
        public static HashSet<KeyCode> held = new();

        public static bool GetKey(KeyCode key) => held.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForSeconds(float seconds)
    {
        internal float left = seconds;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The build settings' scene list, given by the host: entry i builds scene i.
        public static Action[] scenes;

        public static void LoadScene(int sceneBuildIndex)
        {
            // Clears the scene and builds the new one at once, while Unity's LoadScene finishes
            // loading in the next frame.
            Engine.objects.Clear();
            Engine.coroutines.Clear();
            scenes[sceneBuildIndex]();
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new();
        HttpRequestMessage message;
        public DownloadHandler downloadHandler = new();
        public Result result;
        public string error;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { message = new HttpRequestMessage(HttpMethod.Get, uri) };

        public static UnityWebRequest Put(string uri, string bodyData) => new UnityWebRequest { message = new HttpRequestMessage(HttpMethod.Put, uri) { Content = new StringContent(bodyData) } };

        public void SetRequestHeader(string name, string value)
        {
            message.Content.Headers.Remove(name);
            message.Content.Headers.Add(name, value);
        }

        public async Task SendWebRequest()
        {
            try
            {
                HttpResponseMessage response = await client.SendAsync(message);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                // error is filled even when the request succeeds, where Unity leaves it null on
                // success.
                error = "HTTP " + (int)response.StatusCode;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        public void Dispose() => message.Dispose();
    }
}
