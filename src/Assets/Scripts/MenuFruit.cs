/*
 * Each menu fruit gets a random size and material, falls faster when larger, and is destroyed
 * below y -20.
 */
using UnityEngine;

public class MenuFruit : MonoBehaviour
{
	public Material[] FruitMaterials;
	private float MoveSpeed = 1.5f;

	private void Start()
	{
		// An integer 1–5 divided by 3 gives scales 0.33–1.67, so the speed ranges from 1.83 to
		// 3.17.
		float scale = Random.Range(1, 6) / 3f;
		transform.localScale = new Vector3(scale, scale, 1f);
		MoveSpeed += scale;
		renderer.material = FruitMaterials[Random.Range(0, FruitMaterials.Length)];
	}

	private void Update()
	{
		transform.position = new Vector3(transform.position.x, transform.position.y - Time.smoothDeltaTime * MoveSpeed, transform.position.z);
		if (transform.position.y < -20f)
		{
			Destroy(gameObject);
		}
	}
}
