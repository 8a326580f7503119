/*
 * A coral blocker that keeps turning one random eligible neighbouring fruit into coral, and breaks
 * after two plain hits or one juice hit, its texture frame showing the damage.
 */
using UnityEngine;
using System.Collections.Generic;

public class Coral : MonoBehaviour {

	private GameManager manager;

	public int column;
	public int row;
	public int health = 2;

	/// <summary>
	/// Shared by every coral, so after any coral spreads, none spreads again until spreadTime has
	/// passed.
	/// </summary>
	static float LastSpreadTime = 0;
	private float counter = 0;
	private float spreadTime = 10f;

	// Uv
	private float uvAnimationTileX = 2;
	private float uvAnimationTileY = 1;

	void Awake(){
		manager = GameManager.getInstance();
	}

	// Use this for initialization
	void Start () {
		// Harder levels spread sooner: difficulty 3 gives 10 + (5 - 3) = 12 seconds.
		spreadTime = 10 + (5 - manager.getLevel().getDifficulty());
		UpdateTexture();
	}

	// Update is called once per frame
	void Update () {
		counter += Time.deltaTime;
		if(counter > spreadTime && LastSpreadTime < Time.fixedTime - spreadTime){
			Spread();
		}
	}

	//Turns one neighbouring fruit into coral
	private void Spread(){
		if(manager.GameStatus != GameManager.GameStatusList.Ready || !manager.allowMove || manager.isSwapping) return;

		List<Fruit> neighbors = manager.getLevel().getNeighborFruits(column, row, false);

		//Randomize
		for (int i = 0; i < neighbors.Count; i++) {
			Fruit tmp = neighbors[i];
			int ri = Random.Range(i, neighbors.Count);
			neighbors[i] = neighbors[ri];
			neighbors[ri] = tmp;
		}

		for(int i = 0; i < neighbors.Count; i++){
			Fruit fruit = neighbors[i];
			int mapItem = manager.getLevel().getLevelMapItemAtLocation(fruit.column, fruit.row);

			// Only a landed plain fruit on map item 1 to 5 qualifies; if none does, the shared
			// timer stays and Update retries next frame.
			if(!fruit.isBomb() && !fruit.isCherry() && !fruit.IsVegetable && !fruit.isLocked() && !fruit.isDestroyed() && fruit.isLanded && mapItem >= 1 && mapItem <= 5){
				LastSpreadTime = Time.fixedTime;
				fruit.SpreadCoral();
				break;
			}
		}
	}

	public void onHit(bool juice){
		if(health <= 0) return;

		if(juice){
			health = 0;
		}else{
			health--;
		}

		if(health <= 0){
			manager.getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);

			Destroy(this.gameObject);
		}else{
			UpdateTexture();
		}
	}

	public void UpdateTexture(){
		// Health 2 shows frame 0 (offset x 0); health 1 shows frame 1 (offset x 0.5).
		int IdleFrame = Mathf.Max(0, 2 - health);

		Vector2 size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
		int uIndex = Mathf.FloorToInt(IdleFrame % uvAnimationTileX);
		int vIndex = Mathf.FloorToInt(IdleFrame / uvAnimationTileX);
		Vector2 texOffset = new Vector2(uIndex * size.x, 1.0f - size.y - (vIndex * size.y));

		renderer.material.SetTextureOffset("_MainTex", texOffset);
		renderer.material.SetTextureScale("_MainTex", size);
	}
}
