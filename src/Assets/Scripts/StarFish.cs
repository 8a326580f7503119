/*
 * A board piece periodically leaps to a random fruit cell, leaving a one-health coral in the cell
 * it left. Start sets the jump timer from level difficulty and schedules JumpAround and
 * RotateAround; Jump rewrites the level map and hands the flight to MoveToPosition, which scales
 * the star up and back down to suggest an arc, hits the target fruit during flight and calls
 * onFruitReady on landing. onHit lowers health, or zeroes it when jug is set, and the texture
 * frame follows remaining health.
 */
using UnityEngine;
using System.Collections;

public class StarFish : MonoBehaviour {

    private GameManager manager;

    public GameObject HitEffect;
    public GameObject CoralPrefab;

    public AudioClip JumpSound;

    public int column;
    public int row;

    private float distance, xMoveSize, yMoveSize;

    private bool IsMoving;
    //Speed of the StarFish
    private float moveSpeed = 100f;

    public int health = 3;

    private float JumpDelay = 8f;

    // Uv
    public float uvAnimationTileX = 3;
    public float uvAnimationTileY = 1;


    void Awake(){
        manager = GameManager.getInstance();
    }

	// Use this for initialization
    void Start () {
        UpdateTexture();

        // Lower difficulty means slower jumping: difficulty 3 gives 10 − 3 + 8 = 15 seconds.
        JumpDelay = 10 - manager.getLevel().getDifficulty() + JumpDelay;
        // The first jump comes after a random 15–20 s in that example, then every JumpDelay
        // seconds.
        InvokeRepeating ("JumpAround", Random.Range(JumpDelay, JumpDelay + 5), JumpDelay);
        InvokeRepeating ("RotateAround", 10, 10f);
	}

    private void RotateAround(){
        if(manager.GameStatus != GameManager.GameStatusList.Ready || !manager.allowMove) return;
        if(!IsMoving){
            StartCoroutine(RotateEffect());
        }
    }

    /// <summary>
    /// Five wiggle bursts, each in a random direction at one degree per frame; the bound is redrawn
    /// at each check, so a burst lasts between 10 and 29 frames.
    /// </summary>
    private IEnumerator RotateEffect(){
        for(int j = 0; j < 5; j++){
            int direction = 1;
            if(Random.Range(0, 2) == 1){
                direction = -1;
            }

            for(int i = 0; i < Random.Range(10, 30); i++){
                transform.Rotate(new Vector3(0, 0, 1 * direction));
                yield return null;
            }
        }
        yield return null;
    }


    private void JumpAround(){
        if(manager.GameStatus != GameManager.GameStatusList.Ready || !manager.allowMove) return;
        Fruit RandomFruit = manager.getLevel().getRandomFruit(true, true);

        // Even with a target, only one scheduled call in two jumps, and never mid-flight.
        if(RandomFruit != null && Random.Range(0, 2) == 1 && !IsMoving){
            Jump(RandomFruit);
        }
    }

    public void Jump(Fruit randomFruit){
        manager.PlaySound(JumpSound, 0.8f);

        IsMoving = true;


        // The coral is built at the old cell before column and row are overwritten with the
        // target.
        GameObject tempCoral = (GameObject)Instantiate(CoralPrefab, new Vector3(column, row, 0.6f), Quaternion.identity);

        Coral coralItem = tempCoral.GetComponent<Coral>();

        coralItem.column = column;
        coralItem.row = row;
        coralItem.health = 1;
        coralItem.UpdateTexture();

        manager.getLevel().setGameObjectLocation(column, row, tempCoral);
        manager.getLevel().setLevelMapItemAtLocation(column, row, 65);
        column = randomFruit.column;
        row = randomFruit.row;




        // With moveSpeed 100 each axis covers its distance in about 0.5 s: a 3-cell gap gives 0.06
        // × 100 = 6 cells per second.
        xMoveSize = Mathf.Abs(transform.position.x - column) / 50;
        yMoveSize = Mathf.Abs(transform.position.y - row) / 50;


        // Full flight length at the start, used as the scaling reference in MoveToPosition.
        distance = Mathf.Abs(Vector3.Distance(transform.position, new Vector3(column, row, 0.64f)));
        

        manager.getLevel().setLevelMapItemAtLocation(column, row, 66);

        manager.getLevel().setGameObjectLocation(column, row, this.gameObject);

        StartCoroutine(MoveToPosition(randomFruit));
    }

    private IEnumerator MoveToPosition(Fruit fruit){
        while(transform.position.x != column || transform.position.y != row){
            Vector3 newPosition = new Vector3(transform.position.x, transform.position.y, 0.64f);


            if(transform.position.x < column){
                newPosition.x += moveSpeed * Time.deltaTime * xMoveSize;
                if(newPosition.x > column) newPosition.x = column;
            }else if(transform.position.x > column){
                newPosition.x -= moveSpeed * Time.deltaTime * xMoveSize;
                if(newPosition.x < column) newPosition.x = column;
            }

            if(transform.position.y < row){
                newPosition.y += moveSpeed * Time.deltaTime * yMoveSize;
                if(newPosition.y > row) newPosition.y = row;
            }else if(transform.position.y > row){
                newPosition.y -= moveSpeed * Time.deltaTime * yMoveSize;
                if(newPosition.y < row) newPosition.y = row;
            }
            transform.position = newPosition;

            float newDistance = Vector3.Distance(transform.position, new Vector3(column, row, 0.64f));
            

            Vector3 LocalScale = transform.localScale;


            // Scale is 1 at take-off (newDistance equals distance) and at landing, peaking at
            // distance/2 + 1 midway; a 4-unit jump peaks at 3.
            LocalScale.x = LocalScale.y = distance / 2 - Mathf.Abs(distance / 2 - newDistance) + 1;

            transform.localScale = LocalScale;

            // The fruit is hit every frame of the flight for as long as its object is still
            // active.
            if(fruit && fruit.gameObject && fruit.gameObject.activeSelf){
                fruit.HitFruit(fruit, 0);
            }

            yield return null;
        }
        IsMoving = false;

        // Notifies the manager after landing, once IsMoving is already false.
        manager.onFruitReady();
        yield return null;
    }

    public void onHit(bool jug = false) {
        if (jug) {
            // jug destroys the star in one call regardless of remaining health.
            health = 0;
        }
        else {
            health--;
        }

        Instantiate(HitEffect, new Vector3(column, row, 0.8f), Quaternion.identity);

        // Destruction requires health to land exactly on zero; the cell is marked Nothing in the
        // level map first.
        if(health == 0){
            //Update Item
            manager.getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);

            Destroy(this.gameObject);
        }else{
            UpdateTexture();
        }
    }

    /// <summary>
    /// Frame 3 − health on the 3×1 sheet: health 3, 2, 1 give u offsets 0, 1/3 and 2/3.
    /// </summary>
    public void UpdateTexture(){
        Vector2 size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        
        int uIndex = Mathf.FloorToInt(Mathf.FloorToInt(3 - health) % uvAnimationTileX);
        int vIndex = Mathf.FloorToInt(Mathf.FloorToInt(3 - health) / uvAnimationTileX);
        Vector2 texOffset = new Vector2(uIndex * size.x, 1.0f - size.y - (vIndex * size.y));
        
        renderer.material.SetTextureOffset("_MainTex", texOffset);
        renderer.material.SetTextureScale("_MainTex", size);
    }
}
