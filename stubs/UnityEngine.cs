// A plain stand-in for the game engine (UnityEngine with its UI, EventSystems, Events and
// SceneManagement parts), which can't be had here. It holds only the members that the game's
// scripts call and runs them as the engine would, on the console: the screen, the speakers and
// the animators print one line each, and typed lines press keys and click buttons. A Text prints
// when a text is set while it is visible (alpha above 0) and when it fades in from alpha 0.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine {
    /// <summary>
    /// The engine player's loop. The host registers the scene builders (the build's scene list),
    /// queues what the player types and runs frames until Application.Quit().
    /// </summary>
    public static class Engine {
        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        public static bool quit;
        public static int frameCount;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int? sceneToLoad;
        static readonly ConcurrentQueue<string> typed = new ConcurrentQueue<string>();

        /// <summary>Queues a typed line: a KeyCode name or the name of a Button.</summary>
        public static void Type(string line) {
            typed.Enqueue(line.Trim());
        }

        internal static void Show(string line) {
            Console.WriteLine(line);
        }

        static List<MonoBehaviour> Behaviours() {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        /// <summary>
        /// One frame: Awake, Start, one typed command, Update, coroutines, time; then a scene
        /// that was asked for replaces the current one.
        /// </summary>
        public static void Frame() {
            List<MonoBehaviour> waking;
            while ((waking = Behaviours().Where(b => !b.awoken).ToList()).Count > 0) {
                foreach (MonoBehaviour behaviour in waking) {
                    behaviour.awoken = true;
                    behaviour.Call("Awake");
                }
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.awoken && !b.started)) {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            TypeCommand();
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started)) {
                behaviour.Call("Update");
            }
            foreach (Coroutine coroutine in coroutines.ToList()) {
                coroutine.Resume();
            }
            // Each frame counts as a fixed 0.01 s of game time, scaled by timeScale, unlike Unity,
            // where time advances by how long the frame really took.
            Time.time += 0.01 * Time.timeScale;
            Input.pressed = null;
            frameCount++;
            if (sceneToLoad is int scene) {
                sceneToLoad = null;
                objects.ForEach(o => o.destroyed = true);
                objects.Clear();
                coroutines.Clear();
                Show("== scene " + scene + " ==");
                scenes[scene]();
            }
        }

        static void TypeCommand() {
            if (!typed.TryPeek(out string line)) {
                return;
            }
            string key = Enum.GetNames(typeof(KeyCode)).FirstOrDefault(k => k.Equals(line, StringComparison.OrdinalIgnoreCase));
            if (key != null) {
                Input.typed = Enum.Parse<KeyCode>(key);
                typed.TryDequeue(out _);
                return;
            }
            List<Button> buttons = objects.Where(o => o.name.Equals(line, StringComparison.OrdinalIgnoreCase))
                .Select(o => o.GetComponent<Button>()).Where(b => b != null).ToList();
            Button shown = buttons.FirstOrDefault(b => b.gameObject.activeInHierarchy);
            if (buttons.Count > 0 && shown == null) {
                return;
            }
            typed.TryDequeue(out _);
            if (shown != null) {
                foreach (IPointerEnterHandler handler in shown.gameObject.components.OfType<IPointerEnterHandler>()) {
                    handler.OnPointerEnter(new PointerEventData());
                }
                shown.onClick.Invoke();
            }
        }
    }

    public class Object {
        public virtual string name { get; set; }

        /// <summary>The first component of type T on an active object of the scene.</summary>
        public static T FindObjectOfType<T>() where T : Object {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).FirstOrDefault();
        }

        /// <summary>
        /// Copies the object that holds original, with its children and its components' field
        /// values, under parent; the copy is active. References inside the copied tree point at
        /// the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = source.Copy(copies);
            foreach (KeyValuePair<Object, Object> pair in copies.Where(p => p.Key is Component)) {
                for (Type type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType) {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (!field.IsNotSerialized) {
                            object value = field.GetValue(pair.Key);
                            // Private fields are copied here too unless marked NonSerialized,
                            // unlike Unity, which copies only serialized fields, so a private
                            // field without SerializeField keeps its default in the clone.
                            field.SetValue(pair.Value, value is Object o && copies.ContainsKey(o) ? copies[o] : value);
                        }
                    }
                }
            }
            // The copy is always made active here, unlike Unity, where a clone of an inactive
            // object stays inactive.
            copy.SetActive(true);
            copy.transform.SetParent(parent);
            return (T)copies[original];
        }

        public static void Destroy(GameObject gameObject) {
            // Destroy takes effect at once here, removing the object and its subtree before the
            // call returns, unlike Unity, which destroys at the end of the frame.
            gameObject.transform.SetParent(null);
            foreach (Transform transform in gameObject.transform.GetComponentsInChildren<Transform>()) {
                transform.gameObject.destroyed = true;
            }
            Engine.objects.RemoveAll(o => o.destroyed);
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject(string name) {
            this.name = name;
            activeSelf = true;
            Engine.objects.Add(this);
            // Every object starts with a RectTransform here, unlike Unity, where objects made with
            // new GameObject get a plain Transform.
            Attach(new RectTransform());
        }

        public bool activeSelf { get; private set; }
        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];

        void Attach(Component component) {
            component.gameObject = this;
            components.Add(component);
        }

        /// <summary>Adds a component; its public List fields start empty, as the serializer leaves them.</summary>
        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            foreach (FieldInfo field in typeof(T).GetFields()) {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>) && field.GetValue(component) == null) {
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
            }
            Attach(component);
            return component;
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>This object's components first, then each child's, depth first.</summary>
        public T[] GetComponentsInChildren<T>() {
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        /// <summary>Shows or hides the object; a Button shown prints its name in brackets.</summary>
        public void SetActive(bool value) {
            activeSelf = value;
            if (value && GetComponent<Button>() != null) {
                Engine.Show("[" + name + "]");
            }
        }

        internal GameObject Copy(Dictionary<Object, Object> copies) {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            copies[this] = copy;
            copies[transform] = copy.transform;
            foreach (Component component in components.Skip(1)) {
                Component added = (Component)Activator.CreateInstance(component.GetType());
                copy.Attach(added);
                copies[component] = added;
            }
            foreach (Transform child in transform.children) {
                child.gameObject.Copy(copies).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() {
            return gameObject.GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    /// <summary>Every object's transform; enumerating it gives its children.</summary>
    public class Transform : Component, IEnumerable {
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion rotation;

        public Transform parent => parentTransform;

        public void SetParent(Transform parent) {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        public void SetSiblingIndex(int index) {
            parentTransform?.children.Remove(this);
            parentTransform?.children.Insert(index, this);
        }

        public IEnumerator GetEnumerator() {
            return children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        /// <summary>Runs the routine at once up to its first yield; the frames resume it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public static void print(object message) {
            Engine.Show(message.ToString());
        }

        internal void Call(string method) {
            if (gameObject.activeInHierarchy) {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }

    public class YieldInstruction {
    }

    /// <summary>Waits the given seconds of scaled time: a time scale of 0 holds it.</summary>
    public class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class WaitUntil : YieldInstruction {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) {
            this.predicate = predicate;
        }
    }

    /// <summary>
    /// A running routine. Whatever it yields waits at least one frame: WaitForSeconds until its
    /// time has passed, WaitUntil until its predicate holds, anything else one frame.
    /// </summary>
    public sealed class Coroutine : YieldInstruction {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        int yieldedAt;
        double until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Resume() {
            // A coroutine whose owner is only deactivated keeps running here; Unity stops the
            // coroutines of a behaviour whose object is deactivated.
            if (owner.gameObject.destroyed) {
                Engine.coroutines.Remove(this);
            } else if (Engine.frameCount > yieldedAt && Time.time >= until - 1e-6 && (routine.Current as WaitUntil)?.predicate() != false) {
                Step();
            }
        }

        internal void Step() {
            if (!routine.MoveNext()) {
                Engine.coroutines.Remove(this);
                return;
            }
            yieldedAt = Engine.frameCount;
            // A yielded Coroutine waits one frame here and does not wait for that routine to
            // finish, unlike Unity, where yielding a coroutine waits until it ends.
            until = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }
    }

    /// <summary>Each frame is 0.01 s, times timeScale for scaled time.</summary>
    public static class Time {
        public static float timeScale = 1f;
        internal static double time;

        public static float deltaTime => 0.01f * timeScale;
        public static float unscaledDeltaTime => 0.01f;
    }

    public enum KeyCode {
        Return,
        Escape
    }

    /// <summary>A typed key is down in the next frame in which a script asks, and up at its end.</summary>
    public static class Input {
        internal static KeyCode? typed;
        internal static KeyCode? pressed;

        public static bool GetKeyDown(KeyCode key) {
            if (typed != null) {
                pressed = typed;
                typed = null;
            }
            return pressed == key;
        }
    }

    public static class Random {
        static System.Random random = new System.Random();

        public static void InitState(int seed) {
            random = new System.Random(seed);
        }

        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float min, float max) {
            return min + random.Next(0x1000001) / (float)0x1000000 * (max - min);
        }

        /// <summary>An int from min to max, max excluded.</summary>
        public static int Range(int min, int max) {
            return random.Next(min, Math.Max(min, max));
        }
    }

    public static class Mathf {
        public static float Abs(float value) => Math.Abs(value);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public static class Application {
        /// <summary>Ends the host's loop.</summary>
        public static void Quit() {
            Engine.quit = true;
        }
    }

    public struct Vector2 {
        public float x;
        public float y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3 {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Color {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public class Sprite : Object {
    }

    public class AudioClip : Object {
    }

    public class AudioSource : Component {
        public AudioClip clip;

        public void Play() {
            Engine.Show("♪ " + clip.name);
        }

        public void PlayOneShot(AudioClip clip) {
            Engine.Show("♪ " + clip.name);
        }
    }

    public class Animator : Component {
        public float speed = 1f;

        public void SetTrigger(string name) {
            Engine.Show(this.name + " > " + name);
        }
    }

    public class ParticleSystem : Component {
        /// <summary>
        /// Emits nothing here, unlike Unity, where Play starts the particle system.
        /// </summary>
        public void Play() {
        }
    }

    public class TextAreaAttribute : Attribute {
        public TextAreaAttribute() {
        }

        public TextAreaAttribute(int minLines, int maxLines) {
        }
    }

    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) {
        }
    }

    public class HideInInspector : Attribute {
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) {
            listeners.Add(call);
        }

        public void Invoke() {
            listeners.ToList().ForEach(call => call());
        }
    }
}

namespace UnityEngine.EventSystems {
    public class PointerEventData {
    }

    public interface IPointerEnterHandler {
        void OnPointerEnter(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        /// <summary>The scene replaces the current one at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) {
            Engine.sceneToLoad = sceneBuildIndex;
        }
    }
}

namespace UnityEngine.UI {
    public class Graphic : Component {
        Color tint = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;

        public virtual Color color {
            get => tint;
            set => tint = value;
        }
    }

    public class Image : Graphic {
        public Sprite sprite;
    }

    public class Text : Graphic {
        string content = "";

        public string text {
            get => content;
            set {
                content = value;
                if (color.a > 0f && content.Length > 0) {
                    Engine.Show(name + ": " + content);
                }
            }
        }

        public override Color color {
            get => base.color;
            set {
                bool hidden = base.color.a <= 0f;
                base.color = value;
                if (hidden && value.a > 0f && content.Length > 0) {
                    Engine.Show(name + ": " + content);
                }
            }
        }
    }

    public class Button : Component {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}
