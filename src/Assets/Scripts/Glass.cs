/*
 * Implements a glass tile with up to three hit points that weakens one step per hit. Start applies
 * the starting health, which sets the tile's material and writes a matching item code into the
 * level map at its column and row. It then spawns up to three effect animations, hidden and
 * paused, at the tile's position. Each onHit plays the effect for the current health, lowers
 * health by one, and at zero clears the map cell and destroys the tile.
 */
using UnityEngine;

public class Glass : MonoBehaviour {

    private GameManager manager;
    public int health;
    public int column;
    public int row;
    public GameObject effect;
    public Material ChainedGlassMaterial;
    public Material HardGlassMaterial;
    public Material SoftGlassMaterial;
    public GameObject ChainBreakEffectPrefab;
    public GameObject HardGlassHitEffectPrefab;
    public GameObject GlassDestroyEffectPrefab;
    UVAnimation ChainBreakAnimation;
    UVAnimation HardGlassAnimation;
    UVAnimation DestroyAnimation;

    void Awake()
    {
        manager = GameManager.getInstance();
    }
    
    void Start()
    {
        SetHealth(health);

        // Effects sit at the tile's x and y but at a fixed depth of 0.8.
        var p = new Vector3(transform.position.x, transform.position.y, 0.8f);

        if(ChainBreakEffectPrefab)
        {
            var effectObject = Instantiate(ChainBreakEffectPrefab, p, Quaternion.identity) as GameObject;
            // Spawned hidden and paused so each effect waits until onHit calls Play.
            effectObject.renderer.enabled = false;
            ChainBreakAnimation = effectObject.GetComponent<UVAnimation>();
            ChainBreakAnimation.Paused = true;
        }
        if(HardGlassHitEffectPrefab)
        {
            var effectObject = Instantiate(HardGlassHitEffectPrefab, p, Quaternion.identity) as GameObject;
            effectObject.renderer.enabled = false;
            HardGlassAnimation = effectObject.GetComponent<UVAnimation>();
            HardGlassAnimation.Paused = true;
        }
        if(GlassDestroyEffectPrefab)
        {
            var effectObject = Instantiate(GlassDestroyEffectPrefab, p, Quaternion.identity) as GameObject;
            effectObject.renderer.enabled = false;
            DestroyAnimation = effectObject.GetComponent<UVAnimation>();
            DestroyAnimation.Paused = true;
        }
    }
    
    public void onHit()
    {
        // The effect is chosen by health before it drops: at health 3 the chain-break effect plays
        // and health becomes 2.
        if(health == 3)
        {
            ChainBreakAnimation.Play();
        }
        else if(health == 2)
        {
            HardGlassAnimation.Play();
        }
        else if(health == 1)
        {
            DestroyAnimation.Play();
        }
        SetHealth(health-1);
        // The map cell is cleared before destruction so the level stops treating it as glass.
        if(health == 0)
        {
            manager.getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);
            Destroy(this.gameObject);
        }
    }

    private void SetHealth(int newHealth)
    {
        health = newHealth;
        
        // Health outside 1 to 3 leaves both material and map code unchanged.
        if(health == 3)
        {
            gameObject.renderer.material = ChainedGlassMaterial;
            manager.getLevel().setLevelMapItemAtLocation(column, row, 12);
        }
        else if(health == 2)
        {
            gameObject.renderer.material = HardGlassMaterial;
            manager.getLevel().setLevelMapItemAtLocation(column, row, 11);
        }
        else if(health == 1)
        {
            gameObject.renderer.material = SoftGlassMaterial;
            manager.getLevel().setLevelMapItemAtLocation(column, row, 10);
        }
    }
}
