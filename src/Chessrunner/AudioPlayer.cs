/*
 * Plays sound effects for game events, gated by an on/off setting saved in PlayerPrefs. Flip
 * toggles that setting along with the Audio button's sprite. Move sounds use their own
 * AudioSource, whose volume is reset before each move, while other effects use a second source
 * left at its default volume. The GameState from the game-start event is kept only to count the
 * human's kings when a piece is eaten.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Chessrunner 
{
    internal class AudioPlayer : MonoBehaviour
    {
        public AudioClip[] m_Move;
        public AudioClip m_Hurt;
        public AudioClip m_Eat;
        public AudioClip m_Levelup;
        public AudioClip m_Multiplier;
        public AudioClip m_Gameover;

        private AudioSource m_AudioSourceMove;
        private AudioSource m_AudioSource;

        private Image m_AudioSprite;

        private GameState m_GameState;

        /// <summary>
        /// A missing key counts as enabled, and the setting is stored as 1 or 0.
        /// </summary>
        private bool audioEnabled
        {
            get { return PlayerPrefs.HasKey("AudioEnabled") ? PlayerPrefs.GetInt("AudioEnabled") == 1 : true; }
            set { PlayerPrefs.SetInt("AudioEnabled", value ? 1 : 0); }
        }

        public void Awake() {
            // This 0.3 volume is replaced in OnPieceMoved before any move sound plays.
            m_AudioSourceMove = gameObject.AddComponent<AudioSource>();
            m_AudioSourceMove.volume = 0.3f;
            m_AudioSource = gameObject.AddComponent<AudioSource>();

            Events.EventManager.Initialize(this);
        }

        public void Start() {
            // Reads Assetmanager's statics, which its Awake fills before any Start runs when both
            // objects are in the loaded scene.
            m_AudioSprite = GameObject.Find("Audio").GetComponent<Image>();
            m_AudioSprite.sprite = audioEnabled ? Assetmanager.s_AudioOn : Assetmanager.s_AudioOff;
        }

        [Events.Listen("OnGameStart")]
        public void OnGameStart(object[] parameters) {
            m_GameState = (GameState)parameters[0];
        }

        [Events.Listen("OnPlayerEaten")]
        public void OnPlayerEaten(object[] parameters)
        {
            if (!this.audioEnabled) return;

            GameState.Piece attacked = (GameState.Piece)parameters[0];

            if (attacked.m_Owner == GameState.Player.AI) {
                m_AudioSource.PlayOneShot(m_Eat);
            } 

            if (attacked.m_Owner == GameState.Player.Human) {
                // Losing a non-king Human piece plays the hurt sound. A human king being taken
                // plays it only while GetPieces still reports more than one human king; otherwise
                // nothing plays here.
                if (attacked.m_PieceType != GameState.PieceType.King ||
                    m_GameState.GetPieces(GameState.Player.Human, GameState.PieceType.King).Count > 1) {
                    m_AudioSource.PlayOneShot(m_Hurt);
                }
            }
        }

        [Events.Listen("OnLevelUp")]
        public void OnLevelUp(object[] parameters)
        {
            if (!this.audioEnabled) return;
            m_AudioSource.PlayOneShot(m_Levelup);
        }

        [Events.Listen("OnMultiplierChange")]
        public void OnMultiplierChange(object[] parameters)
        {
            if (!this.audioEnabled) return;
            // The new multiplier comes from the second parameter. Only values above 1 play a
            // sound, so a reset to 1 is silent.
            int multiplier = (int)parameters[1];

            if (multiplier > 1) {
                m_AudioSource.PlayOneShot(m_Multiplier);
            }
        }

        [Events.Listen("OnCollectPowerup")]
        public void OnCollectPowerup(object[] parameters)
        {
            if (!this.audioEnabled) return;
            m_AudioSource.PlayOneShot(m_Eat);
        }

        [Events.Listen("OnPieceMoved")]
        public void OnPieceMoved(object[] parameters)
        {
            if (!this.audioEnabled) return;
            GameState.Piece piece = (GameState.Piece)parameters[0];
                        // The volume of the player is ALWAYS lower
                        m_AudioSourceMove.volume = piece.m_Owner == GameState.Player.Human ? 0.2f : 0.4f;
                        // Scales by the type's value plus one, over six. For example, type value 2
                        // gives 3/6, so 0.1 for a human piece and 0.2 for an AI one. Kings are
                        // then fixed at 0.1.
                        m_AudioSourceMove.volume *= ((int)(piece.m_PieceType+1) / 6f);

            if (piece.m_PieceType == GameState.PieceType.King) {
                m_AudioSourceMove.volume = 0.1f;
            }
            // Clips are indexed by type value minus one, so type values must start at 1 and m_Move
            // needs one clip per type.
            m_AudioSourceMove.PlayOneShot(m_Move[(int)piece.m_PieceType-1]);
        }

        [Events.Listen("OnPowerupUsed")]
        public void OnPowerupUsed(object[] parameters)
        {
            if (!this.audioEnabled) return;
            // Every powerup plays the level-up sound.
            GameState.Powerup powerup = (GameState.Powerup)((int)parameters[0]);
            switch (powerup)
            {
                case GameState.Powerup.Archery:
                    m_AudioSource.PlayOneShot(m_Levelup);
                    break;
                case GameState.Powerup.KingsGuard:
                    m_AudioSource.PlayOneShot(m_Levelup);
                    break;
                case GameState.Powerup.RoyalWedding:
                    m_AudioSource.PlayOneShot(m_Levelup);
                    break;
                case GameState.Powerup.TwoKings:
                    m_AudioSource.PlayOneShot(m_Levelup);
                    break;
                case GameState.Powerup.Potion: 
                    m_AudioSource.PlayOneShot(m_Levelup);
                    break;
                case GameState.Powerup.Berserk: 
                    m_AudioSource.PlayOneShot(m_Levelup);
                    break;
                case GameState.Powerup.Meditation: 
                    m_AudioSource.PlayOneShot(m_Levelup);
                    break;
                case GameState.Powerup.Prayer: 
                    m_AudioSource.PlayOneShot(m_Levelup);
                    break;
            }
        }

        [Events.Listen("OnGameOver")]
        public void OnGameOver(object[] parameters)
        {
            if (!audioEnabled) return;
            // 0.2 is PlayOneShot's volume scale, applied relative to the source's own volume.
            m_AudioSource.PlayOneShot(m_Gameover, 0.2f);
        }

        public void Flip() {
            // The toggle is written to PlayerPrefs at once, so later event handlers and the next
            // Start read the new value.
            audioEnabled = !audioEnabled;
            m_AudioSprite.sprite = audioEnabled ? Assetmanager.s_AudioOn : Assetmanager.s_AudioOff;
        }
    }
}
