// A stand-in for iTween, the tween library, not the library itself: a small working replacement of
// the two calls the game makes, ValueTo and the FadeTo extension, both run over scaled time.
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
    float m_From, m_To, m_Time, m_Delay, m_Elapsed;
    string m_OnUpdate;
    SpriteRenderer m_Fading;

    /// <summary>
    /// After "delay" seconds, moves a value from "from" to "to" over "time" seconds and each frame
    /// hands it to the method "onupdate" names on the target's behaviours, ending on "to".
    /// </summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        iTween tween = Start(target, (float)args["to"], Read(args, "time"), Read(args, "delay"));
        tween.m_From = (float)args["from"];
        tween.m_OnUpdate = (string)args["onupdate"];
    }

    /// <summary>
    /// After the delay, fades the alpha of the object's SpriteRenderer colour to alpha over the time.
    /// </summary>
    internal static void FadeTo(GameObject target, float alpha, float time, float delay)
    {
        Start(target, alpha, time, delay).m_Fading = target.GetComponent<SpriteRenderer>();
    }

    static float Read(Hashtable args, string key)
    {
        return args.ContainsKey(key) ? (float)args[key] : 0;
    }

    static iTween Start(GameObject target, float to, float time, float delay)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.m_To = to;
        tween.m_Time = time;
        tween.m_Delay = delay;
        return tween;
    }

    void Update()
    {
        bool starting = m_Elapsed < m_Delay;
        m_Elapsed += Time.deltaTime;
        if (m_Elapsed < m_Delay) return;
        if (starting && m_Fading != null) m_From = m_Fading.color.a;
        float t = m_Time > 0 ? Mathf.Min(1f, (m_Elapsed - m_Delay) / m_Time) : 1f;
        float value = t < 1f ? m_From + (m_To - m_From) * t : m_To;
        if (m_Fading != null)
        {
            Color color = m_Fading.color;
            m_Fading.color = new Color(color.r, color.g, color.b, value);
        }
        else
        {
            foreach (MonoBehaviour behaviour in gameObject.m_Components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo method = behaviour.GetType().GetMethod(m_OnUpdate, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(float) }, null);
                if (method != null) method.Invoke(behaviour, new object[] { value });
            }
        }
        if (t >= 1f) Destroy(this);
    }
}

public static class iTweenExtensions
{
    public static void FadeTo(this GameObject target, float alpha, float time, float delay)
    {
        iTween.FadeTo(target, alpha, time, delay);
    }
}
