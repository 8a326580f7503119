using UnityEngine;

public class Clam : MonoBehaviour {

	public int column;
	public int row;

	private bool broken = false;

	public void OnHit(){
		if(broken) return;
		broken = true;

		GameManager.getInstance().getLevel().setLevelMapItemAtLocation(column, row, 1);

		Destroy(this.gameObject);
	}
}
