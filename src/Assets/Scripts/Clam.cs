/*
 * On its first hit, clears its level map cell to Nothing and destroys itself; repeat hits are
 * ignored.
 */
using UnityEngine;

public class Clam : MonoBehaviour {

	public int column;
	public int row;

	private bool broken = false;

	public void OnHit(){
		if(broken) return;
		broken = true;

		GameManager.getInstance().getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);

		Destroy(this.gameObject);
	}
}
