/*
 * Builds each scene in code. Engine.Load registers Build and calls it on every level load. Build
 * first makes sure the shared prefab table exists, then creates a camera, a canvas of named UI
 * objects, and a Scripts object whose components get their public asset fields filled by
 * reflection before any of them wakes. Last, it wires the three buttons to script methods. Fill
 * looks prefabs up by field name, so MakePrefabs must run before any Fill. The prefabs survive
 * loads, while everything else is destroyed and rebuilt each time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Chessrunner;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds, in code, the scene and the prefabs the scripts look up, with the values Unity's
    /// inspector would hold. Art and sound are blank placeholders named for what they are.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Prefab table keyed by prefab name. It is null until the first MakePrefabs, and being
        /// static it outlives every scene load.
        /// </summary>
        static Dictionary<string, GameObject> s_Prefabs;

        public static void Build(int level)
        {
            // This must come before Fill, which reads s_Prefabs. On every later load it returns at
            // once.
            MakePrefabs();

            var camera = new GameObject("Main Camera");
            camera.transform.position = new Vector3(0, 0, -10);
            camera.AddComponent<Camera>();
            camera.AddComponent<PositionTween>().m_UseCurve = true;

            // The names matter: the host reads Score and Gameoverscore by name, and its press
            // command finds the Restart, Replay or Audio button by the name given.
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            UI("Score", canvas, typeof(Text));
            UI("Bg1", canvas, typeof(Image));
            UI("Bg2", canvas, typeof(Image));
            var audio = UI("Audio", canvas, typeof(Image), typeof(Button));
            var panel = UI("Panel", canvas, typeof(CanvasGroup));
            UI("Gameoverscore", panel, typeof(Text));
            var restart = UI("Restart", panel, typeof(Image), typeof(Button));
            UI("Newgame", restart, typeof(Text)).GetComponent<Text>().text = "NEW GAME";
            var replay = UI("Replay", panel, typeof(Image), typeof(Button));
            UI("Watchreplay", replay, typeof(Text)).GetComponent<Text>().text = "WATCH REPLAY";
            // In the stub, RectTransformUtility.PixelAdjustRect turns this 160x120 size into the
            // rect (-80, -60, 160, 120), centred on the pivot.
            UI("Everyplaythumb", panel, typeof(RawImage)).GetComponent<RectTransform>().sizeDelta = new Vector2(160, 120);

            // Inactive until the inspector's values are in, so that each script wakes with them.
            var scripts = new GameObject("Scripts");
            scripts.SetActive(false);
            // Engine.Wake runs Awake only on an active object, so none of these wakes here. All of
            // them wake at SetActive(true), after every field is filled and every sibling
            // component exists.
            foreach (Type type in new[] { typeof(Assetmanager), typeof(CameraSize), typeof(Game), typeof(AudioPlayer), typeof(GAs), typeof(Ads), typeof(Eplay) })
            {
                Fill(scripts.AddComponent(type));
            }
            scripts.SetActive(true);

            // These listeners are added after activation. Host.Click calls onClick.Invoke, which
            // runs them directly.
            restart.GetComponent<Button>().onClick.AddListener(scripts.GetComponent<Game>().RestartGame);
            replay.GetComponent<Button>().onClick.AddListener(scripts.GetComponent<Eplay>().PlayRecording);
            audio.GetComponent<Button>().onClick.AddListener(scripts.GetComponent<AudioPlayer>().Flip);
        }

        static GameObject UI(string name, GameObject parent, params Type[] components)
        {
            // Each UI object gets a RectTransform ahead of its other components.
            var types = new List<Type> { typeof(RectTransform) };
            types.AddRange(components);
            var go = new GameObject(name, types.ToArray());
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>
        /// Sets each public asset field of a script: a placeholder named for the field, seven for an
        /// array of sprites, one move sound a piece type, and the prefab of that name.
        /// </summary>
        static void Fill(Component script)
        {
            foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                // The first two characters of the field name are dropped, so a GameObject field
                // m_DiamondPrefab gets the prefab keyed DiamondPrefab, and a Sprite field m_Bg
                // gets a placeholder named Bg.
                string name = field.Name.Substring(2);
                // Only the exact types below get a value. Other public fields keep their defaults,
                // and a GameObject field whose name matches no prefab stays null.
                if (field.FieldType == typeof(Sprite))
                    field.SetValue(script, new Sprite { name = name });
                else if (field.FieldType == typeof(Material))
                    field.SetValue(script, new Material { name = name });
                else if (field.FieldType == typeof(AudioClip))
                    field.SetValue(script, new AudioClip { name = name });
                else if (field.FieldType == typeof(GameObject) && s_Prefabs.ContainsKey(name))
                    field.SetValue(script, s_Prefabs[name]);
                else if (field.FieldType == typeof(Sprite[]))
                    field.SetValue(script, Array.ConvertAll(new[] { 1, 2, 3, 4, 5, 6, 7 }, i => new Sprite { name = name + " " + i }));
                else if (field.FieldType == typeof(AudioClip[]))
                    field.SetValue(script, Array.ConvertAll((GameState.PieceType[])Enum.GetValues(typeof(GameState.PieceType)), t => new AudioClip { name = name + " " + t }));
            }
        }

        /// <summary>
        /// Made once and kept across scene loads; inactive, so they never run by themselves.
        /// </summary>
        static void MakePrefabs()
        {
            // Without this guard, each reload would make another set of kept objects that are
            // never destroyed.
            if (s_Prefabs != null) return;
            s_Prefabs = new Dictionary<string, GameObject>();
            Prefab("Burst", typeof(ParticleSystem), typeof(ParticleAutoDelete)).GetComponent<ParticleSystem>().duration = 1;
            Prefab("Powerupprefab", typeof(RectTransform), typeof(Image), typeof(Button), typeof(Powerup));
            Prefab("DiamondPrefab", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = new Sprite { name = "Diamond" };
            Prefab("FirePrefab", typeof(SpriteRenderer), typeof(PositionTween), typeof(FireGUI)).GetComponent<PositionTween>().m_UseCurve = true;
            Prefab("TombstonePrefab", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = new Sprite { name = "Tombstone" };
        }

        static GameObject Prefab(string name, params Type[] components)
        {
            // Only RectTransform goes to the constructor. The other components are added after
            // SetActive(false), and Engine.Wake runs Awake only on an active object, so they stay
            // asleep.
            var go = new GameObject(name, Array.FindAll(components, t => t == typeof(RectTransform)));
            go.SetActive(false);
            // LoadLevel destroys only root objects that are not kept, so these remain through
            // every load.
            UnityEngine.Object.DontDestroyOnLoad(go);
            foreach (Type type in Array.FindAll(components, t => t != typeof(RectTransform)))
            {
                go.AddComponent(type);
            }
            // A second prefab with the same name would make Dictionary.Add throw.
            s_Prefabs.Add(name, go);
            return go;
        }
    }
}
