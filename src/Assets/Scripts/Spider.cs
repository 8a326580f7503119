/*
 * A board spider that, on a repeating timer, throws a web onto a random fruit cell. A red-back
 * spider whose nest is gone may instead jump onto that cell itself. Both paths rewrite the level:
 * the target cell gets map code 53 for a web or 55 for the spider, plus the matching object
 * location. If the spider has a nest, the first hit destroys the nest and a later hit kills the
 * spider. Hits during a jump are ignored. Update steps through a sprite-sheet grid to animate it.
 */
using System.Collections;
using UnityEngine;

public class Spider : MonoBehaviour
{
	public GameObject DestroyEffect;
	public GameObject NestDestroyEffect;
	public AudioClip WebSound;
	public AudioClip SpiderKillSound;
	public GameObject WebNestPrefab;
	public GameObject WebPrefab;
	public bool HasNest = true;
	private GameObject NestObject;
	public int column;
	public int row;
	public bool RedBackSpider;
	private GameManager manager;
	private int throwWebDelay = 8;
	public float uvAnimationTileX = 6f;
	public float uvAnimationTileY = 5f;
	public float framesPerSecond = 20f;
	private float index;
	private float distance;
	private float moveSpeed = 100f;
	private float xMoveSize;
	private float yMoveSize;
	private bool isMoving;

	private void Awake()
	{
		manager = GameManager.getInstance();
	}

	private void Start()
	{
		if (HasNest)
		{
			NestObject = (GameObject)Instantiate(WebNestPrefab, new Vector3(transform.position.x, transform.position.y, 1.01f), Quaternion.identity);
		}
		// A higher difficulty shortens the interval: with the default 8 and difficulty 3 the delay
		// is 7 - 3 + 8 = 12 seconds.
		throwWebDelay = 7 - manager.getLevel().getDifficulty() + throwWebDelay;
		// The int overload excludes the top, so the first throw comes after delay to delay+6 whole
		// seconds, then every delay seconds.
		InvokeRepeating("ThrowWeb", Random.Range(throwWebDelay, throwWebDelay + 7), throwWebDelay);
	}

	public void Jump(Fruit randomFruit)
	{
		if (randomFruit)
		{
			manager.PlaySound(WebSound, 0.8f);
			isMoving = true;
			int oldColumn = column;
			int oldRow = row;
			column = randomFruit.column;
			row = randomFruit.row;
			// Each per-axis step size is the gap divided by 50, so at moveSpeed 100 an axis covers
			// 2 × its gap per second and both axes land together after about half a second.
			xMoveSize = Mathf.Abs(transform.position.x - column) / 50f;
			yMoveSize = Mathf.Abs(transform.position.y - row) / 50f;
			distance = Mathf.Abs(Vector3.Distance(transform.position, new Vector3(column, row, 0.64f)));
			manager.getLevel().setLevelMapItemAtLocation(column, row, 55);
			manager.getLevel().setLevelMapItemAtLocation(oldColumn, oldRow, (int)LevelMap.MapItemsType.Nothing);
			manager.getLevel().setGameObjectLocation(oldColumn, oldRow, null);
			manager.getLevel().setGameObjectLocation(column, row, gameObject);
			StartCoroutine(MoveToPosition(randomFruit));
		}
	}

	private void ThrowWeb()
	{
		if (manager.GameStatus != GameManager.GameStatusList.Ready || !manager.allowMove)
		{
			return;
		}
		Fruit randomFruit = manager.getLevel().getRandomFruit(true, true);
		bool jump = false;
		// Random.Range(0, 2) yields 0 or 1, so a nestless red-back spider jumps half the time and
		// throws a web otherwise.
		if (!NestObject && Random.Range(0, 2) == 1 && RedBackSpider)
		{
			jump = true;
		}
		if (randomFruit)
		{
			if (jump)
			{
				Jump(randomFruit);
			}
			else
			{
				GameObject webObject = (GameObject)Instantiate(WebPrefab, new Vector3(transform.position.x, transform.position.y, 1.01f), Quaternion.identity);
				Web web = webObject.GetComponent<Web>();
				web.column = randomFruit.column;
				web.row = randomFruit.row;
				manager.getLevel().setGameObjectLocation(randomFruit.column, randomFruit.row, webObject);
				manager.getLevel().setLevelMapItemAtLocation(randomFruit.column, randomFruit.row, 53);
				manager.CheckGameOver();
				manager.PlaySound(WebSound, 0.8f);
			}
		}
	}

	private IEnumerator MoveToPosition(Fruit fruit)
	{
		while (transform.position.x != column || transform.position.y != row)
		{
			Vector3 newPosition = new Vector3(transform.position.x, transform.position.y, 0.64f);
			if (transform.position.x < column)
			{
				newPosition.x += moveSpeed * Time.deltaTime * xMoveSize;
				if (newPosition.x > column)
				{
					newPosition.x = column;
				}
			}
			else if (transform.position.x > column)
			{
				newPosition.x -= moveSpeed * Time.deltaTime * xMoveSize;
				if (newPosition.x < column)
				{
					newPosition.x = column;
				}
			}
			if (transform.position.y < row)
			{
				newPosition.y += moveSpeed * Time.deltaTime * yMoveSize;
				if (newPosition.y > row)
				{
					newPosition.y = row;
				}
			}
			else if (transform.position.y > row)
			{
				newPosition.y -= moveSpeed * Time.deltaTime * yMoveSize;
				if (newPosition.y < row)
				{
					newPosition.y = row;
				}
			}
			transform.position = newPosition;
			float newDistance = Vector3.Distance(transform.position, new Vector3(column, row, 0.64f));
			Vector3 localScale = transform.localScale;
			// The scale bulges mid-flight: with distance 4 it is 1 at both ends and 3 when
			// newDistance is 2.
			localScale.x = (localScale.y = distance / 2f - Mathf.Abs(distance / 2f - newDistance) + 1f);
			transform.localScale = localScale;
			// HitFruit is called on the target fruit every frame of the jump while that fruit
			// stays active.
			if (fruit && fruit.gameObject && fruit.gameObject.activeSelf)
			{
				fruit.HitFruit(fruit, 0);
			}
			yield return null;
		}
		isMoving = false;
		// The spider can be hit again only from here on, after the landing is reported through
		// onFruitReady.
		manager.onFruitReady();
		yield return null;
	}

	private void Update()
	{
		index += Time.smoothDeltaTime * framesPerSecond;
		if (index > 30f)
		{
			index = 0f;
		}
		Vector2 size = new Vector2(1f / uvAnimationTileX, 1f / uvAnimationTileY);
		// With 6 columns, index 14 gives frameX 14 % 6 = 2 and frameY floor(14 / 6) = 2; index
		// resets once it passes 30.
		float frameX = Mathf.FloorToInt(Mathf.FloorToInt(index) % uvAnimationTileX);
		float frameY = Mathf.FloorToInt(Mathf.FloorToInt(index) / uvAnimationTileX);
		// Rows are counted from the top because texture v runs upward, so row 0 sits at offset 1 -
		// size.y.
		Vector2 offset = new Vector2(frameX * size.x, 1f - size.y - frameY * size.y);
		renderer.material.SetTextureOffset("_MainTex", offset);
		renderer.material.SetTextureScale("_MainTex", size);
	}

	public void OnHit()
	{
		if (!isMoving)
		{
			manager.PlaySound(SpiderKillSound, 0.8f);
			if (NestObject)
			{
				Instantiate(NestDestroyEffect, transform.position, Quaternion.identity);
				Destroy(NestObject);
			}
			else
			{
				Instantiate(DestroyEffect, transform.position, Quaternion.identity);
				manager.getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);
				Destroy(gameObject);
			}
		}
	}
}
