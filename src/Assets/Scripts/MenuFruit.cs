using UnityEngine;

public class MenuFruit : MonoBehaviour
{
	public Material[] FruitMaterials;
	private float MoveSpeed = 1.5f;

	private void Start()
	{
		float scale = (float)Random.Range(1, 6) / 3f;
		base.transform.localScale = new Vector3(scale, scale, 1f);
		MoveSpeed += scale;
		base.renderer.material = FruitMaterials[Random.Range(0, FruitMaterials.Length)];
	}

	private void Update()
	{
		base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y - Time.smoothDeltaTime * MoveSpeed, base.transform.position.z);
		if (base.transform.position.y < -20f)
		{
			Object.Destroy(base.gameObject);
		}
	}
}
