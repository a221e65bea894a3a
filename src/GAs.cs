using UnityEngine;
using Chessrunner;
using Events;

public class GAs : MonoBehaviour {

    /// <summary>
    /// Static, so the count keeps rising across scene reloads from RestartGame.
    /// </summary>
    static int s_GameSessions = 0;
    GameState m_GameState;

    void Awake()
    {
        EventManager.Initialize(this);
    }

    // Every new game is a new design event, due to it being able to be replayed multiple times for high scores etc
    [Listen("OnGameStart")]
    public void OnGameStart(object[] parameters)
    {
        m_GameState = (GameState)parameters[0];

        s_GameSessions++;
        GA.API.Design.NewEvent("Session", s_GameSessions);
    }

    //parameters: powerup type
    [Listen("OnCollectPowerup")]
    public void OnCollectPowerup(object[] parameters)
    {
        // The parameter is an int cast to the Powerup enum, so the event name holds the enum name.
        GA.API.Design.NewEvent("Powerup_collect : " + (Chessrunner.GameState.Powerup)((int)parameters[0]));
    }

    // Event handler for when a powerup is used
    //parameters: powerup type
    [Listen("OnPowerupUsed")]
    public void OnPowerupUsed(object[] parameters)
    {
        GA.API.Design.NewEvent("Powerup_used : " + (Chessrunner.GameState.Powerup)((int)parameters[0]));
    }

    // Event handler for when the game is over
    [Listen("OnGameOver")]
    public void OnGameOver(object[] parameters)
    {
        // Uses the state captured at OnGameStart; these events fail if no game has started.
        GA.API.Design.NewEvent("Gameover", m_GameState.m_Level);
        GA.API.Design.NewEvent("Score", m_GameState.m_Points);
    }

    [Listen("OnLevelUp")]
    public void OnLevelUp(object[] parameters)
    {
        GA.API.Design.NewEvent("Level", m_GameState.m_Level);
    }

    [Listen("OnReplayVideo")]
    public void OnReplayVideo(object[] parameters)
    {
        GA.API.Design.NewEvent("Replay", m_GameState.m_Points);
    }

    void Update () {
	
	}

}
