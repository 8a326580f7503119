/*
 * A crab that holds a cell in the level's ghost grid and, on a repeating timer, tries to step one
 * column onto a neighbouring fruit that is neither locked nor destroyed. It takes that cell at
 * once, slides there a little each frame, then asks the manager to check for game over. A try does
 * nothing while a slide runs, after a hit, or while the game isn't Ready or moves are barred.
 * OnHit frees the cell and destroys the crab, once only.
 */
using UnityEngine;
using System.Collections;

public class Crab : MonoBehaviour {

	private GameManager manager;

	public int column;
	public int row;

	private bool isMoving, destroyed;

	//Speed of the Crab
	private float moveSpeed = 2f;
	private int MovingDelay = 6;

	void Awake(){
		manager = GameManager.getInstance();
	}

	// Use this for initialization
	void Start () {
		manager.getLevel().setGhostLocation(column, row, this.gameObject);

		// Integer division: difficulty 5 gives 6 seconds, 3 gives 7 and 1 gives 8. With
		// MovingDelay 6, the int Range below makes the first try come 6 to 10 seconds in.
		MovingDelay = 6 + (5 - manager.getLevel().getDifficulty()) / 2;
		InvokeRepeating("WalkSideways", Random.Range(MovingDelay, MovingDelay + 5), MovingDelay);
	}

	//A crab walks to the fruit on its left or right
	private void WalkSideways(){
		if(isMoving || destroyed || manager.GameStatus != GameManager.GameStatusList.Ready || !manager.allowMove) return;

		int direction = 1;
		if(Random.Range(0, 2) == 1){
			direction = -1;
		}

		for(int i = 0; i < 2; i++){
			Fruit fruit = manager.getLevel().getFruitAtLocation(column + direction, row);

			if(fruit && !fruit.isLocked() && !fruit.isDestroyed()){
				manager.getLevel().setGhostLocation(column, row, null);
				column = fruit.column;
				manager.getLevel().setGhostLocation(column, row, this.gameObject);

				isMoving = true;
				StartCoroutine(MoveToPosition());
				return;
			}
			direction = -direction;
		}
	}

	private IEnumerator MoveToPosition(){
		while(transform.position.x != column){
			Vector3 newPosition = new Vector3(transform.position.x, row, transform.position.z);

			if(transform.position.x < column){
				newPosition.x += moveSpeed * Time.deltaTime;
				if(newPosition.x > column) newPosition.x = column;
			}else{
				newPosition.x -= moveSpeed * Time.deltaTime;
				if(newPosition.x < column) newPosition.x = column;
			}
			transform.position = newPosition;

			yield return null;
		}

		isMoving = false;
		manager.CheckGameOver();
		yield return null;
	}

	public void OnHit() {
		if(destroyed) return;
		destroyed = true;

		manager.getLevel().setGhostLocation(column, row, null);

		Destroy(this.gameObject);
	}
}
