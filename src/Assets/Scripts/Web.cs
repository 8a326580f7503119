/*
 * A web flies from its spawn point to its target cell, swelling mid-flight and shrinking back to
 * scale 1 on arrival. Spider and Tarantula set column and row right after Instantiate. Start runs
 * later and reads them to plan the flight. A hit destroys the web and clears its map cell, but
 * only once the web has landed.
 */
using System.Collections;
using UnityEngine;

public class Web : MonoBehaviour
{
	public GameObject DestroyEffect;
	public int column;
	public int row;
	private float distance;
	private float xMoveSize;
	private float yMoveSize;
	private bool isMoving;
	private GameManager manager;
	private float moveSpeed = 100f;

	private void Awake()
	{
		manager = GameManager.getInstance();
	}

	private void Start()
	{
		isMoving = true;
		// At moveSpeed 100 each axis moves 2 × its gap per second, so both axes land together
		// after about half a second.
		xMoveSize = Mathf.Abs(transform.position.x - column) / 50f;
		yMoveSize = Mathf.Abs(transform.position.y - row) / 50f;
		distance = Mathf.Abs(Vector3.Distance(transform.position, new Vector3(column, row, 0.64f)));
		StartCoroutine(MoveToPosition());
	}

	private IEnumerator MoveToPosition()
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
			// For a flight of length 6 the scale climbs from 1 to 4 at the halfway point and
			// returns to 1 at the target.
			localScale.x = (localScale.y = distance / 2f - Mathf.Abs(distance / 2f - newDistance) + 1f);
			transform.localScale = localScale;
			yield return null;
		}
		isMoving = false;
		yield return null;
	}

	private void Update()
	{
	}

	public void OnHit()
	{
		if (!isMoving)
		{
			Instantiate(DestroyEffect, transform.position, Quaternion.identity);
			manager.getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);
			Destroy(gameObject);
		}
	}
}
