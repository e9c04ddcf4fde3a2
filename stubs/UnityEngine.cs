// Plain stand-in for the UnityEngine members that TrenchWhistle uses; Unity, the host engine, is not
// rebuilt here. Whoever plays a frame sets Time.deltaTime and calls SendMessage("Update").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class GameObject
    {
        public string name;
        public int layer;
        public Transform transform;
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        /// <summary>Adds the component and calls its Awake(), as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            m_components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in m_components.ToArray())
            {
                Call(component, methodName);
            }
        }

        internal static void Call(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(component, null);
            }
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                // Only the change from enabled to disabled calls a method here; Unity also calls
                // OnEnable when a disabled behaviour on an active object is enabled again, and
                // this stub never does.
                if (m_enabled && !value)
                {
                    GameObject.Call(this, "OnDisable");
                }
                m_enabled = value;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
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

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is a plain field that whoever plays a frame sets; in Unity, deltaTime is a
        /// read-only property that the engine updates each frame.
        /// </summary>
        public static float deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine(message);
        }
    }

    public struct LayerMask
    {
        private int m_mask;

        public static implicit operator LayerMask(int mask)
        {
            return new LayerMask { m_mask = mask };
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_mask;
        }
    }

    public enum QueryTriggerInteraction
    {
        Ignore
    }

    public class Rigidbody : Component
    {
    }

    /// <summary>Joins the scene when it is added to a GameObject.</summary>
    public class Collider : Component
    {
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            // This looks only on the collider's own GameObject, unlike Unity, which also returns a
            // Rigidbody found on a parent.
            get { return GetComponent<Rigidbody>(); }
        }

        private void Awake()
        {
            Physics.SceneColliders.Add(this);
        }
    }

    public static class Physics
    {
        /// <summary>Every collider added to the scene.</summary>
        public static readonly List<Collider> SceneColliders = new List<Collider>();

        /// <summary>
        /// A collider counts here when its transform position lies within the radius; Unity tests
        /// the collider's shape, so a large collider whose centre lies outside the sphere can still
        /// be returned.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return SceneColliders.Where(c => Vector3.Distance(c.transform.position, position) <= radius
                && (layerMask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)).ToArray();
        }
    }
}
