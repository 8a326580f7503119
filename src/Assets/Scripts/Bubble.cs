/*
 * A reused bubble gets a random material and size, rises one unit per second, and returns itself
 * to the pool above height 15.
 */
using UnityEngine;

public class Bubble : MonoBehaviour
{
	public Material[] mats;

	private void Start()
	{
		GetComponent<Renderer>().material = mats[Random.Range(0, mats.Length)];
	}

	public void init()
	{
		GetComponent<Renderer>().material = mats[Random.Range(0, mats.Length)];
		// The integer range 0–19, halved, gives x from 0 to 9.5 in half-unit steps; the bubble
		// starts low at y -4.
		transform.position = new Vector3(Random.Range(0, 20) / 2f, -4f, 1.5f);
		float scale = Random.Range(0.2f, 0.6f);
		transform.localScale = new Vector3(scale, scale, 1f);
	}

	private void Update()
	{
		transform.position = new Vector3(transform.position.x, transform.position.y + Time.deltaTime, transform.position.z);
		if (transform.position.y > 15f)
		{
			BackgroundAnimations.getInstance().CacheBubble(this);
		}
	}
}
