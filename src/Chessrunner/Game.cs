/*
 * Drives one round of the chess game in the scene. Awake looks up the score text, the game-over
 * panel and the powerup objects. Start creates the GameState, adds the TableGUI, AI, PowerupsGUI
 * and Particles components, fires OnGameStart and only then starts the game. Each frame, Update
 * ticks the GameState, replays a move the player queued during the opponent's turn, animates the
 * score counter and ticks the EventManager. Game over runs as a timed chain: OnGameOver slows
 * time, InitializeGUI shows the panel and saves the high score, then InitializeAds and CleanupGame
 * fire.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Events;

namespace Chessrunner {
    public class Game : MonoBehaviour
    {
        public enum GameType
        {
            Multiplayer = 0,
            AI = 1,
            AIvsAI = 2
        }

        /// <summary>
        /// GetColor hands these out: human pieces get k_Color1, and every other owner gets
        /// k_Color2.
        /// </summary>
        public static readonly Color k_Color1 = new Color(34/256f, 147/256f, 242/256f, 1f);
        public static readonly Color k_Color2 = new Color(242/256f, 34/256f, 184/256f, 1f);
        public static string s_Name = "JOHNDOE";
        public static Font s_Font;
        public float m_BackgroundAlpha = 0f;
        /// <summary>
        /// Stays at float.MaxValue until CleanupGame records the level time at which the game
        /// ended.
        /// </summary>
        public float m_GameOverTime = float.MaxValue;
        /// <summary>
        /// Scores are left-padded to this many digits, so 1234 is shown as 0000001234.
        /// </summary>
        private const int k_Scorezeros = 10;
        /// <summary>
        /// Lags behind m_GameState.m_Points; DoGUI counts it up a step each frame.
        /// </summary>
        public int m_ShownScore = 0;
        [HideInInspector()]
        public GameState m_GameState;
        /// <summary>
        /// Holds a move requested while it was not the human's turn. A later request overwrites it,
        /// so only the latest one is kept.
        /// </summary>
        private object[] m_CachedMove;
        private GameObject[] m_powerups;

        public GameObject m_GameOverPanel;
        private Text m_ScoreText;

        public bool MyTurn { get { return m_GameState.m_ActivePlayer == GameState.Player.Human; } }


        // static consts and reused variables for a frame
        static Texture2D s_StaticRectTexture;
        static GUIStyle s_StaticRectStyle;


        #region MonoMethods

        void Awake()
        {
            // Optimalization
            Application.targetFrameRate = 60;
            EventManager.Initialize();
            // Desktop builds keep running when unfocused; mobile builds pause.
            Application.runInBackground = !Application.isMobilePlatform;

            m_powerups = new GameObject[3];
            m_powerups[0] = GameObject.Find("Powerup1");
            m_powerups[1] = GameObject.Find("Powerup2");
            m_powerups[2] = GameObject.Find("Powerup3");

            // hide GUI initially
            m_GameOverPanel = GameObject.Find("Panel");

            // s_Font is static, so it survives RestartGame's scene reload and is loaded only once.
            if (s_Font == null) {
                s_Font = (Font)Resources.Load("zig");
            }

            // Relies on "Panel" having been found on the line above and carrying a CanvasGroup.
            SetGameOverPanelAlpha(0);
            m_GameOverTime = float.MaxValue;
            m_ScoreText = GameObject.Find("Score").GetComponent<Text>();
        }

        // Use this for initialization
        void Start()
        {
            // Deactivated here, after Awake has zeroed its alpha; InitializeGUI reactivates it.
            m_GameOverPanel.SetActive(false);

            // Tell the eventmanager that we use callbacks
            EventManager.Initialize(this);

            // Instantiate the game logic
            m_GameState = new GameState();

            // Attach all logic classes
            gameObject.AddComponent<TableGUI>();
            // AddComponent runs each component's Awake right away, so all of them exist before
            // OnGameStart is triggered.
            gameObject.AddComponent<AI>();
            gameObject.AddComponent<PowerupsGUI>();
            gameObject.AddComponent<Particles>();

            // Trigger gamestart
            EventManager.Trigger("OnGameStart", m_GameState);

            // Actually start game
            m_GameState.StartGame();
        }


        #endregion MonoMethods

        #region GameLogic

        // Message sent from UIGrid button
        [Listen("OnMoveBoard")]
        public void OnMoveBoard(object[] parameters)
        {
            // Only parameters[1] is read: a row index that becomes the camera's height. For
            // example, row 3 moves the camera to y = 3 * TableGUI.s_CellHeight, keeping its x and
            // z.
            int pos = (int)parameters[1];

            // Assuming that the camera is the highest
            Vector3 cameraPosition = Camera.main.transform.position;
            Camera.main.GetComponent<PositionTween>().TargetPosition = new Vector3(cameraPosition.x, pos * TableGUI.s_CellHeight, cameraPosition.z);
        }

        // Message sent from UIGrid button
        [Listen("OnMovePiece")]
        public void OnMovePiece(object[] parameters)
        {
            // A move made during the opponent's turn is stored instead of dropped;
            // HandleCachedMove replays it once MyTurn becomes true.
            if (MyTurn)
            {
                TryMove(parameters);
            }
            else {
                m_CachedMove = parameters;
            }
        }

        private void TryMove(object[] parameters)
        {
            // Expects parameters laid out as [Piece, IntVector2].
            GameState.Piece piece = (GameState.Piece)parameters[0];
            IntVector2 pos = (IntVector2)parameters[1];

            // Try to make this move
            m_GameState.TryMove(piece, pos);
        }

        /// <summary>
        /// deltaTime is itself scaled, so recovery from slow motion starts slowly. At 60 fps and
        /// timeScale 0.1, the first frame adds only about 0.1/60 * 1.33 ≈ 0.0022.
        /// </summary>
        public void Update()
        {
            // Safeguard against not having enough time scale
            if (Time.timeScale < 1.0f)
                Time.timeScale = Mathf.Min(1.0f, Time.timeScale + Time.deltaTime * 1.33f);

            // Basically, if there has not yet been a successful update in gamestate we will not continue
            if (m_GameState != null)
            {
                // The early return keeps DoGUI and HandleCachedMove, which read m_GameState, from
                // running before Start has created it.
                m_GameState.Tick(Time.deltaTime);
            } else { return; }

            // Runs after Tick, so a turn change made by this tick can immediately let the queued
            // move through.
            HandleCachedMove();
            
            // GUI stuff
            DoGUI();

            // Trigger Tick
            EventManager.Tick(Time.deltaTime);
        }

        private void HandleCachedMove()
        {
            // if we have a cached move, handle it on our turn
            if (m_CachedMove != null && MyTurn)
            {
                // The cache is cleared after the attempt whether or not GameState accepts the
                // move.
                TryMove(m_CachedMove);
                m_CachedMove = null;
            }
        }

        public void RestartGame()
        {
            // Reloads the current scene, which recreates this component and a fresh GameState.
            Application.LoadLevel(Application.loadedLevel);
        }
        #endregion GameLogic

        #region Gui

        public static Color GetColor(GameState.Piece piece)
        {
            if (piece.m_Owner == GameState.Player.Human)
                return k_Color1;
            else
                return k_Color2;
        }

        /// <summary>
        /// Reached by Invoke from OnGameOver. It restores normal speed before scheduling the rest
        /// of the game-over sequence.
        /// </summary>
        private void InitializeGUI()
        {
            // Make speed return to normal
            Time.timeScale = 1f;

            m_GameOverPanel.SetActive(true);
            m_GameOverPanel.GetComponent<CanvasGroup>().alpha = 0;

            // iTween animates 0 to 1 over 0.25 s after a 2 s delay, calling SetGameOverPanelAlpha
            // with each value. The fade therefore starts together with CleanupGame.
            Hashtable hashes = new Hashtable();
            hashes.Add("from", 0f);
            hashes.Add("to", 1f);
            hashes.Add("time", 0.25f);
            hashes.Add("delay", 2f);
            hashes.Add("onupdate", "SetGameOverPanelAlpha");

            // Fade background
            iTween.ValueTo(gameObject, hashes);

            // A new high score is written only when none exists or the points exceed it; a tie
            // leaves it unchanged.
            if (!PlayerPrefs.HasKey("Highscore") || m_GameState.m_Points > PlayerPrefs.GetInt("Highscore"))
            {
                PlayerPrefs.SetInt("Highscore", m_GameState.m_Points);
                PlayerPrefs.Save();
            }

            // The level is printed unpadded, while the score and high score are padded to
            // k_Scorezeros digits.
            GameObject.Find("Gameoverscore").GetComponent<Text>().text = "<color=#888>LEVEL</color>" + Environment.NewLine + m_GameState.m_Level + Environment.NewLine + Environment.NewLine + "<color=#888>SCORE</color>" + Environment.NewLine + m_GameState.m_Points.ToString().PadLeft(k_Scorezeros, '0') + Environment.NewLine + Environment.NewLine + "<color=#888>HIGHSCORE</color>" + Environment.NewLine + PlayerPrefs.GetInt("Highscore").ToString().PadLeft(k_Scorezeros, '0');
            // Ads are triggered 0.05 s before cleanup.
            Invoke("InitializeAds", 1.95f);
            Invoke("CleanupGame", 2f);
        }

        public void CleanupGame()
        {
            // This text also acts as a flag: DoGUI stops rewriting the score once it contains
            // "GAMEOVER".
            GameObject.Find("Score").GetComponent<Text>().text = "<color=#444>GAMEOVER</color>";
            m_GameOverTime = Time.timeSinceLevelLoad;
            // Trigger cleanup
            EventManager.Trigger("OnCleanupGame");
        }

        public void InitializeAds()
        {
            EventManager.Trigger("OnAdvertisement");
        }

        [Listen("OnGameOver")]
        public void OnGameOver(object[] parameters)
        {
            // Fade in panel
            Time.timeScale = 0.1f;
            Invoke("InitializeGUI", 0.5f);
        }

        public void SetGameOverPanelAlpha(float val)
        {
            m_GameOverPanel.GetComponent<CanvasGroup>().alpha = val;
        }




        private void DoGUI()
        {
            // While the displayed score is still catching up, its significant digits are drawn in
            // the brighter "8F8" instead of "888".
            bool willRecolorScore = m_ShownScore != m_GameState.m_Points;

            if (!m_ScoreText.text.Contains("GAMEOVER"))
                m_ScoreText.text = MultiColorNumber(m_ShownScore.ToString().PadLeft(k_Scorezeros, '0'), "444", willRecolorScore ? "8F8" : "888");
            if (willRecolorScore)
            {
                // Integer step of the larger of 10 and 1/30 of the remaining gap, capped at the
                // real score. For example, showing 0 of 3000 gives max(10, 100) = 100; with 290
                // left, 290/30 = 9, so it steps by 10.
                m_ShownScore = Mathf.Min(m_GameState.m_Points, Mathf.Max(m_ShownScore + 10, m_ShownScore + (m_GameState.m_Points - m_ShownScore) / 30));
            }
            
            // Quit on escape once the game has ended
            if (m_GameState != null && m_GameState.m_GameEnded && Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// Wraps leading zeros in color1 and the rest in color2 as rich text. For example,
        /// "0000001234" with "444" and "888" becomes
        /// &lt;color=#444&gt;000000&lt;/color&gt;&lt;color=#888&gt;1234&lt;/color&gt;. An all-zero
        /// string leaves the second span empty.
        /// </summary>
        public string MultiColorNumber(string number, string color1, string color2)
        {
            string text = "<color=#" + color1 + ">";
            int i = 0;
            while (i < number.Length && number[i] == '0')
            {
                text += number[i];
                i++;
            }
            text += "</color><color=#" + color2 + ">";
            while (i < number.Length)
            {
                text += number[i];
                i++;
            }
            text += "</color>";
            return text;
        }

        // Returns a color depending on the multiplier
        public static Color GetMultiplierColor(int multiplier)
        {
            // Multipliers 1 to 4 map to increasingly warm colors; any other value, including 0,
            // negatives and 5 or more, is red.
            switch (multiplier)
            {
                case 1:
                    return Color.gray;
                case 2:
                    return Color.green;
                case 3:
                    return Color.yellow;
                case 4:
                    return new Color(1.0f, 0.5f, 0.0f);
                default:
                    return Color.red;
            }
        }

        #endregion Gui
    }
}
