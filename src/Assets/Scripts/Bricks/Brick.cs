/*
 * A brick with hit points that changes its material as health falls and plays a one-shot effect
 * for each stage. Start spawns each assigned effect prefab at the brick's position, with z fixed
 * at 0.8, inactive and paused, and keeps its UVAnimation. onHit later plays the matching one. At
 * zero health the brick clears its cell in the level map through the GameManager singleton and
 * destroys itself.
 */
using UnityEngine;

public class Brick : MonoBehaviour {

	//materials to use on health loss
	public Material BrokenMat;
	public Material WallMat;
	public Material ChainedWalMat;

	public string color = string.Empty;
	//game coordinates
	//decreased on hit
	//as a result of decresed value material is changed
	//		1 - broken
	//		2 - wall
	//      3 - chained wall
	public int health;
	/// <summary>
	/// Grid cell of the brick, passed as column then row to setLevelMapItemAtLocation when health
	/// reaches zero.
	/// </summary>
	public int column;
	public int row;

	//Hit effects
	public GameObject FirstHitEffect;
	public GameObject SecondHitEffect;
	public GameObject ThirdHitEffect;
	public GameObject DestroyEffect;

	//needed to do animation
	UVAnimation FirstHitAnimation;
	UVAnimation SecondHitAnimation;
	UVAnimation ThirdHitAnimation;
	UVAnimation DestroyEffectAnimation;



	// Use this for initialization
	void Start () {
		//instantiate effects 
		Vector3 spawnPosition = new Vector3(transform.position.x,transform.position.y,0.8f);
		// Each effect is optional: an unassigned prefab leaves its animation null, and onHit
		// checks for that before playing.
		if(FirstHitEffect) {
			GameObject _containerFirstHitEffect = Instantiate(FirstHitEffect,spawnPosition,Quaternion.identity) as GameObject;
			_containerFirstHitEffect.SetActive (false);

			FirstHitAnimation = _containerFirstHitEffect.GetComponent<UVAnimation> ();
			FirstHitAnimation.Paused = true;
		}
		if(SecondHitEffect) {
			GameObject _containerSecondHitEffect = Instantiate(SecondHitEffect,spawnPosition,Quaternion.identity) as GameObject;
			_containerSecondHitEffect.SetActive (false);

			SecondHitAnimation = _containerSecondHitEffect.GetComponent<UVAnimation> ();
			SecondHitAnimation.Paused = true;
		}
		if(ThirdHitEffect) {
			GameObject _containerThirdHitEffect = Instantiate(ThirdHitEffect,spawnPosition,Quaternion.identity) as GameObject;
			_containerThirdHitEffect.SetActive (false);

			ThirdHitAnimation = _containerThirdHitEffect.GetComponent<UVAnimation> ();
			ThirdHitAnimation.Paused = true;
		}
		if(DestroyEffect) {
			GameObject _containerDestroyEffectAnimation = Instantiate(DestroyEffect,spawnPosition,Quaternion.identity) as GameObject;
			_containerDestroyEffectAnimation.SetActive (false);

			DestroyEffectAnimation = _containerDestroyEffectAnimation.GetComponent<UVAnimation> ();
			DestroyEffectAnimation.Paused = true;
		}
	}

	public void onHit()
	{
		// Health drops before the checks, so the new value picks the stage: a brick at 4 falls to
		// 3 and gets the chained wall material with the first-hit effect.
		health--;
		if(health == 1) {
				gameObject.renderer.material = BrokenMat;
				if(ThirdHitAnimation) {
					ThirdHitAnimation.Play();
				}
		}
		else if(health == 2) {
				gameObject.renderer.material = WallMat;
				if(SecondHitAnimation) {
					SecondHitAnimation.Play();
				}
		}
		else if(health == 3) {
			gameObject.renderer.material = ChainedWalMat;
			if(FirstHitAnimation) {
				FirstHitAnimation.Play();
			}
		}
		

		// Reached only when health was 1 before this hit. The effect objects were spawned without
		// a parent, so destroying the brick leaves them in place.
		if(health == 0) {
			if(DestroyEffectAnimation) {
				DestroyEffectAnimation.Play();
			}
			GameManager.getInstance().getLevel().setLevelMapItemAtLocation(column,row,(int)LevelMap.MapItemsType.Nothing);
			Destroy(gameObject);
		}
	}
}
