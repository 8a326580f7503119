/*
 * Spawns a falling menu fruit every two seconds at integer x -10 to 9, and a cloud every ten
 * seconds at x -15 with integer y -2 to 13.
 */
using UnityEngine;

public class MainMenuAnimation : MonoBehaviour
{
	public GameObject FruitPrefab;
	public GameObject CloudPrefab;

	private void Start()
	{
		InvokeRepeating("Spawn", 2f, 2f);
		InvokeRepeating("AddCloud", 2f, 10f);
	}

	private void Spawn()
	{
		Instantiate(FruitPrefab, new Vector3(Random.Range(-10, 10), 18f, -2f), Quaternion.identity);
	}

	private void AddCloud()
	{
		Instantiate(CloudPrefab, new Vector3(-15f, Random.Range(-2, 14), -1f), Quaternion.identity);
	}
}
