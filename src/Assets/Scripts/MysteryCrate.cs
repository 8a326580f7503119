using UnityEngine;

public class MysteryCrate : MonoBehaviour {

	private GameManager manager;

	public int column;
	public int row;

	private int health = 2;
	private string hiddenItem;

	void Awake(){
		manager = GameManager.getInstance();

		//What the crate hides
		string[] items = new string[] { "Juice", "Juice", "Jug", "Jug", "Ruby" };
		hiddenItem = items[Random.Range(0, items.Length)];
	}

	public void OnHit(){
		if(health <= 0) return;
		health--;

		if(health <= 0){
			//Places the item and makes the cell plain
			manager.AddSprite(hiddenItem, column, row);

			Destroy(this.gameObject);
		}
	}
}
