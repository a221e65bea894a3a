/*
 * Keeps 160 reusable board-cell sprites in a shared list instead of creating and destroying them.
 * InitializePool must run first to fill s_Pool; Create takes the last entry, parents, places and
 * re-sprites it, and Kill returns it to the list at a far-off parking position.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Chessrunner
{

	class GridCell : MonoBehaviour
	{
		public static List<GameObject> s_Pool;
		public static Vector3 k_PoolPosition = new Vector3(-1000,-1000,-1000);
		public static void InitializePool ()
		{
			s_Pool = new List<GameObject>();
			for (int i=0; i < 160 ; i++) {
				GameObject go = new GameObject();
				go.transform.position = k_PoolPosition;
				GridCell cell = go.AddComponent<GridCell>();
				cell.m_SpriteRenderer = go.AddComponent<SpriteRenderer>();
				cell.m_SpriteRenderer.sortingOrder = -1;
				cell.m_SpriteRenderer.material = Assetmanager.s_GridMaterial;
				s_Pool.Add(go);
			}
			
		}

		public SpriteRenderer m_SpriteRenderer;
		public PositionTween m_PositionTween;

		public void Kill ()
		{
			s_Pool.Add(this.gameObject);
			this.gameObject.transform.position = k_PoolPosition;
		}

		public static GameObject Create (Transform parent, Vector3 position, Sprite sprite)
		{
			// Taking the tail entry and then removing it keeps the list shrinking from its end.
			var go = s_Pool.LastOrDefault();
			go.transform.parent = parent;
			go.transform.position = position;
			go.GetComponent<SpriteRenderer>().sprite = sprite;
			s_Pool.Remove(go);
			return go;
		}
	}

}
