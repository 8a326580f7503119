/*
 * Drives a grid ghost that keeps jumping to a fruit chosen by the level, sometimes leaving a
 * pumpkin or a smaller Ghost on the cell it left, and plays a sprite-sheet idle animation between
 * moves. Start registers it with the level and schedules RunAround. RunAround updates the level's
 * ghost registry and then starts the MoveToPosition coroutine, which may chain straight into
 * another RunAround. The isMoving flag blocks a new move while one is under way and pauses the
 * idle animation. OnHit counts health down and, on the last hit, clears the ghost's cell before
 * destroying it.
 */
using UnityEngine;
using System.Collections;

public class BlackGhost : MonoBehaviour {
	private GameManager manager;
	public int column;
	public int row;
	public GameObject DestroyEffect;
	public AudioClip GhostHitSound;
	public AudioClip GhostKillSound;
	public AudioClip MoveSound;
	public AudioClip ItemDropSound;
	public Material LeftSide;
	public Material RightSide;
	public Material MoveLeftMaterial;
	public Material MoveRightMaterial;
	public GameObject PumpkinPrefab;
	public GameObject GhostPrefab;
	public int health = 4;
	public bool DropGhost = false;
	
	private float moveSpeed = 3f;
	public float uvAnimationTileX = 5f;  //Here you can place the number of columns here
	public float uvAnimationTileY = 5f;  //Here you can place the number of rows here
	public float framesPerSecond = 20f;
	
	private float index = 0f;
	
	private int lastPosX = -1;
	private int lastPosY = -1;
	private int MovingDelay = 8;
	
	private bool isMoving = false;
	private bool RightDirection = true;

	private void Awake() {
		this.manager = GameManager.getInstance();
	}
	
	// Use this for initialization
	void Start () {
		this.moveSpeed += manager.getLevel().getDifficulty() / 4;

		// Guards against a zero speed, which would make every MoveToPosition step zero so the
		// ghost never arrives.
		if(this.moveSpeed == 0) { this.moveSpeed = 1f; }
		// The first call comes after a random whole-second delay of 8 to at most 20 seconds,
		// because the inner Random.Range(4,14) yields 4 to 13. The repeat interval is 16 minus the
		// difficulty, for example 14 seconds at difficulty 2.
		InvokeRepeating("RunAround", Random.Range(MovingDelay, MovingDelay + Random.Range(4,14)), MovingDelay + (8 - this.manager.getLevel().getDifficulty()));
		
		this.manager.getLevel().setGhostLocation(this.column, this.row, this.gameObject);
	}
	
	private void RunAround() {
		if(this.isMoving) { return; }
		if(this.manager.GameStatus != GameManager.GameStatusList.Ready) { return; }
		if(this.manager.allowMove == false) { return; }
		
		Fruit randomFruit = this.manager.getLevel().getRandomFruit(true, true);
		if( randomFruit) {
			// Vacates the old cell in the registry before claiming the new one, so the ghost is
			// recorded in one place at a time.
			this.manager.getLevel().setGhostLocation(this.column, this.row, null);
			
			this.lastPosX = this.column;
			this.lastPosY = this.row;
			this.column = randomFruit.column;
			this.row = randomFruit.row;
			
			this.manager.getLevel().setGhostLocation(this.column, this.row, this.gameObject);
			
			var fruit = this.manager.getLevel().getFruitAtLocation(this.lastPosX, this.lastPosY);
			// Integer Random.Range(0,6) returns 0 to 5, so a drop happens on one roll in six, and
			// only when the cell just left still holds a fruit.
			if(Random.Range(0, 6) == 1 && fruit) {
				if(this.DropGhost == true) {
					var ghost = (GameObject)Instantiate(this.GhostPrefab, new Vector3(this.lastPosX, this.lastPosY, 0.6f), Quaternion.identity);
					Ghost g = ghost.GetComponent<Ghost>();
					g.column = this.lastPosX;
					g.row = this.lastPosY;
				} else {
					// In the pumpkin branch the pumpkin becomes the cell's game object and map
					// item, the fruit goes back to the pool, and the fruit slot is cleared.
					var p = (GameObject)Instantiate(this.PumpkinPrefab, new Vector3(this.lastPosX, this.lastPosY, 1f), Quaternion.identity);
					Pumpkin pmk = p.GetComponent<Pumpkin>();
					pmk.column = this.lastPosX;
					pmk.row = this.lastPosY;

					this.manager.getLevel().setGameObjectLocation(this.lastPosX, this.lastPosY, p);
					this.manager.getLevel().setLevelMapItemAtLocation(this.lastPosX, this.lastPosY, 50);

					PoolManager.getInstance().cacheFruit(fruit);
					this.manager.getLevel().setFruitLocation(this.lastPosX, this.lastPosY, null);
				}

				this.manager.PlaySound(this.ItemDropSound, 1f);
			}

			this.isMoving = true;

			// The moving material follows horizontal direction; a purely vertical move keeps the
			// right-facing one.
			this.renderer.material = this.MoveRightMaterial;
			this.RightDirection = true;
			if(this.column < this.lastPosX) {
				this.renderer.material = this.MoveLeftMaterial;
				this.RightDirection = false;
			}

			StartCoroutine(this.MoveToPosition());
		}
	}

	private IEnumerator MoveToPosition() {
		this.manager.PlaySound(this.MoveSound, 1f);
		// Each axis step is scaled by that axis's starting distance, so both axes finish together
		// and the ghost travels in a straight line. The trip takes about 1/moveSpeed seconds, so a
		// moveSpeed of 3 gives about a third of a second.
		float xMoveSize = Mathf.Abs(this.transform.position.x - this.column);
		float yMoveSize = Mathf.Abs(this.transform.position.y - this.row);
		while(this.transform.position.x != this.column || this.transform.position.y != this.row) {
			Vector3 newPosition = new Vector3(this.transform.position.x, this.transform.position.y, 0.5f);
			
			if(transform.position.x < this.column) {
				newPosition.x += (moveSpeed * Time.deltaTime * xMoveSize);
				// Clamping onto the target is what lets the exact-equality loop condition finally
				// become false.
				if(newPosition.x > this.column) {
					newPosition.x = this.column;
				}
			} else if(transform.position.x > this.column) {
				newPosition.x -= (moveSpeed * Time.deltaTime * xMoveSize);
				if(newPosition.x < this.column) {
					newPosition.x = this.column;
				}
			}
			
			if(transform.position.y < this.row) {
				newPosition.y += (moveSpeed * Time.deltaTime * yMoveSize);
				if(newPosition.y > this.row) {
					newPosition.y = this.row;
				}
			} else if(transform.position.y > this.row) {
				newPosition.y -= (moveSpeed * Time.deltaTime * yMoveSize);
				if(newPosition.y < this.row) {
					newPosition.y = this.row;
				}
			}
			
			this.transform.position = newPosition;
			yield return null;
		}

		// Restores the idle material facing the direction of the last move.
		if(this.RightDirection) {
			this.renderer.material = this.RightSide;
		} else {
			this.renderer.material = this.LeftSide;
		}

		this.isMoving = false;
		// Random.Range(0,3) returns 0 to 2, so two arrivals in three chain into another move at
		// once instead of waiting for the next scheduled call.
		if(Random.Range(0, 3) != 1) {
			this.RunAround();
		}

		yield return null;
	}
	
	// Update is called once per frame
	void Update () {
		if(this.isMoving) {
			return;
		}

		// Advances the frame counter framesPerSecond times per second and wraps it after the 25
		// tiles of the 5 by 5 sheet.
		this.index += Time.smoothDeltaTime * framesPerSecond;
		if(this.index > this.uvAnimationTileX * this.uvAnimationTileY) {
			this.index = 0;
		}
		
		Vector2 size = new Vector2 ( 1.0f / this.uvAnimationTileX, 1.0f / this.uvAnimationTileY);
		int tileX = Mathf.FloorToInt(Mathf.FloorToInt(this.index) % this.uvAnimationTileX);
		int tileY = Mathf.FloorToInt(Mathf.FloorToInt(this.index) / this.uvAnimationTileX);
		// Rows are counted from the top of the texture. For example, index 7 gives tileX 2, tileY
		// 1 and an offset of (0.4, 0.6).
		Vector2 offset = new Vector2 (tileX * size.x, 1.0f - size.y - tileY * size.y);
		this.renderer.material.SetTextureOffset ("_MainTex", offset);
		this.renderer.material.SetTextureScale ("_MainTex", size);
	}
	
	public void OnHit() {
		// With the default health of 4, three hits only pulse the ghost and the fourth destroys
		// it.
		if(this.health > 1) {
			this.manager.PlaySound(this.GhostHitSound, 1f);
			this.health --;
			StartCoroutine(this.HitEffect());
		} else {
			this.manager.PlaySound(this.GhostKillSound, 1f);
			Instantiate(this.DestroyEffect, this.transform.position, Quaternion.identity);
			this.manager.getLevel().setGhostLocation(this.column, this.row, null);
			Destroy(this.gameObject);
		}
	}
	
	IEnumerator HitEffect() {
		// Grows x by 0.09 per frame for 15 frames, 1.35 in total, then shrinks it by the same
		// amount. Each step sets y to match x.
		for(int i = 0; i < 15; i++) {
			var tScale = this.transform.localScale;
			tScale.x = tScale.y = tScale.x + 0.09f;
			this.transform.localScale = tScale;
			yield return null;
		}
		
		for(int i = 0; i < 15; i++) {
			var tScale = this.transform.localScale;
			tScale.x = tScale.y = tScale.x - 0.09f;
			this.transform.localScale = tScale;
			yield return null;
		}
		yield return null;
	}
}
