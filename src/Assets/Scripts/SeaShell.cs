/*
 * A stationary obstacle takes three hits and shows damage by picking a sprite-sheet cell from its
 * remaining health; on start it wears a random one of Materials. Each OnHit lowers health and
 * refreshes the frame, then spawns HitEffect, or at zero spawns DestroyEffect, marks the level-map
 * cell as Nothing and destroys itself.
 */
using UnityEngine;

public class SeaShell : MonoBehaviour {

    public Material[] Materials;
    public GameObject HitEffect;
    public GameObject DestroyEffect;
    
    public int column;
    public int row;
    public int health = 3;

    public float uvAnimationTileX = 1.0f;
    public float uvAnimationTileY = 1.0f;
	// Use this for initialization
	void Start () {
        renderer.material = Materials[Random.Range(0, Materials.Length)];
        UpdateMaterial();        
	}

    public void OnHit(){
        health--;
        UpdateMaterial();

        if(health <= 0){
            Instantiate(DestroyEffect, new Vector3(column, row, 0.8f), Quaternion.identity);
            GameManager.getInstance().getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);
            
            Destroy(this.gameObject);
        }else{
            Instantiate(HitEffect, new Vector3(column, row, 0.8f), Quaternion.identity);
        }
    }

    private void UpdateMaterial(){
        // Frame is damage taken: health 3 gives frame 0, 2 gives 1, 1 gives 2.
        int IdleFrame = 3 - health;

        Vector2 size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        int uIndex = Mathf.FloorToInt(Mathf.FloorToInt(IdleFrame) % uvAnimationTileX);
        int vIndex = Mathf.FloorToInt(Mathf.FloorToInt(IdleFrame) / uvAnimationTileX);
        Vector2 texOffset = new Vector2(uIndex * size.x, 1.0f - size.y - (vIndex * size.y));
        
        renderer.material.SetTextureOffset("_MainTex", texOffset);
        renderer.material.SetTextureScale("_MainTex", size);
    }
}
