using UnityEngine;

public class MenuCloud : MonoBehaviour
{
	public Material[] CloudMaterials;
	private float MoveSpeed = 1f;

	private void Start()
	{
		float scale = Random.Range(1f, 2.5f);
		base.transform.localScale = new Vector3(scale * 3f, scale, 1f);
		MoveSpeed += scale;
		base.renderer.material = CloudMaterials[Random.Range(0, CloudMaterials.Length)];
	}

	private void Update()
	{
		base.transform.position = new Vector3(base.transform.position.x + Time.smoothDeltaTime * (MoveSpeed / 2f), base.transform.position.y, base.transform.position.z);
		if (base.transform.position.x > 20f)
		{
			Object.Destroy(base.gameObject);
		}
	}
}
