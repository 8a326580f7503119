/*
 * Uses the same sprite-offset scheme as AngryStone for a two-health wall on a 5x5 sheet. OnHit at
 * health 1 jumps to frame 23 and plays dust; at zero it clears the map cell, plays the destroy
 * effect and removes itself. After healDelay seconds in a Ready, movable game, Update plays the
 * heal segment. It calls GameManager.OnWallHeal as it enters frame 45 and restores health 2 once
 * the index passes 55.
 */
using UnityEngine;

public class AngryWall : MonoBehaviour{

	public GameObject DestroyEffect;
	public GameObject DustEffect;

	private UVAnimation DestroyEffectAnim;
	private UVAnimation DustEffectAnim;

	public int health =2;
	public int column;
	public int row;
	public int healDelay = 5;
	private float HealingCounter = -1;
	private GameManager manager ;
	
	public float uvAnimationTileX = 5; 
	public float uvAnimationTileY = 5;  
	
	
	public float framesPerSecond = 20.0f;
	public float index = 0;
	
	private bool allowHeal;
	private bool heal = false;
	private float pauseFrames = 0;
	void Awake() {
		manager = GameManager.getInstance();
	}
	// Use this for initialization
	void Start () {
		Vector3 position = new Vector3(transform.position.x,transform.position.y,0.8f);
		GameObject gob = (GameObject) Instantiate(DestroyEffect,position,Quaternion.identity);
		gob.SetActive(false);
		DestroyEffectAnim = gob.GetComponent<UVAnimation>();
		DestroyEffectAnim.Paused = true;
		
		gob = (GameObject) Instantiate(DustEffect,position,Quaternion.identity);
		gob.SetActive(false);
		DustEffectAnim = gob.GetComponent<UVAnimation>();
		DustEffectAnim.Cached = true;
		DustEffectAnim.Paused = true;
	}
	// Update is called once per frame
	void Update () {
		
		if(health < 2 && allowHeal){
			if(  manager.GameStatus == GameManager.GameStatusList.Ready &&
				 manager.allowMove){
				HealingCounter += Time.deltaTime;
				if(HealingCounter >healDelay ){
					heal = true;
					allowHeal = false;
					HealingCounter = 0;
				}
			}
		}
		if(pauseFrames>0){
			pauseFrames--;
			return;
		}
		
		index +=Time.smoothDeltaTime * framesPerSecond;
		// Only the heal segment gets past 55, because the health-2 loop stops at 22 and the
		// unhealed health-1 loop stops at 44. This is where full health returns.
		if(index > 55){
			index = 0;
			health = 2;
			heal = false;
		}
		
		// The intact loop runs frames 0 to 22, holding 30 frames at 6 and 17.
		if(health == 2){
			
			if(index > 22){
				index = 0;
			}
			
			
			if( Mathf.FloorToInt(index) == 6 ) {

				pauseFrames = 30;
			}
			if( Mathf.FloorToInt(index) == 17 ){
				pauseFrames = 30;
			}
			

			
		}
		if(health ==1){
			if(heal == false) {
				if(index > 44){
					index = 33;
				}
			}else {
				// True only on the update whose step crosses into frame 45. With a step of 0.8,
				// going from 44.5 to 45.3 calls OnWallHeal, and the next update at 46.1 does not.
				if(Mathf.FloorToInt(index) ==45 && Mathf.FloorToInt(index - Time.smoothDeltaTime * framesPerSecond) < 45){
					manager.OnWallHeal();
				}
			}
			
			
			if( Mathf.FloorToInt(index) == 36 ){
				pauseFrames = 20;
			}
			
		}		

		
		
		Vector2 size = new Vector2 (1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
		
		// split into horizontal and vertical index
		var uIndex = Mathf.FloorToInt(Mathf.FloorToInt(index) % uvAnimationTileX);
		// Example: index 12 gives u 2, v 2 and an offset of (0.4, 0.8 - 0.4 = 0.4).
		var vIndex = Mathf.FloorToInt(Mathf.FloorToInt(index) / uvAnimationTileX);
		
		// build offset
		// v coordinate is the bottom of the image in opengl so we need to invert.
		Vector2 offset = new Vector2 (uIndex * size.x, (1.0f - size.y) - vIndex * size.y);
		renderer.material.SetTextureOffset ("_MainTex", offset);
		renderer.material.SetTextureScale  ("_MainTex", size);
	}
	public void OnHit() {
		health--;
		pauseFrames = 0;
		if(health ==1){
			index = 23;
			heal = false;
			HealingCounter = 0;
			allowHeal = true;
			DustEffectAnim.Play();
		}
		if(health == 0){
			
			manager.getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);
			DestroyEffectAnim.Play();

			
			Destroy(DustEffectAnim.gameObject);
				
			Destroy(this.gameObject);
		}
	}
}
