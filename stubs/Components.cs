// A stand-in for the Unity engine, not the engine itself: the assets and built-in components the
// game's scripts touch. Nothing is drawn and no sound is played; they hold the values the scripts
// set, and the camera maps screen and world for real.
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Rect rect { get; set; }
    }

    public class Material : Object { }

    public class Font : Object { }

    public class AudioClip : Object { }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }
    }

    public class GUIStyle { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material material { get; set; }
    }

    public class TextMesh : Component
    {
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        public float duration { get; set; } = 5;
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1;
    }

    /// <summary>
    /// Sound is a device: a one-shot plays nowhere and prints one line naming the clip and its
    /// volume.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1;

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Debug.Log("Sound: " + clip.name + " at volume " + (volume * volumeScale).ToString("0.###", CultureInfo.InvariantCulture));
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The rect of the transform's size, centred on its pivot.
        /// </summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
        {
            Vector2 size = rectTransform.sizeDelta;
            return new Rect(-size.x / 2, -size.y / 2, size.x, size.y);
        }
    }

    /// <summary>
    /// An orthographic camera centred on its position, seeing the whole screen.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;

        /// <summary>
        /// The scene's enabled camera.
        /// </summary>
        public static Camera main
        {
            get { return Engine.s_Objects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }

        float WorldPerPixel { get { return 2 * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (position.x - Screen.width * 0.5f) * WorldPerPixel,
                centre.y + (position.y - Screen.height * 0.5f) * WorldPerPixel, centre.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 centre = transform.position;
            return new Vector3((position.x - centre.x) / WorldPerPixel + Screen.width * 0.5f,
                (position.y - centre.y) / WorldPerPixel + Screen.height * 0.5f, position.z - centre.z);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Behaviour
    {
        public Texture2D texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Text : Behaviour
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent
        {
            System.Action m_Listeners;

            public void AddListener(System.Action call) { m_Listeners += call; }

            public void Invoke()
            {
                if (m_Listeners != null) m_Listeners();
            }
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Empty: it only lets the namespace exist, which Ads.cs names in a using directive.
    /// </summary>
    public static class NamespaceOnly { }
}
