/*
 * Drives a ghost that wanders one grid cell at a time onto neighbouring fruits, tilting toward its
 * direction of travel and blinking through a sprite sheet whose row reflects its remaining health.
 * Start registers it in the level's ghost registry and schedules RunAround. RunAround picks a free
 * neighbour, moves the registry entry and starts MoveToPosition, which asks the manager to check
 * for game over on arrival and may chain another move. isMoving stops a second move from starting
 * mid-flight. OnHit lowers health, which speeds the ghost up and shifts its animation row; the
 * final hit clears its cell, reports the bust and destroys it.
 */
using UnityEngine;
using System.Collections;

public class Ghost : MonoBehaviour {
	public GameObject DestroyEffect;
	public AudioClip GhostHitSound;
	public AudioClip GhostKillSound;
	public int column;
	public int row;
	
	private GameManager manager;
	public int health = 3;
	private float moveSpeed = 2f;
	public float uvAnimationTileX = 7f;  //Here you can place the number of columns here
	public float uvAnimationTileY = 3f;  //Here you can place the number of rows here
	public float framesPerSecond = 20f;
	
	private float index = 0f;
	
	private int lastPosX = -1;
	private int lastPosY = -1;
	private int MovingDelay = 6;
	
	/// <summary>
	/// Seconds to wait before the next blink, reset to 4 after each blink finishes.
	/// </summary>
	public float blinkDelay = 4.0f;
	
	private bool isMoving = false;
	
	private void Awake() {
		this.manager = GameManager.getInstance();
	}
	
	// Use this for initialization
	void Start () {
		this.moveSpeed += manager.getLevel().getDifficulty() / 4;

		if(this.moveSpeed == 0) { this.moveSpeed = 1f; }
		// The first call comes after 6 to 15 whole seconds, because integer Random.Range excludes
		// its upper bound, and then every 6 seconds.
		InvokeRepeating("RunAround", Random.Range(MovingDelay, MovingDelay + 10), MovingDelay);
		
		this.manager.getLevel().setGhostLocation(this.column, this.row, this.gameObject);
	}
	
	private void RunAround() {
		if(this.isMoving) { return; }
		if(this.manager.GameStatus != GameManager.GameStatusList.Ready) { return; }

		// Candidates are the four orthogonal neighbours that hold a fruit which is not locked, not
		// destroyed and not occupied by a ghost.
		System.Collections.Generic.List<Fruit> NeightFruits = new System.Collections.Generic.List<Fruit>();

		Fruit fruit = this.manager.getLevel().getFruitAtLocation(this.column - 1, this.row);
		if(fruit && !this.manager.getLevel().getGhostAtLocation(this.column -1, this.row) && fruit.isLocked() == false && fruit.isDestroyed() == false) {
			NeightFruits.Add(fruit);
		}

		fruit = this.manager.getLevel().getFruitAtLocation(this.column + 1, this.row);
		if(fruit && !this.manager.getLevel().getGhostAtLocation(this.column +1, this.row) && fruit.isLocked() == false && fruit.isDestroyed() == false) {
			NeightFruits.Add(fruit);
		}

		fruit = this.manager.getLevel().getFruitAtLocation(this.column, this.row - 1);
		if(fruit  && !this.manager.getLevel().getGhostAtLocation(this.column, this.row - 1) && fruit.isLocked() == false && fruit.isDestroyed() == false) {
			NeightFruits.Add(fruit);
		}

		fruit = this.manager.getLevel().getFruitAtLocation(this.column, this.row + 1);
		if(fruit && !this.manager.getLevel().getGhostAtLocation(this.column, this.row +1) && fruit.isLocked() == false && fruit.isDestroyed() == false) {
			NeightFruits.Add(fruit);
		}

		// Fisher–Yates shuffle, so every order of the candidates is equally likely.
		for (int i = 0; i < NeightFruits.Count; i++) {
			var tmp = NeightFruits[i];
			int r = Random.Range(i, NeightFruits.Count);
			NeightFruits[i] = NeightFruits[r];
			NeightFruits[r] = tmp;
		}

		for(int i = 0; i < NeightFruits.Count;i ++) {
			Fruit search = NeightFruits[i];
			if(search) {
				// Skips stepping straight back to the previous cell unless that cell is the only
				// candidate.
				if(search.column != this.lastPosX || search.row != this.lastPosY || NeightFruits.Count == 1) {
					if(search.isLocked() == false && search.isDestroyed() == false && !this.manager.getLevel().getGhostAtLocation(search.column, search.row )){
						this.isMoving = true;
						this.manager.getLevel().setGhostLocation(this.column, this.row, null);
						
						this.lastPosX = this.column;
						this.lastPosY = this.row;
						this.column = search.column;
						this.row = search.row;
						
						this.manager.getLevel().setGhostLocation(this.column, this.row, this.gameObject);
						
						// Tilts 20 degrees toward horizontal travel; vertical moves stay upright.
						if(this.column < this.lastPosX) {
							this.transform.eulerAngles = new Vector3(0f, 0f, 20f);
						} else if(this.column > this.lastPosX) {
							this.transform.eulerAngles = new Vector3(0f, 0f, -20f);
						} else if(this.row > this.lastPosY) {
							this.transform.eulerAngles = new Vector3(0f, 0f, 0f);
						} else if(this.row < this.lastPosY) {
							this.transform.eulerAngles = new Vector3(0f, 0f, 0f);
						}

						StartCoroutine(this.MoveToPosition());
						break;
					}
				}
			}
		}
	}
	
	private IEnumerator MoveToPosition() {
		bool hasChanged = true;
		
		while(hasChanged == true) {
			var xPosition = this.transform.position.x;
			var yPosition = this.transform.position.y;
			
			// Both axes move by the same amount per frame. A neighbour differs in only one axis,
			// so in practice a single axis moves.
			float moveAmount = (moveSpeed * Time.smoothDeltaTime);
			
			hasChanged = false;
			if(yPosition > this.row) {
				yPosition -= moveAmount;
				if(yPosition < this.row) {
					yPosition = row;
				}
				hasChanged = true;
			}
			
			if(yPosition < this.row) {
				yPosition += moveAmount;
				if(yPosition > this.row) {
					yPosition = this.row;
				}
				hasChanged = true;
			}
			
			if(xPosition > this.column) {
				xPosition -= moveAmount;
				if(xPosition < this.column) {
					xPosition = this.column;
				}
				hasChanged = true;
			}
			
			if(xPosition < this.column) {
				xPosition += moveAmount;
				if(xPosition > this.column) {
					xPosition = this.column;
				}
				hasChanged = true;
			}
			
			// A frame in which neither axis moved means the ghost is on its target. The game-over
			// check runs then, and the loop exits after that frame.
			if(hasChanged == true) {
				this.transform.position = new Vector3(xPosition, yPosition, 0.6f);
			} else {
				hasChanged = false;
				this.manager.CheckGameOver();
			}

			yield return null;
		}

		this.isMoving = false;

		this.transform.eulerAngles = new Vector3(0f, 0f, 0f);
		// Random.Range(0,3) returns 0 to 2, so two arrivals in three chain straight into another
		// move.
		if(Random.Range(0, 3) != 0) {
			this.RunAround();
		}
		yield return null;
	}
	
	// Update is called once per frame
	void Update () {
		if(this.blinkDelay > 0) {
			this.blinkDelay -= Time.smoothDeltaTime;
		} else {
			this.index += Time.smoothDeltaTime * framesPerSecond;
		}
		// Each sheet row holds seven blink frames per health level: health 3 plays frames 0 to 7,
		// health 2 starts at 7, and health 1 starts at 14. Once the counter passes the end of its
		// row, it rewinds to the row start and the 4-second wait begins again.
		var addFrames = (3 - this.health) * 7;
		if(this.index > 7 + addFrames) {
			this.index = addFrames;
			this.blinkDelay = 4f;
		}
		
		Vector2 size = new Vector2 ( 1.0f / this.uvAnimationTileX, 1.0f / this.uvAnimationTileY);
		int tileX = Mathf.FloorToInt(Mathf.FloorToInt(this.index) % this.uvAnimationTileX);
		int tileY = Mathf.FloorToInt(Mathf.FloorToInt(this.index) / this.uvAnimationTileX);
		Vector2 offset = new Vector2 (tileX * size.x, 1.0f - size.y - tileY * size.y);
		this.renderer.material.SetTextureOffset ("_MainTex", offset);
		this.renderer.material.SetTextureScale ("_MainTex", size);
	}
	
	public void OnHit() {
		if(this.health > 1) {
			this.manager.PlaySound(this.GhostHitSound, 0.8f);
			this.health --;
			// Jumps the animation index one row ahead to match the lower health, and the ghost
			// becomes 0.5 units per second faster.
			this.index += 7f;
			this.moveSpeed += 0.5f;
			StartCoroutine(this.HitEffect());
		} else {
			this.manager.PlaySound(this.GhostKillSound, 0.8f);
			Instantiate(this.DestroyEffect, this.transform.position, Quaternion.identity);
			this.manager.getLevel().setGhostLocation(this.column, this.row, null);
			
			// The bust is reported only on the destroying hit.
			Achievements.getInstance().OnGhostBust();
			
			Destroy(this.gameObject);
		}
	}
	
	IEnumerator HitEffect() {
		// Pulses the scale by 0.05 per frame, ten frames up and ten frames down.
		for(int i = 0; i < 10; i++) {
			var tScale = this.transform.localScale;
			tScale.x = tScale.y = tScale.x + 0.05f;
			this.transform.localScale = tScale;
			yield return null;
		}
		
		for(int i = 0; i < 10; i++) {
			var tScale = this.transform.localScale;
			tScale.x = tScale.y = tScale.x - 0.05f;
			this.transform.localScale = tScale;
			yield return null;
		}
		yield return null;
	}
}
