// A stand-in for the Unity engine, not the engine itself: game objects, components, transforms and
// the behaviour lifecycle the game's scripts rely on, run headless by Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        string m_Name;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        /// <summary>
        /// Copies a game object with a new instance of each component, all made before any of them
        /// wakes: fields holding values, arrays and assets are copied, a component's own objects
        /// are the copy's fresh ones. The copy is active and sits at the given position.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var source = (GameObject)original;
            // The rotation argument is ignored and child transforms are not copied, unlike Unity,
            // which clones the whole hierarchy at the given rotation.
            var copy = new GameObject(source.name + "(Clone)", source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.m_Active = false;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.m_Components.Skip(1))
            {
                Component clone = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(component);
                        // Fields holding a Component or GameObject keep the fresh instance's own
                        // value. Unity copies such references and points the ones inside the
                        // original at their counterparts in the copy.
                        if (value == null || value is ValueType || value is string || value is Array || (value is Object && !(value is Component) && !(value is GameObject)))
                            field.SetValue(clone, value);
                    }
                }
            }
            copy.transform.position = position;
            copy.SetActive(true);
            return copy;
        }

        public static void Destroy(Object obj) { Destroy(obj, 0); }

        public static void Destroy(Object obj, float t)
        {
            Engine.s_ToDestroy.Add(new KeyValuePair<Object, float>(obj, Engine.s_Time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            ((target as Component)?.gameObject ?? (GameObject)target).m_Kept = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.s_Objects.Where(go => go.activeInHierarchy).SelectMany(go => go.m_Components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal bool m_Kept;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.s_Objects.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour) Engine.s_Behaviours.Add((MonoBehaviour)component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy) Engine.Wake(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return m_Components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy) Engine.ActivityChanged(this);
        }

        /// <summary>
        /// The first active object of that name.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.s_Objects.Find(go => go.name == name && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal bool m_Awake, m_Started, m_Live;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (value == m_Enabled) return;
                m_Enabled = value;
                if (gameObject.activeInHierarchy) Engine.Wake(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Calls the method of that name, of any visibility, after the given seconds of scaled
        /// time.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            MethodInfo method = Engine.FindMethod(GetType(), methodName);
            if (method != null) Engine.s_Invokes.Add(new Engine.Call(this, method, Engine.s_Time + time));
        }

        /// <summary>
        /// Runs the routine to its first yield, then resumes it once a frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Engine.s_Coroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(this, routine));
        }
    }

    public class Transform : Component
    {
        Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// The position in the world: the parent's world position plus the local one.
        /// </summary>
        public Vector3 position
        {
            // The parent's scale and rotation are not applied, unlike Unity, where the local
            // position is scaled and rotated by each parent.
            get { return m_Parent == null ? localPosition : m_Parent.position + localPosition; }
            set { localPosition = m_Parent == null ? value : value - m_Parent.position; }
        }

        public Transform parent { get { return m_Parent; } set { SetParent(value); } }

        /// <summary>
        /// Keeps the world position, as Unity's default does.
        /// </summary>
        public void SetParent(Transform parent)
        {
            Vector3 world = position;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
            position = world;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    public class WaitForEndOfFrame { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored and nothing adds the required component, unlike Unity, which adds it
        /// when the component is added.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    public class NotConvertedAttribute : Attribute { }
}
