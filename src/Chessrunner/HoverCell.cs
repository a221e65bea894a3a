/*
 * Pools 160 hover highlight sprites and styles each one from a hover state. Setting State reruns
 * the per-state styling only when the value changes, and it records whether the cell should become
 * visible or hidden. ApplyVisibility then acts on that record, so it must be called after a State
 * change for the renderer to be switched on or off. Kill fades the cell out, and one second later
 * GoAway resets it to Hide and returns it to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Chessrunner
{
	class HoverCell : MonoBehaviour
	{
		public static List<GameObject> s_Pool;
		public static Vector3 k_PoolPosition = new Vector3(-1000,-1000,-1000);
		public static void InitializePool ()
		{
			s_Pool = new List<GameObject>();
			// Each pooled cell starts transparent and disabled, with a transparent tween target,
			// so a fresh cell shows nothing until it is made visible.
			for (int i=0; i < 160; i++) {
				GameObject go = new GameObject();
				go.transform.localPosition = k_PoolPosition;
				HoverCell cell = go.AddComponent<HoverCell>();
				cell.m_SpriteRenderer = go.AddComponent<SpriteRenderer>();
				cell.m_SpriteRenderer.sprite = Assetmanager.s_GridHover;
				cell.m_SpriteRenderer.color = new Color(1,1,1,0);
				cell.m_SpriteRenderer.enabled = false;
				cell.m_ColorTween = go.AddComponent<ColorTween>();
				cell.m_ColorTween.m_TargetColor = new Color(0,0,0,0);
				s_Pool.Add(go);
			}
			
		}


		public SpriteRenderer m_SpriteRenderer;
		public ColorTween m_ColorTween;


		private HoverState m_State = HoverState.Hide;

		public HoverState State {
			get {
				return this.m_State;
			}
			set {
				if (value != m_State)
				{
					OnStateChange(m_State, value);
				}
				this.m_State = value;
			}
		}

		void OnStateChange (HoverState from, HoverState to)
		{
			ApplyChangeStateTo(to);
		
			// Leaving Hide marks the cell to be shown and entering Hide marks it to be hidden; a
			// change between two visible states leaves the record as it was.
			if (from == HoverState.Hide) {
				m_HidingState = HidingState.ToBeVisible;
			} else if (to == HoverState.Hide) {
				m_HidingState = HidingState.ToBeHidden;
			} 
		}

		void ApplyChangeStateTo (HoverState to)
		{
			switch (to) {
			case HoverState.Target:
				this.m_ColorTween.m_TargetColor = Color.gray;
				this.m_SpriteRenderer.sortingOrder = 3;
				this.m_SpriteRenderer.sprite = Assetmanager.s_GridWeakHover;
				this.transform.localPosition = new Vector3(0, -1, 0);
				this.transform.localScale = new Vector3(1, 1, 1);
				break;
			case HoverState.ActiveTarget:
				this.m_ColorTween.m_TargetColor = 
					Color.gray;
				
				this.m_SpriteRenderer.sortingOrder = 4;
				this.m_SpriteRenderer.sprite = Application.isMobilePlatform? Assetmanager.s_GridWeakHover : Assetmanager.s_GridHover;

				this.transform.localPosition = new Vector3(0, -1, 0);
				this.transform.localScale = new Vector3(1, 1, 1);
				break;
			case HoverState.HoveredTarget:
				this.m_ColorTween.m_TargetColor = Color.white;
				this.m_SpriteRenderer.sortingOrder = 5;
				this.m_SpriteRenderer.sprite = Assetmanager.s_GridHover;
				// Off mobile this branch sets no position or scale, so those carry over from the
				// previous state. On mobile the cell is doubled and shifted down and left by half
				// the sprite rect width.
				if (Application.isMobilePlatform)
				{
					this.transform.localPosition = new Vector3(-m_SpriteRenderer.sprite.rect.width*0.5f, -m_SpriteRenderer.sprite.rect.width*0.5f, 0);
					transform.localScale = new Vector3(2,2,2);
				}
				break;
			case HoverState.Hide:
				// Multiplying by a zero-alpha color keeps the current tint but sends alpha to
				// zero, so the tween fades the cell out instead of cutting it.
				this.m_ColorTween.m_TargetColor = this.m_ColorTween.m_TargetColor * new Color(1f,1f,1f,0);
				this.m_SpriteRenderer.sortingOrder = 5;
				this.m_SpriteRenderer.sprite = Assetmanager.s_GridHover;
				this.transform.localPosition = new Vector3(0, -1, 0);
				this.transform.localScale = new Vector3(1, 1, 1);
				break;
			}
		}

		public enum HidingState
		{
			Current, ToBeHidden, ToBeVisible
		}

		/// <summary>
		/// Starts as ToBeHidden, which matches the Hide state a new cell begins in.
		/// </summary>
		HidingState m_HidingState = HidingState.ToBeHidden;

		public enum HoverState
		{
			Hide, Target, ActiveTarget, HoveredTarget
		}

		public void ApplyVisibility ()
		{
			switch (this.m_HidingState) {
			case HidingState.ToBeHidden:
				this.m_SpriteRenderer.color = new Color(0,0,0,0);
				this.m_SpriteRenderer.enabled = false;
				m_SpriteRenderer.sortingOrder = 0;
				break;
			case HidingState.ToBeVisible:
				// Only a nearly transparent renderer is reset to the target tint at zero alpha, so
				// a cell that is already fading in does not restart.
				if (m_SpriteRenderer.color.a < 0.1f)
					this.m_SpriteRenderer.color = this.m_ColorTween.m_TargetColor * new Color(1f,1f,1f,0);
				this.m_SpriteRenderer.enabled = true;
				break;
			}
		}

		public void Kill ()
		{
			this.m_ColorTween.m_TargetColor = new Color(1,1,1,0);
			this.m_ColorTween.m_Speed = 15;
			// The one-second delay gives the fade time to run before GoAway parks the cell.
			Invoke("GoAway", 1);
		}
		
		public void GoAway ()
		{
			State = HoverState.Hide;
			s_Pool.Add(this.gameObject);
			this.gameObject.transform.position = k_PoolPosition;
		}

		public static GameObject Create (Transform parent, Sprite sprite)
		{
			var go = s_Pool.LastOrDefault();
			go.transform.parent = parent;
			go.transform.position = Vector3.zero;
			go.GetComponent<SpriteRenderer>().sprite = sprite;
			s_Pool.Remove(go);
			return go;
		}
	}

}
