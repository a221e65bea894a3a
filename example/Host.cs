using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Chessrunner;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The player's part: a 540x960 screen, the scene loaded through the engine stand-in, typed
    /// commands turned into input and frames, and the screen printed as text.
    /// </summary>
    public static class Host
    {
        public const string k_Usage = "usage: click X Y | drag X1 Y1 X2 Y2 | wait SECONDS | press Restart|Replay|Audio | powerup I | key Escape | show";

        public static void Start()
        {
            Screen.SetResolution(540, 960, false);
            Engine.Load(Scene.Build);
            Engine.Frame();
        }

        public static Game Game
        {
            get { return GameObject.Find("Scripts").GetComponent<Game>(); }
        }

        /// <summary>
        /// Runs one command and the frames its input takes; returns what it prints, or null.
        /// </summary>
        public static string Run(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
            if (command != "press" && command != "key" && numbers.Any(float.IsNaN)) return k_Usage;
            switch (command + " " + numbers.Length)
            {
                case "click 2":
                    Mouse(numbers[0], numbers[1], 1);
                    Engine.PressMouse();
                    Engine.Frame();
                    Engine.ReleaseMouse();
                    Engine.Frames(1);
                    return null;
                case "drag 4":
                    Mouse(numbers[0], numbers[1], 1);
                    Engine.PressMouse();
                    Engine.Frame();
                    for (int i = 1; i <= 10; i++)
                    {
                        Mouse(numbers[0] + (numbers[2] - numbers[0]) * i / 10, numbers[1] + (numbers[3] - numbers[1]) * i / 10, 1);
                    }
                    Engine.ReleaseMouse();
                    Engine.Frames(1);
                    return null;
                case "wait 1":
                    Engine.Frames((int)Math.Round(numbers[0] / Engine.k_FrameTime));
                    return null;
                case "powerup 1":
                    Powerup[] buttons = PowerupButtons();
                    int index = (int)numbers[0];
                    return index >= 0 && index < buttons.Length ? Click(buttons[index].GetComponent<Button>(), "powerup " + index) : "no powerup " + index;
                case "press 1":
                    GameObject go = GameObject.Find(words[1]);
                    return go != null && go.GetComponent<Button>() != null ? Click(go.GetComponent<Button>(), words[1]) : "no active button " + words[1];
                case "key 1":
                    if (words[1] != "Escape") return k_Usage;
                    Engine.PressKey(KeyCode.Escape);
                    Engine.Frames(1);
                    return null;
                case "show 0":
                    return Show();
                default:
                    return k_Usage;
            }
        }

        /// <summary>
        /// Puts the mouse on the middle of board cell (x, y) and runs frames there.
        /// </summary>
        public static void Mouse(float x, float y, int frames)
        {
            Vector3 world = TableGUI.BoardMiddleToWorld(new IntVector2(0, 0)) + new Vector3(x * TableGUI.s_CellWidth, y * TableGUI.s_CellHeight, 0);
            Engine.MoveMouse(Camera.main.WorldToScreenPoint(world));
            Engine.Frames(frames);
        }

        static string Click(Button button, string name)
        {
            if (!button.interactable) return name + " is off";
            button.onClick.Invoke();
            // A scene the click reloads is built at the end of the first frame and starts in the second.
            Engine.Frames(2);
            return null;
        }

        static Powerup[] PowerupButtons()
        {
            return UnityEngine.Object.FindObjectsOfType<Powerup>().OrderBy(p => p.m_TargetLocalPosition.x).ToArray();
        }

        /// <summary>
        /// What the screen holds: level and turn, the score line, the game-over panel once it
        /// shows, the power-up buttons left to right and the visible board, top row first.
        /// </summary>
        public static string Show()
        {
            GameState state = Game.m_GameState;
            var screen = new StringBuilder();
            string turn = state.m_GameEnded ? "game over" : state.m_ActivePlayer == GameState.Player.Human ? "your turn" : "opponent's turn";
            screen.AppendLine("Level " + state.m_Level + ", " + turn);
            screen.AppendLine("Score: " + Plain(GameObject.Find("Score").GetComponent<Text>().text));
            GameObject panel = GameObject.Find("Gameoverscore");
            if (panel != null) screen.AppendLine("Panel: " + Plain(panel.GetComponent<Text>().text));
            screen.AppendLine("Powerups: " + string.Join(", ", PowerupButtons().Select(p => p.m_PowerupType + (p.GetComponent<Button>().interactable ? "" : " off"))));
            for (int y = state.m_MinY + GameState.k_BoardHeight - 1; y >= state.m_MinY; y--)
            {
                screen.Append(y.ToString().PadLeft(4) + " ");
                for (int x = 0; x < GameState.k_BoardWidth; x++)
                {
                    var cell = new IntVector2(x, y);
                    GameState.Piece piece = state.GetPiece(cell);
                    if (!state.IsInsideVisibleBoard(cell)) screen.Append(' ');
                    else if (piece != null) screen.Append(Letter(piece));
                    else if (state.m_Diamonds.Contains(cell)) screen.Append('*');
                    else if (state.m_Fires.Contains(cell)) screen.Append('^');
                    else screen.Append('.');
                }
                screen.AppendLine();
            }
            return screen.ToString().TrimEnd();
        }

        static char Letter(GameState.Piece piece)
        {
            char letter = "?PNBRQK"[(int)piece.m_PieceType];
            return piece.m_Owner == GameState.Player.Human ? letter : char.ToLower(letter);
        }

        /// <summary>
        /// The text as shown: rich-text tags dropped, lines joined.
        /// </summary>
        static string Plain(string text)
        {
            return Regex.Replace(Regex.Replace(text, "<[^>]*>", ""), @"\s*\n\s*", " ").Trim();
        }
    }
}
