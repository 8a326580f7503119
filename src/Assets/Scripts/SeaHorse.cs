/*
 * A grid enemy relocates every 8 to 11 seconds to a random fruit cell anywhere on the board; it
 * rocks gently, grows to full size, and may leave a small sea horse behind. Start registers it in
 * the ghost map and runs two coroutines: FloatSeaHorse for rocking and growth, and MoveAround for
 * relocation, which waits on isMoving while MoveToPosition glides the transform. Update grants
 * AllowBreed once both the fish's own counter and the shared static LastBreedingTime are older
 * than BreedDelay. OnHit is ignored mid-move; otherwise it leaves a bubble and a destroy effect,
 * frees the ghost cell and destroys the object.
 */
using UnityEngine;
using System.Collections;

public class SeaHorse : MonoBehaviour {
    private GameManager manager;

    public GameObject Bubble;

    public Material LeftSideMaterial;
    public Material RightSideMaterial;
    public GameObject SeaHorsePrefab;
    public GameObject DestroyEffect;

    public AudioClip HitSound;
    
    public int column;
    public int row;

    /// <summary>
    /// Cell the sea horse left on its last move; the newborn is placed there.
    /// </summary>
    private int lastPosX = -1, lastPosY = -1;
    public int health = 1;
    private bool isMoving, destroyed;

    //Speed of the SeaHorse
    private float moveSpeed = 2f;
    private float BreedDelay = 35f;
    /// <summary>
    /// Growth cap in FloatSeaHorse and the scale required before breeding.
    /// </summary>
    private float MaxSize = 2f;
    private float SmallSize = 0.5f;

    /// <summary>
    /// Shared by all sea horses, so breeding permission is granted to at most one of them per
    /// BreedDelay seconds.
    /// </summary>
    private static float LastBreedingTime = 0;
    /// <summary>
    /// Seconds since this sea horse started, counted even while the game is not Ready.
    /// </summary>
    private float counter = 0;
    private bool AllowBreed = false;
 
    void Awake(){
        manager = GameManager.getInstance();
    }

    // Use this for initialization
    void Start () {
        manager.getLevel().setGhostLocation(column, row, this.gameObject);
        StartCoroutine(FloatSeaHorse());

        StartCoroutine(MoveAround());
	}

    private IEnumerator MoveAround(){
        // The integer Random.Range waits 8 to 11 whole seconds before the first move.
        yield return new WaitForSeconds(Random.Range(8, 12));
        while(!destroyed){
            // When busy or not Ready, it retries on the next frame.
            if(!isMoving && manager.GameStatus == GameManager.GameStatusList.Ready){
                //Find a fruit at random
                Fruit RandomFruit = manager.getLevel().getRandomFruit(false, true);
                if(RandomFruit){
                    //Update the level map for new position
                    manager.getLevel().setGhostLocation(column, row, null);

                    lastPosX = column;
                    lastPosY = row;

                    column = RandomFruit.column;
                    row = RandomFruit.row;

                    manager.getLevel().setGhostLocation(column, row, this.gameObject);

                    // Breeding needs full size; if it is still growing, AllowBreed stays set and
                    // is tried on a later move.
                    if(AllowBreed){
                        if(transform.localScale.x >= MaxSize){
                            GameObject TempHorse = (GameObject)Instantiate(SeaHorsePrefab, new Vector3(lastPosX, lastPosY, 0.6f), Quaternion.identity);
                            TempHorse.transform.localScale = new Vector3(SmallSize, SmallSize, 1);
                            SeaHorse newSeaHorse = TempHorse.GetComponent<SeaHorse>();
                            // Set right after Instantiate, before the newborn's Start runs, so it
                            // registers itself at the vacated cell.
                            newSeaHorse.column = lastPosX;
                            newSeaHorse.row = lastPosY;
                            AllowBreed = false;
                            manager.CheckGameOver();
                        }
                    }
                    // Facing follows horizontal direction; a purely vertical move keeps the
                    // current material.
                    if(column > lastPosX){
                        renderer.material = RightSideMaterial;
                    }else if(column < lastPosX){
                        renderer.material = LeftSideMaterial;
                    }

                    //Move to new position
                    isMoving = true;
                    StartCoroutine(MoveToPosition());
                    // Blocks this loop until MoveToPosition clears isMoving.
                    while(isMoving){
                        yield return null;
                    }

                    yield return new WaitForSeconds(Random.Range(8, 12));
                }
            }
            yield return null;
        }
        yield return null;
    }
    
    /// <summary>
    /// Rotates 0.1° per frame while Ready and reverses when the quaternion's z component passes
    /// ±0.1, roughly ±11.5°. Growth is not gated: +0.01 every 0.1 s up to MaxSize, so 0.5 to 2
    /// takes at least 15 s.
    /// </summary>
    private IEnumerator FloatSeaHorse(){
        float direction = 0.1f;
        while(!destroyed){
            if(manager.GameStatus == GameManager.GameStatusList.Ready){
                transform.Rotate(new Vector3(0, 0, direction));

                if(transform.rotation.z > 0.1f){
                    direction = -direction;
                    transform.Rotate(new Vector3(0, 0, direction));
                }else if(transform.rotation.z < -0.1f){
                    direction = -direction;
                    transform.Rotate(new Vector3(0, 0, direction));
                }
            }

            if(transform.localScale.x < MaxSize){
                transform.localScale = new Vector3( transform.localScale.x + 0.01f , transform.localScale.x + 0.01f, 1);

                yield return new WaitForSeconds(0.1f);
            }
            
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Per-axis speed is scaled by that axis's starting distance, so both axes arrive together
    /// after about 1/moveSpeed = 0.5 s; moving 4 cells across and 2 up runs at 8 and 4 units per
    /// second. Clamping makes the exact-equality loop test reachable.
    /// </summary>
    private IEnumerator MoveToPosition(){
        float xMoveSize = Mathf.Abs(transform.position.x - column);
        float yMoveSize = Mathf.Abs(transform.position.y - row);
        
        while(transform.position.x != column || transform.position.y != row){
            Vector3 newPosition = new Vector3(transform.position.x, transform.position.y, 0.5f);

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

            yield return null;
        }

        isMoving = false;
        yield return null;
    }

	// Update is called once per frame
	void Update () {
        counter += Time.deltaTime;
        if(manager.GameStatus != GameManager.GameStatusList.Ready || !manager.allowMove) return;
        // Permission needs both this sea horse's age and the shared breeding time to exceed
        // BreedDelay, then restarts the shared window.
        if(!AllowBreed && counter > BreedDelay && LastBreedingTime < Time.fixedTime - BreedDelay){
            AllowBreed = true;
            LastBreedingTime = Time.fixedTime;
        }
	}

    public void OnHit() {
        // A moving sea horse cannot be hit.
        if(isMoving) return;

        Instantiate(Bubble, transform.position, Quaternion.identity);

        Instantiate(DestroyEffect, transform.position, Quaternion.identity);
        
        manager.getLevel().setGhostLocation(column, row, null);
        
        Destroy(this.gameObject);
    }
}
