/*
 * A tarantula with two modes chosen by Running. A running tarantula is registered in the level's
 * ghost layer. It periodically walks to a random neighbouring cell with an unlocked, undestroyed
 * fruit, and leaves a web on the cell it vacated. A stationary one periodically spawns a nestless
 * spider that jumps onto a random fruit, while fewer than ten spider-type items are on the map. It
 * dies on the third hit. Update picks a block of sprite frames from its health and from whether it
 * is moving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tarantula : MonoBehaviour
{
	public GameObject DestroyEffect;
	public GameObject SpiderPrefab;
	public AudioClip WebSound;
	public AudioClip SpiderKillSound;
	public GameObject WebPrefab;
	public int column;
	public int row;
	public bool Running;
	private GameManager manager;
	public int health = 3;
	public float uvAnimationTileX = 6f;
	public float uvAnimationTileY = 10f;
	public float framesPerSecond = 20f;
	private float index;
	private float distance;
	private int MakeSpiderDelay = 13;
	private float moveSpeed = 1f;
	private float xMoveSize;
	private float yMoveSize;
	private bool isMoving;
	private int lastPosX = -1;
	private int lastPosY = -1;

	private void Awake()
	{
		manager = GameManager.getInstance();
	}

	private void Start()
	{
		// Difficulty sets the timer: difficulty 2 gives 5 - 2 + 7 = 10 seconds, replacing the
		// default of 13.
		MakeSpiderDelay = 5 - manager.getLevel().getDifficulty() + 7;
		if (Running)
		{
			transform.eulerAngles = new Vector3(0f, 0f, 180f);
			InvokeRepeating("RunAround", MakeSpiderDelay, MakeSpiderDelay);
			manager.getLevel().setGhostLocation(column, row, gameObject);
		}
		else
		{
			// Spawning starts after delay to delay+9 whole seconds and repeats every 2 × delay.
			InvokeRepeating("MakeSpider", Random.Range(MakeSpiderDelay, MakeSpiderDelay + 10), MakeSpiderDelay * 2);
		}
	}

	private void RunAround()
	{
		if (manager.GameStatus != GameManager.GameStatusList.Ready || isMoving)
		{
			return;
		}
		List<Vector2> neighbors = new List<Vector2>();
		neighbors.Add(new Vector2(column - 1, row));
		neighbors.Add(new Vector2(column + 1, row));
		neighbors.Add(new Vector2(column, row + 1));
		neighbors.Add(new Vector2(column, row - 1));
		// A Fisher–Yates shuffle makes the four neighbours be tried in random order.
		for (int i = 0; i < neighbors.Count; i++)
		{
			Vector2 tmp = neighbors[i];
			int swapIndex = Random.Range(i, neighbors.Count);
			neighbors[i] = neighbors[swapIndex];
			neighbors[swapIndex] = tmp;
		}
		for (int j = 0; j < neighbors.Count; j++)
		{
			Fruit fruitAtLocation = manager.getLevel().getFruitAtLocation(Mathf.FloorToInt(neighbors[j].x), Mathf.FloorToInt(neighbors[j].y));
			if (!fruitAtLocation)
			{
				continue;
			}
			// The cell just left is never chosen, so with no other valid neighbour the tarantula
			// stays put until the next tick.
			if (lastPosX != neighbors[j].x || lastPosY != neighbors[j].y)
			{
				if (!fruitAtLocation.isLocked() && !fruitAtLocation.isDestroyed())
				{
					if (!manager.getLevel().getGhostAtLocation(Mathf.FloorToInt(neighbors[j].x), Mathf.FloorToInt(neighbors[j].y)))
					{
						isMoving = true;
						// The ghost layer moves to the new cell before the walk starts, so ghost
						// checks during the walk already see the destination.
						manager.getLevel().setGhostLocation(column, row, null);
						lastPosX = column;
						lastPosY = row;
						column = Mathf.FloorToInt(neighbors[j].x);
						row = Mathf.FloorToInt(neighbors[j].y);
						manager.getLevel().setGhostLocation(column, row, gameObject);
						// Facing: left is -90, right 90, up a row 180 and down a row 0 degrees.
						if (column < lastPosX)
						{
							transform.eulerAngles = new Vector3(0f, 0f, -90f);
						}
						else if (column > lastPosX)
						{
							transform.eulerAngles = new Vector3(0f, 0f, 90f);
						}
						else if (row > lastPosY)
						{
							transform.eulerAngles = new Vector3(0f, 0f, 180f);
						}
						else if (row < lastPosY)
						{
							transform.eulerAngles = new Vector3(0f, 0f, 0f);
						}
						StartCoroutine(MoveToPosition());
						break;
					}
				}
			}
		}
	}

	private IEnumerator MoveToPosition()
	{
		bool hasChanged = true;
		// A web is dropped on the vacated cell and written to the map as item 53 before the walk
		// begins.
		GameObject webObject = (GameObject)Instantiate(WebPrefab, new Vector3(lastPosX, lastPosY, 0.61f), Quaternion.identity);
		Web web = webObject.GetComponent<Web>();
		web.column = lastPosX;
		web.row = lastPosY;
		manager.getLevel().setGameObjectLocation(lastPosX, lastPosY, webObject);
		manager.getLevel().setLevelMapItemAtLocation(lastPosX, lastPosY, 53);
		manager.PlaySound(WebSound, 0.8f);
		while (hasChanged)
		{
			float x = transform.position.x;
			float y = transform.position.y;
			// Neighbours differ on one axis only, so at speed 1 this is a straight one-unit walk
			// that takes about a second.
			float moveAmount = moveSpeed * Time.smoothDeltaTime;
			hasChanged = false;
			if (y > row)
			{
				y -= moveAmount;
				if (y < row)
				{
					y = row;
				}
				hasChanged = true;
			}
			if (y < row)
			{
				y += moveAmount;
				if (y > row)
				{
					y = row;
				}
				hasChanged = true;
			}
			if (x > column)
			{
				x -= moveAmount;
				if (x < column)
				{
					x = column;
				}
				hasChanged = true;
			}
			if (x < column)
			{
				x += moveAmount;
				if (x > column)
				{
					x = column;
				}
				hasChanged = true;
			}
			if (hasChanged)
			{
				transform.position = new Vector3(x, y, 0.6f);
			}
			else
			{
				// When no axis moved, the loop ends after this frame, so CheckGameOver runs once
				// per walk.
				hasChanged = false;
				manager.CheckGameOver();
			}
			yield return null;
		}
		isMoving = false;
		// Half the time it tries another step at once instead of waiting for the timer.
		if (Random.Range(0, 2) != 0)
		{
			RunAround();
		}
		yield return null;
	}

	private void MakeSpider()
	{
		if (manager.GameStatus != GameManager.GameStatusList.Ready)
		{
			return;
		}
		int spiderCount = manager.getLevel().getItemCountInMap(52) + manager.getLevel().getItemCountInMap(55) + manager.getLevel().getItemCountInMap(56);
		if (spiderCount >= 10)
		{
			return;
		}
		GameObject spiderObject = (GameObject)Instantiate(SpiderPrefab, new Vector3(column, row, 1f), Quaternion.identity);
		Spider spider = spiderObject.GetComponent<Spider>();
		spider.column = -1;
		spider.row = -1;
		// Without a nest, the new spider dies from a single hit once it has landed.
		spider.HasNest = false;
		Fruit randomFruit = manager.getLevel().getRandomFruit(true, false);
		spider.Jump(randomFruit);
	}

	private void Update()
	{
		index += Time.smoothDeltaTime * framesPerSecond;
		// Each lost health point shifts the frames 20 along the sheet, and moving adds 10: at
		// health 2 while moving, frames run from 30 to 40, then wrap back to 30.
		int healthOffset = (3 - health) * 20;
		int moveOffset = 0;
		if (isMoving)
		{
			moveOffset = 10;
		}
		if (index > 10 + moveOffset + healthOffset)
		{
			index = moveOffset + healthOffset;
		}
		Vector2 size = new Vector2(1f / uvAnimationTileX, 1f / uvAnimationTileY);
		float frameX = Mathf.FloorToInt(Mathf.FloorToInt(index) % uvAnimationTileX);
		float frameY = Mathf.FloorToInt(Mathf.FloorToInt(index) / uvAnimationTileX);
		Vector2 offset = new Vector2(frameX * size.x, 1f - size.y - frameY * size.y);
		renderer.material.SetTextureOffset("_MainTex", offset);
		renderer.material.SetTextureScale("_MainTex", size);
	}

	public void OnHit()
	{
		manager.PlaySound(SpiderKillSound, 0.8f);
		if (health > 1)
		{
			health--;
			// Advances the animation 20 frames into the next damage block at once.
			index += 20f;
		}
		else
		{
			Instantiate(DestroyEffect, transform.position, Quaternion.identity);
			manager.getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);
			Destroy(gameObject);
		}
	}
}
