using System;
using System.Collections.Generic;
using System.Reflection;

namespace Events
{
    /// <summary>
    /// Marks a method taking object[] as a listener of the named event.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ListenAttribute : Attribute
    {
        public readonly string m_EventName;

        public ListenAttribute(string eventName)
        {
            m_EventName = eventName;
        }
    }

    /// <summary>
    /// Calls the listeners of an event by name, in the order they were added.
    /// </summary>
    public static class EventManager
    {
        static Dictionary<string, List<Action<object[]>>> s_Listeners = new Dictionary<string, List<Action<object[]>>>();

        /// <summary>
        /// Starts an empty listener table, so the listeners of an unloaded scene hear nothing more.
        /// </summary>
        public static void Initialize()
        {
            s_Listeners = new Dictionary<string, List<Action<object[]>>>();
        }

        /// <summary>
        /// Adds every [Listen] method of the object as a listener of its event.
        /// </summary>
        public static void Initialize(object listener)
        {
            foreach (MethodInfo method in listener.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (ListenAttribute listen in method.GetCustomAttributes<ListenAttribute>())
                {
                    List<Action<object[]>> listeners;
                    if (!s_Listeners.TryGetValue(listen.m_EventName, out listeners))
                    {
                        listeners = new List<Action<object[]>>();
                        s_Listeners.Add(listen.m_EventName, listeners);
                    }
                    listeners.Add((Action<object[]>)Delegate.CreateDelegate(typeof(Action<object[]>), listener, method));
                }
            }
        }

        /// <summary>
        /// Calls each listener of the event with the parameters as given; an event nobody hears is
        /// no error.
        /// </summary>
        public static void Trigger(string name, params object[] parameters)
        {
            List<Action<object[]>> listeners;
            if (!s_Listeners.TryGetValue(name, out listeners)) return;
            // A copy, so listeners that trigger, listen or restart the table do not break the loop.
            foreach (Action<object[]> listener in listeners.ToArray())
            {
                listener(parameters);
            }
        }

        public static void Tick(float deltaTime)
        {
            Trigger("OnTick", deltaTime);
        }
    }
}
