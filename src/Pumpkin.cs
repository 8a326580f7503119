/*
 * Holds a pumpkin's grid cell. Hit swells it for ten frames, then hides it, spawns an explosion,
 * resets its map cell to empty and destroys it.
 */
using UnityEngine;
using System.Collections;

public class Pumpkin : MonoBehaviour {
	private GameManager manager;
	public int column;
	public int row;
	public GameObject DustEffect;
	public GameObject ExplosionEffect;

	public Pumpkin () {
	}

	private void Awake() {
		this.manager = GameManager.getInstance();
	}

	// Update is called once per frame
	void Update () {
	
	}

	public void Hit() {
		StartCoroutine(this.HitEffect());
	}
	
	IEnumerator HitEffect() {
		for(int i = 0; i < 10; i++) {
			var tScale = this.transform.localScale;
			tScale.x += 0.1f;
			tScale.y += 0.1f;
			tScale.z = 0.8f;
			this.transform.localScale = tScale;

			yield return null;
		}

		this.renderer.enabled = false;
		Instantiate(this.ExplosionEffect, new Vector3(this.transform.position.x, this.transform.position.y, 0.7f), Quaternion.identity);
		// Clears the map entry at the stored column and row, so these must match the pumpkin's
		// cell.
		this.manager.getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);
		Destroy(this.gameObject);
		yield return null;
	}
}
