/*
 * Keeps pools of inactive fruit, effect and score-text objects so they can be reused instead of
 * created and destroyed each time. Callers take an object through a get method. That method
 * removes a matching pooled instance, or instantiates a prefab when none matches. Callers hand the
 * object back through a cache method, which deactivates it and stores it in the list for its kind.
 * UVAnimation calls cacheEffect when a non-looping effect marked Cached finishes. The single
 * instance is reached through getInstance; the lists are built in Start, so get and cache calls
 * made before this object's Start run on null lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoolManager : MonoBehaviour {
	
	#region Private Fields
	/// <summary>
	/// Private and not serialized, so the Inspector cannot change it; while false, Start creates
	/// nothing ahead of time and each pool fills only from cache calls.
	/// </summary>
	private bool EnableCaching = false;
	/// <summary>
	/// Set by Awake, or by getInstance when that runs first.
	/// </summary>
	private static PoolManager instance = null;	
	
	#endregion
	
	#region Public Fields
	/// <summary>
	/// Indexed in step with tags: PopEffectsPrefab[j] is the pop for tags[j]. Start and
	/// getPopEffect read indices 0 to 5, so six entries are needed.
	/// </summary>
	public GameObject[] PopEffectsPrefab;
	/// <summary>
	/// getFruit chooses among these by each prefab's GameObject tag, and both it and Start read
	/// indices 0 to 5.
	/// </summary>
	public GameObject[] FruitPrefabs;
	public GameObject GlassShatterEffectPrefab;
	public GameObject GlassExplosionEffectPrefab;	
	public GameObject JugExplosionEffectPrefab;	
	public GameObject JugShatterEffectPrefab;
	public GameObject ScoreTextPrefab;
	#endregion
	
	
	#region Effects
	
	/// <summary>
	/// Inactive fruits of every color share one list; getFruit scans it for a matching tag.
	/// </summary>
	private List<Fruit> fruits;
	private List<UVAnimation> PopEffects;
	private List<UVAnimation> GlassShatterEffects;	
	private List<UVAnimation> GlassExplosionEffects;	
	private List<UVAnimation> JugExplosionEffects;	
	private List<UVAnimation> JugShatterEffects;	
	private List<ScoreText> ScoreTextEffects;
	
	/// <summary>
	/// Color keys stored in UVAnimation.reference and FruitTagMaterial.tag; position j pairs with
	/// PopEffectsPrefab[j].
	/// </summary>
	private string[] tags = new string[] {
		"blue",
		"green",
		"red",	
		"orange",
		"white",
		"yellow"
	};		
	#endregion
	
	#region Caching Pool
	
	/// <summary>
	/// The newest PoolManager wins: an earlier one has its component destroyed, not its GameObject,
	/// and the static reference moves here.
	/// </summary>
	private void Awake() {
		if(instance != null)
			Destroy(instance);

        instance = this;

	}
	
	// Use this for initialization
	void Start () {
		
		//Init list values
        fruits = new List<Fruit>();
        PopEffects = new List<UVAnimation>();
        GlassShatterEffects = new List<UVAnimation>();
        GlassExplosionEffects = new List<UVAnimation>();
        JugExplosionEffects = new List<UVAnimation>();
        JugShatterEffects = new List<UVAnimation>();
        ScoreTextEffects = new List<ScoreText>();
		//Cache it pop effects and fruits
		if(EnableCaching) {
			// 50 rounds of six prefabs, so 300 fruits are created and pooled when caching is
			// enabled.
			for(int i = 0; i < 50; i++) {
				for(int j = 0; j < 6; j++) {
					GameObject newFruit = (GameObject) Instantiate(FruitPrefabs[j], transform.position, Quaternion.identity);
					Fruit currFruit = newFruit.GetComponent<Fruit>();
					cacheFruit(currFruit);
				}
			}
			
			// 40 × 6 = 240 pop effects, each given its color so getPopEffect can match it.
			for(int i = 0; i < 40; i ++) {
				for(int j = 0; j < 6; j++) {
					GameObject newPopEffect = (GameObject) Instantiate(PopEffectsPrefab[j], transform.position, Quaternion.identity);
					UVAnimation currPopEffect = newPopEffect.GetComponent<UVAnimation>();
					currPopEffect.reference = tags[j];
					currPopEffect.effectType = "pop";
					cacheEffect(currPopEffect);
				}
			}
			
			for(int i = 0; i < 30; i++) {
				GameObject newPopEffect = (GameObject) Instantiate(GlassShatterEffectPrefab, transform.position, Quaternion.identity);
				UVAnimation currPopEffect = newPopEffect.GetComponent<UVAnimation>();
				currPopEffect.effectType = "glass-shat";
				
				cacheEffect(currPopEffect);
			}
			
			// One prefab serves every color: FruitTagMaterial.tag and reference are set from
			// tags[j], giving 40 of each of the six colors.
			for(int i = 0; i < 40; i ++) {
				for(int j = 0; j < 6; j++) {
					GameObject newPopEffect = (GameObject) Instantiate(GlassExplosionEffectPrefab, transform.position, Quaternion.identity);
					UVAnimation currPopEffect = newPopEffect.GetComponent<UVAnimation>();
					FruitTagMaterial fruitTag = newPopEffect.GetComponent<FruitTagMaterial>();
					fruitTag.tag = tags[j];
					currPopEffect.reference = tags[j];
					currPopEffect.effectType = "glass-exp";
					cacheEffect(currPopEffect);
				}
			}

			// Same as the glass explosions, with 20 per color, 120 in all.
			for(int i = 0; i < 20; i ++) {
				for(int j = 0; j < 6; j++) {
					GameObject newPopEffect = (GameObject) Instantiate(JugExplosionEffectPrefab, transform.position, Quaternion.identity);
					UVAnimation currPopEffect = newPopEffect.GetComponent<UVAnimation>();
					FruitTagMaterial fruitTag = newPopEffect.GetComponent<FruitTagMaterial>();
					fruitTag.tag = tags[j];
					currPopEffect.reference = tags[j];
					currPopEffect.effectType = "jug-exp";
					cacheEffect(currPopEffect);
				}
			}
			
			for(int i = 0; i < 20; i++) {
				GameObject newPopEffect = (GameObject) Instantiate(JugShatterEffectPrefab, transform.position, Quaternion.identity);
				UVAnimation currPopEffect = newPopEffect.GetComponent<UVAnimation>();
				currPopEffect.effectType = "jug-shat";
				
				cacheEffect(currPopEffect);
			}	
		}
	}
	
	/// <summary>
	/// Null input is ignored. Bombs, cherries and vegetables are destroyed rather than pooled.
	/// Other fruits are hidden, deactivated and appended with no duplicate check, so caching one
	/// fruit twice puts it in the list twice.
	/// </summary>
	public void cacheFruit(Fruit fruit) {
        if (!fruit)
        {
			return;
        }

        if (fruit.isBomb() || fruit.isCherry() || fruit.IsVegetable) {
			Destroy(fruit.gameObject);
			return;
		}
			
		if(fruit.TimeBonusInstance) {
			Destroy(fruit.TimeBonusInstance);
		}
		
		fruit.isLanded = true;
		fruit.gameObject.SetActive(false);
		fruit.SetSelected(false);
		fruit.gameObject.renderer.enabled = false;
		
		// The board cell is cleared only if it still holds this same fruit by ID, so a fruit that
		// has since moved into that cell keeps its place.
		Fruit actualFruit = GameManager.getInstance().getLevel().getFruitAtLocation(fruit.column, fruit.row);
		if(actualFruit && actualFruit.ID == fruit.ID) {
             GameManager.getInstance()
                .getLevel().setFruitLocation(fruit.column, fruit.row, null);
		}
		
		fruits.Add(fruit);
	}
	
	/// <summary>
	/// Removes and returns the first pooled fruit whose tag matches, after resetting its gameplay
	/// flags, placing it at (0, 0, 1), scaling it to 1.05 and calling Init. SetActive is not called
	/// here, so a pooled fruit comes back still inactive from cacheFruit.
	/// </summary>
	public Fruit getFruit(string tag) {
		for(int i = 0; i < fruits.Count; i++) {
			Fruit fruit = fruits[i];
			// A pooled fruit whose GameObject has been destroyed compares false through Unity's
			// equality and is skipped, staying in the list.
			if(fruit.tag == tag && fruit.gameObject) {
				fruits.RemoveAt(i);
				fruit.powerUp = 0;
				fruit.destroyed = false;
				fruit.isLanded = false;
				fruit.hintActive = false;
				fruit.TimeBonus = false;
				fruit.IsVegetable = false;
				fruit.SwapMode = false;
				fruit.accelerator = 0f;
				fruit.BonusPowerUp = 0;
				fruit.accelerator = 0f;
				fruit.transform.position = new Vector3(0, 0, 1f);
				fruit.transform.localScale = new Vector3(1.05f, 1.05f, 1.05f);				
				fruit.renderer.enabled = true;
				fruit.Init();
				return fruit;
			}
		}
		// With no pooled match, the prefab with the same tag is instantiated, defaulting to
		// FruitPrefabs[0] when none matches; the new fruit gets none of the resets above.
		GameObject newFruit = FruitPrefabs[0];
		for(int i = 0; i < 6; i++) {			
			if(FruitPrefabs[i].tag == tag) {
				newFruit = FruitPrefabs[i];
			}
		}
		GameObject newInstance = (GameObject)Instantiate(newFruit, transform.position, Quaternion.identity);
		return newInstance.GetComponent<Fruit>();
	}
	
	/// <summary>
	/// Null is ignored. The effect is deactivated first, then filed by effectType; an unknown type
	/// is left inactive and kept in no list.
	/// </summary>
	public void cacheEffect(UVAnimation effect) {
		if(!effect) 
			return;

        effect.gameObject.SetActive(false);
		
		if(effect.effectType == "pop") {
			PopEffects.Add(effect);
		}
		else if(effect.effectType == "glass-shat") {
			GlassShatterEffects.Add(effect);
		}
		else if(effect.effectType == "glass-exp") {
			GlassExplosionEffects.Add(effect);
		}
		else if(effect.effectType == "jug-exp") {
			JugExplosionEffects.Add(effect);
		}
		else if(effect.effectType == "jug-shat") {
			JugShatterEffects.Add(effect);
		}
	}
	
	/// <summary>
	/// Pooled effects come back inactive; UVAnimation.Play reactivates them and restarts the frame
	/// counter.
	/// </summary>
	public UVAnimation getPopEffect(string tag) {
		
		for(int i = 0; i < PopEffects.Count; i++) {
			if(PopEffects[i].reference == tag) {
			    
				UVAnimation effect = PopEffects[i];
				PopEffects.RemoveAt(i);
				return effect;
			}
		}
		
		// The fallback picks the prefab whose position in tags matches. An unknown color gets
		// PopEffectsPrefab[0] but still has its reference set to the requested tag, so on return
		// it pools under that tag.
		GameObject newPop = PopEffectsPrefab[0];
		
		for(int i = 0; i < 6; i++) {
			if(tags[i] == tag) {
				newPop = PopEffectsPrefab[i];
			}
		}
		
		GameObject newInstance = (GameObject)Instantiate(newPop, transform.position, Quaternion.identity);
		UVAnimation currPopEffect = newInstance.GetComponent<UVAnimation>();			
		currPopEffect.reference = tag;
		currPopEffect.effectType = "pop";
		return currPopEffect;
	}
	
	/// <summary>
	/// Shatter effects carry no color, so the oldest pooled one is taken from the front.
	/// </summary>
	public UVAnimation getGlassShatterEffect() {
		if(GlassShatterEffects.Count > 0) {
			UVAnimation effect = GlassShatterEffects[0];
			GlassShatterEffects.RemoveAt(0);
			return effect;
		}
		
		
		GameObject newInstance = (GameObject)Instantiate(GlassShatterEffectPrefab, transform.position, Quaternion.identity);
		UVAnimation currEffect = newInstance.GetComponent<UVAnimation>();
		
		// tag here is this PoolManager's own GameObject tag, since the method has no parameter of
		// that name.
		currEffect.reference = tag;
		currEffect.effectType = "glass-shat";
		return currEffect;
	}
	
	/// <summary>
	/// Linear search for a pooled explosion of the requested color; a new one gets the color on
	/// both FruitTagMaterial and reference so it can be matched when pooled again.
	/// </summary>
	public UVAnimation getGlassExplosionEffect(string tag) {
		
		for(int i = 0; i < GlassExplosionEffects.Count; i++) {
			UVAnimation effect = GlassExplosionEffects[i];
			if(effect.reference == tag) {
				GlassExplosionEffects.RemoveAt(i);
				return effect;
			}
		}
		
		GameObject newInstance = (GameObject)Instantiate(GlassExplosionEffectPrefab, transform.position, Quaternion.identity);
		FruitTagMaterial fruitTag = newInstance.GetComponent<FruitTagMaterial>();
		
		fruitTag.tag = tag;
		UVAnimation currEffect = newInstance.GetComponent<UVAnimation>();
		
		currEffect.reference = tag;
		currEffect.effectType = "glass-exp";
		return currEffect;
	}

	public UVAnimation getJugExplosionEffect(string tag) {
		
		for(int i = 0; i < JugExplosionEffects.Count; i++) {
			UVAnimation effect = JugExplosionEffects[i];
			if(effect.reference == tag) {
				JugExplosionEffects.RemoveAt(i);
				return effect;
			}
		}
		
		GameObject newInstance = (GameObject)Instantiate(JugExplosionEffectPrefab, transform.position, Quaternion.identity);
		UVAnimation currEffect = newInstance.GetComponent<UVAnimation>();
		
		currEffect.reference = tag;
		currEffect.effectType = "jug-exp";
		FruitTagMaterial fruitTag = newInstance.GetComponent<FruitTagMaterial>();
		
		fruitTag.tag = tag;
		return currEffect;
	}
	
	public UVAnimation getJugShatterEffect() {
		if(JugShatterEffects.Count > 0) {
			UVAnimation effect = JugShatterEffects[0];
			JugShatterEffects.RemoveAt(0);
			return effect;
		}
		
		
		GameObject newInstance = (GameObject)Instantiate(JugShatterEffectPrefab, transform.position, Quaternion.identity);
		UVAnimation currEffect = newInstance.GetComponent<UVAnimation>();
		
		currEffect.reference = tag;
		currEffect.effectType = "jug-shat";
		return currEffect;
	}
	
	/// <summary>
	/// Unlike effects, a pooled score text is reactivated here; a new instance takes the prefab's
	/// active state.
	/// </summary>
	public ScoreText getScoreText() {
		if(ScoreTextEffects.Count > 0) {
			ScoreText scoreText = ScoreTextEffects[0];
			ScoreTextEffects.RemoveAt(0);
			scoreText.gameObject.SetActive(true);
			return scoreText;
		}
			
		GameObject newScoreText = (GameObject)Instantiate(ScoreTextPrefab, transform.position, Quaternion.identity);
		return newScoreText.GetComponent<ScoreText>();
	}
	
	/// <summary>
	/// No null check: passing null throws on the first line.
	/// </summary>
	public void CacheScoreText(ScoreText scoreText) {
		scoreText.gameObject.SetActive(false);
		ScoreTextEffects.Add(scoreText);
	}
	
	public static PoolManager getInstance() {
		if(instance == null) {
			// Lazy lookup for callers that run before Awake; it needs an object tagged
			// GameController that holds this component.
			instance = GameObject.FindGameObjectWithTag("GameController").GetComponent<PoolManager>();
		}
		return instance;
	}
	#endregion
}
