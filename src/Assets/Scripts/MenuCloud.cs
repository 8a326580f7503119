/*
 * Each cloud gets a random size and material and drifts right, larger ones faster, until it passes
 * x 20 and is destroyed.
 */
using UnityEngine;

public class MenuCloud : MonoBehaviour
{
	public Material[] CloudMaterials;
	private float MoveSpeed = 1f;

	private void Start()
	{
		float scale = Random.Range(1f, 2.5f);
		transform.localScale = new Vector3(scale * 3f, scale, 1f);
		// A scale of 1–2.5 gives a speed of 2–3.5, which Update halves to 1–1.75 units per second.
		MoveSpeed += scale;
		renderer.material = CloudMaterials[Random.Range(0, CloudMaterials.Length)];
	}

	private void Update()
	{
		transform.position = new Vector3(transform.position.x + Time.smoothDeltaTime * (MoveSpeed / 2f), transform.position.y, transform.position.z);
		if (transform.position.x > 20f)
		{
			Destroy(gameObject);
		}
	}
}
