/*
 * A component holding only MapItemsType, whose one value Nothing equals 1.
 */
using UnityEngine;

public class LevelMap : MonoBehaviour {

	public enum MapItemsType {
		Nothing = 1
	}
}
