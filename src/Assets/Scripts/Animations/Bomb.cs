/*
 * Counts down a bomb attached to a Fruit, showing countdown frames from a 7x5 sprite sheet, then
 * explodes by growing its scale. If the explosion animation finishes while its fruit is still not
 * destroyed, the game ends. The tag picks one of six materials in Start, so materials needs an
 * entry for each tag used. Other code may set the countdown stage through SetPhase.
 */
using UnityEngine;
using System.Collections.Generic;
public class Bomb : MonoBehaviour{
	
	public int CountDownDelaySeconds = 8;
	private float timer = 0;
	
	private GameManager manager ;
	
	public float uvAnimationTileX = 7; 
	public float uvAnimationTileY = 5;  
	
	
	public float speed = 0.4f;
	public Material[] materials;
	
	private bool destroyed = false;
	private float phase=7;
	public bool isExploded = false;
	
	private int oddCounter = 0;
	void Awake() {
		manager = GameManager.getInstance();
	}
	
	// Use this for initialization
	void Start () {

		fruitRef = this.GetComponent<Fruit>();

		renderer.material = materials[0];
		switch(tag)
		{
		case "blue":
			renderer.material = materials[0];
			break;
		case "green":
			renderer.material = materials[1];
			break;
		case "red":
			renderer.material = materials[2];
			break;
		case "orange":
			renderer.material = materials[3];
			break;
		case "white":
			renderer.material = materials[4];
			break;
		case "yellow":
			renderer.material = materials[5];
			break;
		default:
			break;
		}
		
		SetFrame(0);
	}

	// Update is called once per frame
	void Update () {
		if(manager.GameStatus != GameManager.GameStatusList.Ready &&
		   !isExploded){
			return;
		}
		if(!manager.allowMove){
			return;
		}
		if(destroyed && !fruitRef.isDestroyed() ){
			GameManager.getInstance().GameOver();
			Destroy(this.gameObject);
			return;
		}
		timer+=Time.deltaTime;
		
		float frame =0;
		
		
		if(phase >1){
			
			if(timer > CountDownDelaySeconds){
				timer =0;
				phase--;
			}
			
			
			// Phases 7 and 6 show frame 0, then frames 2, 4, 6 and 8 down to phase 2. Every sixth
			// update shows the following odd frame as a blink.
			frame =(6-Mathf.Clamp(phase,2,6))*2;
			oddCounter++;
			if(oddCounter >5) {
				oddCounter =0;
				frame++;
			}
		}
		else {
			if(!isExploded){
				GameManager.getInstance().OnBombExplode();
				isExploded = true;
				transform.position = new Vector3(transform.position.x,transform.position.y,0.8f);
			}
			
			
			// The timer was reset at the last phase drop, so at 0.5 s the frame is 19 and the
			// scale is 5. The frame reaches 35 at 2.1 s.
			frame = 14+ timer*10;
			
			Vector3 scale =transform.localScale;
			scale.x = scale.y = frame-14;
			transform.localScale = scale;
		
			
		}
		
		
		// 35 is one past the last frame. On the next update the game ends if the fruit survived.
		if(frame>= uvAnimationTileX* uvAnimationTileY) {
			destroyed = true;
			frame = uvAnimationTileX* uvAnimationTileY;
		}
		
		
		SetFrame(frame);
	}
	
	
	public void SetPhase(int newPhase){
		phase = newPhase;
	}
	
	Fruit fruitRef;
	private void SetFrame(float frameNumber){
		Vector2 size = new Vector2 (1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
		
		
		var uIndex = Mathf.FloorToInt(frameNumber % uvAnimationTileX);
		// Example: frame 9 gives u 2 and v 1, so the offset is (2/7, 0.8 - 0.2 = 0.6).
		var vIndex = Mathf.FloorToInt(frameNumber / uvAnimationTileX);
		
		
		
		Vector2 offset = new Vector2 (uIndex * size.x, (1.0f - size.y) - vIndex * size.y);
		renderer.material.SetTextureOffset ("_MainTex", offset);
		renderer.material.SetTextureScale  ("_MainTex", size);
	}

	private static Dictionary<string, int> mp ;
}
