/*
 * Publishes sprites, materials and prefabs assigned in the inspector through static fields, so any
 * script can reach them by class name, as AudioPlayer does with the audio icons. Each public m_
 * field holds the inspector value and its s_ twin is the shared copy. Awake fills every s_ field
 * that is still null from its m_ twin. Static fields outlive the component and scene loads, so the
 * first Assetmanager to wake decides each value and later instances only fill gaps.
 */
using UnityEngine;

public class Assetmanager : MonoBehaviour
{
    /// <summary>
    /// The fire sprites are shared as the array reference itself, so changing an element through
    /// s_Fire also changes m_Fire on the instance that supplied it.
    /// </summary>
    public Sprite[] m_Fire;
    public static Sprite[] s_Fire;

    public GameObject m_Burst;
    public static GameObject s_Burst;

    public GameObject m_Powerupprefab;
    public static GameObject s_Powerupprefab;

    public Sprite m_Archery;
    public static Sprite s_Archery;

    public Sprite m_Twokings;
    public static Sprite s_Twokings;

    public Sprite m_Meditation;
    public static Sprite s_Meditation;

    public Sprite m_Prayer;
    public static Sprite s_Prayer;

    public Sprite m_Poison;
    public static Sprite s_Poison;

    public Sprite m_Royalwedding;
    public static Sprite s_Royalwedding;

    public Sprite m_Berserk;
    public static Sprite s_Berserk;

    public Sprite m_Kingsguard;
    public static Sprite s_Kingsguard;

    public Material m_ParticleMaterial;
    public static Material s_ParticleMaterial;

    public Material m_GridMaterial;
    public static Material s_GridMaterial;

    public Sprite m_Grid;
    public static Sprite s_Grid;
    public Sprite m_Grid2;
    public static Sprite s_Grid2;

    public Sprite m_GridHover;
    public static Sprite s_GridHover;

    public Sprite m_GridWeakHover;
    public static Sprite s_GridWeakHover;

    public Sprite m_DottedLine;
    public static Sprite s_DottedLine;

    public Sprite m_Flat;
    public static Sprite s_Flat;

    /// <summary>
    /// AudioPlayer reads these in Start and Flip to show whether audio is on or off.
    /// </summary>
    public Sprite m_AudioOn;
    public static Sprite s_AudioOn;
    public Sprite m_AudioOff;
    public static Sprite s_AudioOff;

    public Sprite m_Pawn;
    public static Sprite s_Pawn;
    public Sprite m_Bishop;
    public static Sprite s_Bishop;
    public Sprite m_King;
    public static Sprite s_King;
    public Sprite m_Queen;
    public static Sprite s_Queen;
    public Sprite m_Rook;
    public static Sprite s_Rook;
    public Sprite m_Knight;
    public static Sprite s_Knight;

    public GameObject m_DiamondPrefab;
    public static GameObject s_DiamondPrefab;

    public GameObject m_FirePrefab;
    public static GameObject s_FirePrefab;

    public GameObject m_TombstonePrefab;
    public static GameObject s_TombstonePrefab;

    /// <summary>
    /// Awake on scene objects runs before any Start, so scripts that read these statics in Start,
    /// such as AudioPlayer, see them filled when an Assetmanager is in the loaded scene.
    /// </summary>
    void Awake()
    {
        // Checking for null instead of assigning outright keeps the first value, so a second
        // Assetmanager cannot replace assets already published. An unassigned m_ field leaves a
        // still-empty s_ field null.
        if (s_Fire == null) s_Fire = m_Fire;

        if (s_Burst == null) s_Burst = m_Burst;

        if (s_Powerupprefab == null) s_Powerupprefab = m_Powerupprefab;

        if (s_Archery == null) s_Archery = m_Archery;

        if (s_Twokings == null) s_Twokings = m_Twokings;

        if (s_Meditation == null) s_Meditation = m_Meditation;

        if (s_Prayer == null) s_Prayer = m_Prayer;

        if (s_Poison == null) s_Poison = m_Poison;

        if (s_Royalwedding == null) s_Royalwedding = m_Royalwedding;

        if (s_Berserk == null) s_Berserk = m_Berserk;

        if (s_Kingsguard == null) s_Kingsguard = m_Kingsguard;

        if (s_ParticleMaterial == null) s_ParticleMaterial = m_ParticleMaterial;

        if (s_GridMaterial == null) s_GridMaterial = m_GridMaterial;

        if (s_Grid == null) s_Grid = m_Grid;

        if (s_Grid2 == null) s_Grid2 = m_Grid2;

        if (s_GridHover == null) s_GridHover = m_GridHover;

        if (s_GridWeakHover == null) s_GridWeakHover = m_GridWeakHover;

        if (s_DottedLine == null) s_DottedLine = m_DottedLine;

        if (s_Flat == null) s_Flat = m_Flat;

        if (s_AudioOn == null) s_AudioOn = m_AudioOn;
        if (s_AudioOff == null) s_AudioOff = m_AudioOff;

        if (s_Pawn == null) s_Pawn = m_Pawn;

        if (s_Bishop == null) s_Bishop = m_Bishop;

        if (s_King == null) s_King = m_King;

        if (s_Queen == null) s_Queen = m_Queen;

        if (s_Rook == null) s_Rook = m_Rook;

        if (s_Knight == null) s_Knight = m_Knight;

        if (s_DiamondPrefab == null) s_DiamondPrefab = m_DiamondPrefab;

        if (s_FirePrefab == null) s_FirePrefab = m_FirePrefab;

        if (s_TombstonePrefab == null) s_TombstonePrefab = m_TombstonePrefab;
    }
}
