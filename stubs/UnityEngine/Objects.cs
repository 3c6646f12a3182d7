// A stand-in for the Unity engine, written for this project: objects, game objects and components, the
// engine's messages (Awake, OnEnable, OnDisable, SendMessage) sent by reflection, the script attributes,
// Debug and SystemInfo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using N = System.Numerics;

namespace UnityEngine
{
    public enum HideFlags { None = 0 }

    public class Object
    {
        /// <summary> Stand-in only: every component added to a game object, searched by FindObjectsOfType </summary>
        internal static readonly List<Component> liveComponents = new List<Component>();

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        /// <summary> Does the object exist? </summary>
        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null);

        /// <summary> The components of type T on active game objects </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return liveComponents.Where(component => component.gameObject.activeInHierarchy).OfType<T>().ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unlike Unity, which calls Awake and OnEnable on a new ScriptableObject, this stub only
        /// constructs it and sends no messages.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeInHierarchy { get; private set; } = true;
        /// <summary> Every game object here lives in the one open scene </summary>
        public Scene scene => new Scene { name = "Untitled" };

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            liveComponents.Add(component);
            if (activeInHierarchy) { Activate(component); }
            return component;
        }

        public void SetActive(bool value)
        {
            if (value == activeInHierarchy) { return; }
            activeInHierarchy = value;
            foreach (Component component in components)
            {
                if (value) { Activate(component); }
                else if (IsEnabled(component)) { component.Message("OnDisable"); }
            }
        }

        /// <summary> Awake once, the first time the object is active, then OnEnable if the component is enabled </summary>
        private static void Activate(Component component)
        {
            if (!component.awoken)
            {
                component.awoken = true;
                component.Message("Awake");
            }
            if (IsEnabled(component)) { component.Message("OnEnable"); }
        }

        private static bool IsEnabled(Component component) => !(component is Behaviour behaviour) || behaviour.enabled;
    }

    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        /// <summary> Calls the method named methodName, public or not, on every component of the game object </summary>
        public void SendMessage(string methodName)
        {
            // A method name that no component has is silently ignored here, while Unity's
            // SendMessage by default logs an error when nothing receives it.
            foreach (Component component in gameObject.components)
            {
                component.Message(methodName);
            }
        }

        internal void Message(string methodName)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            GetType().GetMethod(methodName, flags, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (value == _enabled) { return; }
                _enabled = value;
                if (gameObject.activeInHierarchy) { Message(value ? "OnEnable" : "OnDisable"); }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, localScale);

        public Vector3 TransformPoint(Vector3 position) => Vector3.From(N.Vector3.Transform(position.ToNumerics(), localToWorldMatrix.numerics));
    }

    public static class Debug
    {
        /// <summary>
        /// The context argument is ignored here; in Unity it links the message to that object in
        /// the Console.
        /// </summary>
        public static void Log(object message, Object context) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context) => Console.Error.WriteLine("Error: " + message);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This stub always reports true; in Unity the value depends on the graphics device.
        /// </summary>
        public static bool supportsInstancing => true;
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// The stub drops min and max, while Unity's RangeAttribute keeps them as fields for the
        /// Inspector.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class SpaceAttribute : PropertyAttribute
    {
    }

    public sealed class ColorUsageAttribute : PropertyAttribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr)
        {
        }
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }
}
