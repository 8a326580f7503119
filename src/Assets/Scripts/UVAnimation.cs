using UnityEngine;

/// <summary>
/// Plays a sprite sheet of uvAnimationTileX x uvAnimationTileY frames by moving the UV offset. With
/// 5 x 5 frames at 20 fps, one pass takes 1.25 s.
/// </summary>
public class UVAnimation : MonoBehaviour
{
    public float uvAnimationTileX = 5f; 
    public float uvAnimationTileY = 5f; 
    public float framesPerSecond = 20f; 
    public float xScaleFactor = 1f;
    public bool loop = true;

    public int lifeSeconds = 10;

    public string effectType = string.Empty;
    public string reference = string.Empty;

	public bool Paused = false;
    public bool Cached = false;


	//Set a delay, otherwise the animation will play from beginning
	public int LoopDelayFrames = 0;
	
    //Keep track of the animation
    public float index = 0;
    private float timer = 0;

    void Update ()
    {
		if(Paused) return;

		index += Time.smoothDeltaTime * framesPerSecond; 
		
		if (index < uvAnimationTileX * uvAnimationTileY)
		{                
			Vector2 size = new Vector2(xScaleFactor / uvAnimationTileX, 1.0f / uvAnimationTileY);

			// split into horizontal and vertical index 
			int uIndex = Mathf.FloorToInt(Mathf.FloorToInt(index) % uvAnimationTileX); 
			int vIndex = Mathf.FloorToInt(Mathf.FloorToInt(index) / uvAnimationTileX); 

			// build offset 
			Vector2 offset = new Vector2(uIndex * size.x, (1.0f - size.y) - vIndex * size.y);

			renderer.material.SetTextureOffset("_MainTex", offset); 
			renderer.material.SetTextureScale("_MainTex", size);
		} else if(loop) {	
			//Made for FruitBomb explosion effect
			//Set a delay, otherwise the animation will play from beginning
			if(index - LoopDelayFrames >= uvAnimationTileX * uvAnimationTileY) {
				index = 0;
			}
		} else if(!loop) {
			// Pooled effects pause and return to the pool instead of being destroyed.
			if (Cached) {
				Paused = true;
				PoolManager.getInstance().cacheEffect(this);
			} else {
				Destroy(gameObject);
			}
		}
		
		// A lifeSeconds of zero or less disables the timeout. Pooled effects are never timed out.
		if (timer > lifeSeconds && lifeSeconds > 0 && !Cached)
		{
			Destroy(gameObject);
		} else if (lifeSeconds > 0) {
			timer += Time.deltaTime;
		}
	}
	
	public void Play() {
		if(gameObject != null) {
			renderer.enabled = true;
			timer = 0;
			index = 0;
			gameObject.SetActive(true);
			Paused = false;
		}
	}
}
