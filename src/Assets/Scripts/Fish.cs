using UnityEngine;

public class Fish : MonoBehaviour {

	private GameManager manager;

	//Speed of the Fish
	private float moveSpeed = 0.6f;
	private bool caught = false;

	void Awake(){
		manager = GameManager.getInstance();
	}

	// Use this for initialization
	void Start () {
		moveSpeed += manager.getLevel().getDifficulty() / 10f;
	}

	// Update is called once per frame
	void Update () {
		if(caught || manager.GameStatus != GameManager.GameStatusList.Ready || !manager.allowMove) return;

		//Swim across the board
		Vector3 newPosition = transform.position;
		newPosition.x += moveSpeed * Time.deltaTime;
		transform.position = newPosition;

		//Gone at the far side
		if(newPosition.x > manager.getLevel().GetColumns()){
			Destroy(this.gameObject);
		}
	}

	public void OnHit(){
		if(caught) return;
		caught = true;

		manager.getLevel().SetFishCount(manager.getLevel().GetFishCount() - 1);

		Destroy(this.gameObject);
	}
}
