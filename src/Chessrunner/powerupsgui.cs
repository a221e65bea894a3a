/*
 * Keeps the on-screen row of collected powerup buttons in step with the game through EventManager
 * listeners. OnCollectPowerup spawns a button at the pickup's board position and appends it to
 * m_Powerups. OnPowerupUsed destroys the button at the given index and shifts later indices down.
 * Most other events only call UpdatePowerupsEnabled, which lays the buttons out in a row near the
 * bottom of the screen. It enables a button only while the game hasn't ended and CanPowerup allows
 * it. That method reads m_GameState for each button, so OnGameStart must run before any button
 * exists.
 */
using UnityEngine;
using System.Collections.Generic;
using Events;

namespace Chessrunner
{
	class PowerupsGUI : MonoBehaviour
	{
		private GameState m_GameState;
		private List<Powerup> m_Powerups;
		
		void Awake()
		{
			m_Powerups = new List<Powerup>();
			EventManager.Initialize(this);
		}
		
		[Listen("OnGameStart")]
		public void OnGameStart(params object[] parameters)
		{
			m_GameState = (GameState)parameters[0];
			UpdatePowerupsEnabled();
		}
		
		[Listen("OnCleanupGame")]
		public void OnCleanupGame(params object[] parameters)
		{
			foreach (Powerup p in m_Powerups)
				Destroy(p.gameObject);
			m_Powerups.Clear();
		}
		
		[Listen("OnCollectPowerup")]
		public void OnCollectPowerup(params object[] parameters)
		{
			GameState.Powerup power = (GameState.Powerup)(int)parameters[0];
			int index = (int)parameters[1];
			IntVector2 position = (IntVector2)parameters[2];
			
			GameObject powerup = Instantiate(Assetmanager.s_Powerupprefab, Vector3.zero, Quaternion.identity) as GameObject;
			powerup.transform.SetParent(GameObject.Find("Canvas").transform);
			Powerup button = powerup.GetComponent<Powerup>();
			RectTransform rT = button.GetComponent<RectTransform>();
			// Subtracting half the screen size moves the origin to the screen centre; on an
			// 800x600 screen, a board point at (500,100) becomes (100,-200).
			rT.localPosition = TableGUI.BoardToScreen(position.ToVector2()) - new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
			button.m_Index = index;
			button.poweruptype = power;
			
			m_Powerups.Add(button);
			UpdatePowerupsEnabled();
		}
		
		[Listen("OnPieceMoved")]
		public void OnPieceMoved(params object[] parameters)
		{
			UpdatePowerupsEnabled();
		}
		
		[Listen("OnNewPiece")]
		public void OnNewPiece(params object[] parameters)
		{
			UpdatePowerupsEnabled();
		}
		
		[Listen("OnPieceRemoved")]
		public void OnPieceRemoved(params object[] parameters)
		{
			UpdatePowerupsEnabled();
		}
		
		[Listen("OnMoveBoard")]
		public void OnMoveBoard(params object[] parameters)
		{
			UpdatePowerupsEnabled();
		}
		
		[Listen("OnPostLevelUp")]
		public void OnPostLevelUp(params object[] parameters)
		{
			UpdatePowerupsEnabled();
		}
		
		[Listen("OnPowerupUsed")]
		public void OnPowerupUsed(params object[] parameters)
		{
			// Only the second parameter, the button's list index, is used here.
			int index = (int)parameters[1];
			
			Destroy(m_Powerups[index].gameObject);
			m_Powerups.RemoveAt(index);
			
			// Keeps each m_Index equal to its list position: with buttons 0, 1 and 2, using 1
			// renumbers the last one to 1.
			for(int i = 0; i < m_Powerups.Count; i++)
			{
				if(m_Powerups[i].m_Index > index)
					m_Powerups[i].m_Index--;
			}

			UpdatePowerupsEnabled();
		}
		
		[Listen("OnUsePowerup")]
		public void OnUsePowerup(params object[] parameters)
		{
			UpdatePowerupsEnabled();
		}
		
		private void UpdatePowerupsEnabled()
		{
			int pxSize = CameraSize.pixelSize;
			// The row sits three pixel units above the bottom edge, in centre-origin coordinates.
			float hackBottom = -Screen.height / 2 + pxSize * 3;
			float powerupSize = pxSize * 19f;
			// Each slot is one button plus a one-unit gap; the first X is minus half the row's
			// width. With pxSize 2, step is 40, and three buttons get X values -60, -20 and 20.
			float step = powerupSize + pxSize;
			Vector2 localPos = new Vector2(m_Powerups.Count * step / -2.0f, hackBottom);
			
			for (int i = 0 ; i < m_Powerups.Count ; i++)
			{
				Powerup powerup = m_Powerups[i];
				powerup.transform.localScale = Vector3.one;
				RectTransform rT = powerup.gameObject.GetComponent<RectTransform>();
				rT.sizeDelta = new Vector2(powerupSize, powerupSize);
				
				// Only the target is set here; the button is not moved directly.
				powerup.m_TargetLocalPosition = localPos;
				
				GameState.Powerup powerupType = powerup.m_PowerupType;
				UnityEngine.UI.Button button = powerup.GetComponent<UnityEngine.UI.Button>();
				if (powerupType != GameState.Powerup.None && !m_GameState.m_GameEnded)
				{
					bool canPowerup = Powerups.CanPowerup(powerupType, m_GameState);
					button.interactable = canPowerup;
				}
				else
				{
					button.interactable = false;
				}
				
				localPos += new Vector2(step, 0);
			}
		}
	}
}
