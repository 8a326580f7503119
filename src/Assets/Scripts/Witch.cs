/*
 * A witch that rocks gently in place and, on a repeating timer, flies to a random fruit cell,
 * moving its ghost-layer registration with it. Before leaving, it acts on the cell it vacates.
 * Actions 1–3 call addBrick with that number and send any fruit there back to the pool. An angry
 * witch can also roll 4 or 5, which call Freeze(false) or Freeze(true) on that fruit. It faces
 * left or right by swapping material, and dies on the third hit, clearing its ghost location.
 */
using System.Collections;
using UnityEngine;

public class Witch : MonoBehaviour
{
	private GameManager manager;
	public Material LeftSide;
	public Material RightSide;
	public GameObject DestroyEffect;
	public AudioClip WitchHitSound;
	public AudioClip WitchKillSound;
	public AudioClip DropItemSound;
	public GameObject AngryWallPrefab;
	public GameObject AngryStoneWallPrefab;
	public int column;
	public int row;
	public int health = 3;
	public bool IsAngry;
	private bool destroyed;
	private bool isMoving;
	private int lastPosX = -1;
	private int lastPosY = -1;
	private float moveSpeed = 2f;

	private void Awake()
	{
		manager = GameManager.getInstance();
	}

	private void Start()
	{
		StartCoroutine(FloatWitch());
		// The first flight comes after 8 to 13 whole seconds, then repeats every 10 minus
		// difficulty seconds.
		InvokeRepeating("Fly", Random.Range(8, 14), 10 - manager.getLevel().getDifficulty());
		manager.getLevel().setGhostLocation(column, row, gameObject);
	}

	private void Fly()
	{
		if (isMoving || manager.GameStatus != GameManager.GameStatusList.Ready)
		{
			return;
		}
		Fruit randomFruit = manager.getLevel().getRandomFruit(false, true);
		if (!randomFruit)
		{
			return;
		}
		manager.getLevel().setGhostLocation(column, row, null);
		lastPosX = column;
		lastPosY = row;
		column = randomFruit.column;
		row = randomFruit.row;
		manager.getLevel().setGhostLocation(column, row, gameObject);
		// The int Random.Range excludes the top, so a calm witch rolls 1–3 and an angry one 1–5.
		int action = Random.Range(1, 4);
		if (IsAngry)
		{
			action = Random.Range(1, 6);
		}
		// The action targets the fruit on the cell being left; the destination fruit is untouched.
		Fruit fruitAtLocation = manager.getLevel().getFruitAtLocation(lastPosX, lastPosY);
		if (action <= 3)
		{
			manager.addBrick(lastPosX, lastPosY, action);
			if (fruitAtLocation)
			{
				PoolManager.getInstance().cacheFruit(fruitAtLocation);
				// The fruit returns to the pool and the cell's fruit slot is cleared.
				manager.getLevel().setFruitLocation(lastPosX, lastPosY, null);
				manager.PlaySound(DropItemSound, 0.8f);
			}
		}
		else if (action == 4)
		{
			if (fruitAtLocation && fruitAtLocation.gameObject.activeSelf)
			{
				fruitAtLocation.Freeze(false);
			}
		}
		else if (action == 5 && fruitAtLocation && fruitAtLocation.gameObject.activeSelf)
		{
			fruitAtLocation.Freeze(true);
		}
		// A purely vertical move keeps the current facing.
		if (column > lastPosX)
		{
			renderer.material = RightSide;
		}
		else if (column < lastPosX)
		{
			renderer.material = LeftSide;
		}
		StartCoroutine(MoveToPosition());
	}

	private IEnumerator MoveToPosition()
	{
		// The step is the full gap per axis, so at moveSpeed 2 any flight takes about half a
		// second, with both axes arriving together.
		float xMoveSize = Mathf.Abs(transform.position.x - column);
		float yMoveSize = Mathf.Abs(transform.position.y - row);
		while (transform.position.x != column || transform.position.y != row)
		{
			Vector3 newPosition = new Vector3(transform.position.x, transform.position.y, 0.5f);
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
			yield return null;
		}
		isMoving = false;
		yield return null;
	}

	private IEnumerator FloatWitch()
	{
		float direction = 0.1f;
		while (!destroyed)
		{
			transform.Rotate(new Vector3(0f, 0f, direction));
			// rotation.z is the quaternion component, roughly sin(angle/2), so 0.05 limits the
			// rock to about ±5.7 degrees, swept in 0.1-degree steps per frame.
			if (transform.rotation.z > 0.05f)
			{
				direction = -direction;
				transform.Rotate(new Vector3(0f, 0f, direction));
			}
			else if (transform.rotation.z < -0.05f)
			{
				direction = -direction;
				transform.Rotate(new Vector3(0f, 0f, direction));
			}
			yield return null;
		}
		yield return null;
	}

	public void OnHit()
	{
		if (health > 1)
		{
			manager.PlaySound(WitchHitSound, 1f);
			health--;
			StartCoroutine(HitEffect());
		}
		else
		{
			manager.PlaySound(WitchKillSound, 1f);
			Instantiate(DestroyEffect, transform.position, Quaternion.identity);
			manager.getLevel().setGhostLocation(column, row, null);
			Destroy(gameObject);
		}
	}

	private IEnumerator HitEffect()
	{
		// The witch grows by 0.05 per frame for 15 frames, then shrinks by the same, so a scale of
		// 1 swells to 1.75 and returns to 1.
		for (int i = 0; i < 15; i++)
		{
			Vector3 localScale = transform.localScale;
			localScale.x = (localScale.y = localScale.x + 0.05f);
			transform.localScale = localScale;
			yield return null;
		}
		for (int i = 0; i < 15; i++)
		{
			Vector3 localScale = transform.localScale;
			localScale.x = (localScale.y = localScale.x - 0.05f);
			transform.localScale = localScale;
			yield return null;
		}
		yield return null;
	}
}
