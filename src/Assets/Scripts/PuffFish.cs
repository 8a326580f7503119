/*
 * A grid enemy hops between neighbouring fruit cells, now and then puffs up, and animates by
 * moving the texture offset across a 7×4 sprite sheet. Start registers the fish in the level's
 * ghost map and schedules Swim every MovingDelay seconds. Swim either switches to the puffed state
 * or claims a free adjacent fruit cell and starts MoveToPosition, which glides the transform there
 * and may call Swim again. Update runs the frame sequences and the blink and puff timers only
 * while the game is Ready, but applies the UV offset every frame. OnHit only acts while puffed,
 * and the static LastBirthTime limits how often moving fish spawn new ones.
 */
using UnityEngine;
using System.Collections;

public class PuffFish : MonoBehaviour {

    public GameObject DestroyEffect;
    public AudioClip KillSound;
    public AudioClip PuffSound;
    public AudioClip PuffOutSound;

    /// <summary>
    /// Grid cell of the fish; MoveToPosition also uses these values directly as the world x/y
    /// target.
    /// </summary>
    public int column;
    public int row;

    public bool ChildStart = false;
    /// <summary>
    /// A big fish is drawn at scale 2.5 and survives its first hit by shrinking back to 1.5.
    /// </summary>
    public bool BigFish = false;

    private GameManager manager;
    /// <summary>
    /// Overwritten in Start from the prefab's x scale; the sign of the x scale later encodes facing
    /// direction.
    /// </summary>
    private float FishSize = 1.5f;
    private float moveSpeed = 1f;

    /// <summary>
    /// Cell the fish last left, so Swim avoids stepping straight back; -1 means no previous cell
    /// yet.
    /// </summary>
    private int lastPosX = -1;
    private int lastPosY = -1;

    private float BirthDelay = 85f;
    /// <summary>
    /// Shared by every puff fish; each Awake resets it to the current time, so creating any fish
    /// restarts the BirthDelay window.
    /// </summary>
    private static float LastBirthTime = 0; // the last time a spawn is recorded


    /// <summary>
    /// Used as the InvokeRepeating rate for Swim, in seconds.
    /// </summary>
    private int MovingDelay = 2;  //how long between each movement
    /// <summary>
    /// Seconds of swim or stay frames left before a blink sequence plays.
    /// </summary>
    private float BlinkDelay = 4f;


    /// <summary>
    /// Seconds the puffed state lasts; Swim sets it to 12 each time the fish puffs.
    /// </summary>
    private float PuffDelay = 18f;

    /// <summary>
    /// Counts down only while not puffed; Swim can start a puff once it reaches zero, then sets it
    /// back to 14.
    /// </summary>
    private float PuffIntervalTime = 14f;

    //Puff fish was puffed?
    private bool isMoving;
    private bool isPuffed;
    private bool isGrowing;


    // Uv
    private float index;
    public float framesPerSecond = 20f;

    // Animation Info
    private enum AnimationStatus : int {
        Normal = 0,
        Puff = 1,
        TransformPuff = 2,
        TransformNormal = 3
    }

    /// <summary>
    /// Fractional position inside the active frame sequence; it is floored to pick an array entry.
    /// </summary>
    private float AnimationIndex = 0;
    private AnimationStatus CurrentAnimation = AnimationStatus.Normal;

    /// <summary>
    /// Frame sequences are cell indices into the 7×4 sheet; the ping-pong ones end on their first
    /// frame so looping is seamless.
    /// </summary>
    private int[] NormalSwim = new int[] { 5, 6, 7, 8, 9, 8, 7, 6, 5 };
    private int[] NormalBlink = new int[] { 0, 1, 2, 3, 4, 3, 2, 1, 0 };

    private int[] TransformToPuff = new int[] { 10, 11, 12, 13, 14, 15, 16, 17 };
    private int[] TransformToNormal = new int[] { 17, 16, 15, 14, 13, 12, 11, 10 };

    private int[] PuffStay = new int[] { 23, 24, 25, 26, 27, 26, 25, 24, 23 };
    private int[] PuffBlink = new int[] { 18, 19, 20, 21, 22, 21, 20, 19, 18 };
    private float uvAnimationTileX = 7;
    private float uvAnimationTileY = 4;

    void Awake(){
        manager = GameManager.getInstance();

        // Resetting here means a freshly created fish cannot itself spawn another one for
        // BirthDelay seconds.
        LastBirthTime = Time.fixedTime;
    }
    // Use this for initialization
    void Start () {
        FishSize = this.transform.localScale.x;
        
        // ChildStart wins over BigFish; a child grows from 0.1 and keeps the prefab's FishSize for
        // later facing flips.
        if(ChildStart){
            this.transform.localScale = new Vector3(0.1f, 0.1f, 1);
            StartCoroutine(Grow());
        }else if(BigFish){
            FishSize = 2.5f;
            this.transform.localScale = new Vector3(FishSize, FishSize, 1);
        }

        // Speed rises with difficulty; for example difficulty 4 gives 1 + 4/4 = 2 units per
        // second.
        moveSpeed += manager.getLevel().getDifficulty() / 4;
        // Guards a speed of exactly zero, which would leave MoveToPosition stuck short of its
        // target.
        if(moveSpeed == 0){
            moveSpeed = 1.0f;
        }

        // The integer Random.Range gives a first delay of 0 to 4 seconds so fish do not all move
        // in step.
        InvokeRepeating("Swim", Random.Range(0, 5), MovingDelay);
        // Occupying the cell in the ghost map lets other movers see it as taken.
        manager.getLevel().setGhostLocation(column, row, this.gameObject);
    }



    /// <summary>
    /// Thirty steps of 0.1 s (about 3 s) scale the fish to 0.05·i, ending at 1.45; scaling is
    /// skipped while not Ready but the steps still elapse. isGrowing keeps Swim from moving it
    /// meanwhile.
    /// </summary>
    private IEnumerator Grow(){
        isGrowing = true;

        for(int i = 0; i < 30; i++){
            if(manager.GameStatus == GameManager.GameStatusList.Ready){
                this.transform.localScale = new Vector3(0.05f * i, 0.05f * i, 1);
            }
            yield return new WaitForSeconds(0.1f);

        }
        isGrowing = false;
        yield return null;
    }

    private void Swim(){
        // Swim is a no-op while puffed, growing, already gliding, or outside the Ready state.
        if(isPuffed || isGrowing || manager.GameStatus != GameManager.GameStatusList.Ready || isMoving) return;
        // A one-in-five roll (values 0–4) starts a puff, but only after PuffIntervalTime has run
        // out.
        if( (Random.Range(0, 5) == 2) && PuffIntervalTime <= 0){
            isPuffed = true;

            BlinkDelay = 4f;
            PuffDelay = 12f;
            CurrentAnimation = AnimationStatus.TransformPuff;
            PuffIntervalTime = 14f;

            manager.PlaySound(PuffSound, 1);

        }else{
            //Only move if a fruit at that location
            System.Collections.Generic.List<Fruit> AllFruits = new System.Collections.Generic.List<Fruit>();

            // Candidates are the four orthogonal neighbours holding a fruit that is not locked or
            // destroyed and has no ghost on it; the Unity object test also rejects destroyed
            // objects.
            Fruit TempFruit = manager.getLevel().getFruitAtLocation(column - 1, row);
            if(TempFruit && manager.getLevel().getGhostAtLocation(column - 1, row) == null && !TempFruit.isLocked() && !TempFruit.isDestroyed()) AllFruits.Add(TempFruit);
            
            TempFruit = manager.getLevel().getFruitAtLocation(column + 1, row);
            if(TempFruit && manager.getLevel().getGhostAtLocation(column + 1, row) == null && !TempFruit.isLocked() && !TempFruit.isDestroyed()) AllFruits.Add(TempFruit);
            
            TempFruit = manager.getLevel().getFruitAtLocation(column, row - 1);
            if(TempFruit && manager.getLevel().getGhostAtLocation(column, row - 1) == null && !TempFruit.isLocked() && !TempFruit.isDestroyed()) AllFruits.Add(TempFruit);
            
            TempFruit = manager.getLevel().getFruitAtLocation(column, row + 1);
            if(TempFruit && manager.getLevel().getGhostAtLocation(column, row + 1) == null && !TempFruit.isLocked() && !TempFruit.isDestroyed()) AllFruits.Add(TempFruit);

            //Randomize
            for (int i = 0; i < AllFruits.Count; i++) {
                Fruit tmp = AllFruits[i];
                int ri = Random.Range(i, AllFruits.Count);
                AllFruits[i] = AllFruits[ri];
                AllFruits[ri] = tmp;
            }

            for (int i = 0; i < AllFruits.Count; i++) {
                Fruit fruit = AllFruits[i];
                if(fruit){
                    // Skips the cell just left unless it is the only candidate: from (4,3) having
                    // come from (3,3), with candidates (3,3) and (5,3), only (5,3) is taken.
                    if((fruit.column != lastPosX || fruit.row != lastPosY) || AllFruits.Count == 1){
                        if(!fruit.isLocked() && !fruit.isDestroyed() && manager.getLevel().getGhostAtLocation(fruit.column, fruit.row) == null){
                            isMoving = true;

                            // The old cell is freed before the new one is claimed, so the fish
                            // never holds two cells.
                            manager.getLevel().setGhostLocation(column, row, null);

                            //Limit Spawn to avoid Lag
                            if(LastBirthTime < Time.fixedTime - BirthDelay){
                                manager.AddSprite("PuffFish", column, row, true);
                                LastBirthTime = Time.fixedTime;
                            }

                            lastPosX = column;
                            lastPosY = row;

                            column = fruit.column;
                            
                            row = fruit.row;
                            // The new cell is claimed at once, before the glide ends, so no other
                            // mover picks it meanwhile.
                            manager.getLevel().setGhostLocation(column, row, this.gameObject);

                            StartCoroutine(MoveToPosition());

                            // Only one move per call.
                            break;
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Each frame steps x and y toward (column, row) by moveSpeed·smoothDeltaTime, clamping so it
    /// never overshoots; both axes move together, giving a diagonal when both differ. The x
    /// direction sets facing: positive x scale when moving left, negative when moving right.
    /// </summary>
    private IEnumerator MoveToPosition(){
        bool hasChanged = true;

        while(hasChanged){
            float xPosition = transform.position.x;
            float yPosition = transform.position.y;
            float moveAmount = moveSpeed * Time.smoothDeltaTime;
            
            hasChanged = false;

            if(yPosition > row){
                yPosition -= moveAmount;
                if(yPosition < row) yPosition = row;

                hasChanged = true;
            }
            
            if(yPosition < row){
                yPosition += moveAmount;
                if(yPosition > row) yPosition = row;

                hasChanged = true;
            }

            if(xPosition > column){
                xPosition -= moveAmount;
                if(xPosition < column) xPosition = column;

                transform.localScale = new Vector3(FishSize, FishSize, 1);

                hasChanged = true;
            }

            if(xPosition < column){
                xPosition += moveAmount;
                if(xPosition > column) xPosition = column;

                transform.localScale = new Vector3(-FishSize, FishSize, 1);

                hasChanged = true;
            }
            if(hasChanged){
                transform.position = new Vector3(xPosition, yPosition, 0.6f);
            }else{
                hasChanged = false;
                // Reached on the frame after arrival; the loop then exits because hasChanged is
                // false.
                manager.CheckGameOver();
            }
            yield return null;
        }

        isMoving = false;
        //Reset Rotation
        this.transform.eulerAngles = new Vector3(0, 0, 0);

        // Five times in six (roll 0–5 not equal to 1) the fish chains straight into another Swim
        // instead of waiting for the next scheduled call.
        if(Random.Range(0, 6) != 1){
            Swim();
        }

        yield return null;
    }

    // Update is called once per frame
    void Update () {
        // Puffed and normal each have a transform phase, then alternate between a looping idle
        // sequence and a one-shot blink; at 20 fps an eight-frame transform takes about 0.4 s.
        if(manager.GameStatus == GameManager.GameStatusList.Ready){
            if(isPuffed){
                if(CurrentAnimation == AnimationStatus.TransformPuff){
                    AnimationIndex += Time.smoothDeltaTime * framesPerSecond;
                    if(AnimationIndex > TransformToPuff.Length){
                        AnimationIndex = 0;
                       
                        // Puff phase starts from frame 0 of PuffStay.
                        CurrentAnimation = AnimationStatus.Puff;
                    }else{
                        index = TransformToPuff[Mathf.FloorToInt(AnimationIndex)];
                    }
                }else{
                    // Blink phase plays PuffBlink once, then re-arms BlinkDelay for another 4 s of
                    // idle frames.
                    if(BlinkDelay <= 0){
                        AnimationIndex += Time.smoothDeltaTime * framesPerSecond;
                        if(AnimationIndex > PuffBlink.Length){
                            AnimationIndex = 0;

                            BlinkDelay = 4f;
                        }

                        index = PuffBlink[Mathf.FloorToInt(AnimationIndex)];
                    }else{
                        AnimationIndex += Time.smoothDeltaTime * framesPerSecond;
                        if(AnimationIndex > PuffStay.Length ){
                            AnimationIndex = 0;  
                        }

                        index = PuffStay[Mathf.FloorToInt(AnimationIndex)];

                        BlinkDelay -= Time.deltaTime;

                        // Zeroing the index when the blink timer expires makes the blink start at
                        // its first frame.
                        if(BlinkDelay <= 0){
                            AnimationIndex = 0;
                        }
                    }

                    // Counts down in both the blink and stay phases; expiry clears isPuffed, which
                    // lets Swim resume and makes OnHit ignore hits again.
                    PuffDelay -= Time.deltaTime;

                    if(PuffDelay <= 0){
                        isPuffed = false;
                        AnimationIndex = 0;
                        manager.PlaySound(PuffOutSound, 0.6f);

                        CurrentAnimation = AnimationStatus.TransformNormal;
                    }
                }
            }else{
                // The puff cooldown only runs while the fish is normal.
                PuffIntervalTime -= Time.deltaTime;

                if(CurrentAnimation == AnimationStatus.TransformNormal){
                    AnimationIndex += Time.smoothDeltaTime * framesPerSecond;
                    if(AnimationIndex > TransformToNormal.Length){
                        AnimationIndex = 0;
                       
                        CurrentAnimation = AnimationStatus.Normal;
                    }else{
                        index = TransformToNormal[Mathf.FloorToInt(AnimationIndex)];
                    }
                }else{
                    if(BlinkDelay <= 0){
                        AnimationIndex += Time.smoothDeltaTime * framesPerSecond;
                        if(AnimationIndex > NormalBlink.Length){
                            AnimationIndex = 0;

                            BlinkDelay = 4f;
                        }
                        index = NormalBlink[Mathf.FloorToInt(AnimationIndex)];
                    }else{
                        AnimationIndex += Time.smoothDeltaTime * framesPerSecond;
                        if(AnimationIndex > NormalSwim.Length ){
                            AnimationIndex = 0;  
                        }
                        index = NormalSwim[Mathf.FloorToInt(AnimationIndex)];

                        BlinkDelay -= Time.deltaTime;

                        if(BlinkDelay <= 0){
                            AnimationIndex = 0;
                        }
                    }
                }
            }
        }
        //Play Texture Animation
        Vector2 size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
       
        int uIndex = Mathf.FloorToInt(Mathf.FloorToInt(index) % uvAnimationTileX);
        int vIndex = Mathf.FloorToInt(Mathf.FloorToInt(index) / uvAnimationTileX);
        Vector2 texOffset = new Vector2(uIndex * size.x, 1.0f - size.y - (vIndex * size.y));
        
        renderer.material.SetTextureOffset("_MainTex", texOffset);
        renderer.material.SetTextureScale("_MainTex", size);
	}



    /// <summary>
    /// Swells by 0.1 per frame for 20 frames, then shrinks by 0.1 per frame for floor((scale −
    /// FishSize)/0.1) frames: a big fish at 2.5 reaches 4.5, then about 30 steps back down, with
    /// the final assignment snapping exactly to FishSize.
    /// </summary>
    IEnumerator HitEffect(){
        for(int i = 0; i < 20; i++){
            transform.localScale = new Vector3(transform.localScale.x + 0.1f, transform.localScale.y + 0.1f, 1);
            yield return null;
        }

        float steps = Mathf.Floor((transform.localScale.x - FishSize) / 0.1f);
        
        for(int i = 0; i < steps; i++){
            transform.localScale = new Vector3(transform.localScale.x - 0.1f, transform.localScale.y - 0.1f, 1);
            yield return null;
        }

        transform.localScale = new Vector3(FishSize, FishSize, 1);
        // Ends the puff so the fish can swim again.
        isPuffed = false;
        AnimationIndex = 0;
        yield return null;

    }

    public void OnHit() {
        // Hits only count while puffed.
        if(!isPuffed) return;

        manager.PlaySound(KillSound, 1);

        if(BigFish){
            BigFish = false;
            // Lowering FishSize first makes HitEffect settle at 1.5, and clearing BigFish makes
            // the next hit destroy the fish.
            FishSize = 1.5f;
            StartCoroutine(HitEffect());
        }else{
            //Explode
            Instantiate(DestroyEffect, transform.position, Quaternion.identity);
            
            // Frees the ghost cell before destruction so the board no longer sees the fish there.
            manager.getLevel().setGhostLocation(column, row, null);
            
            Destroy(this.gameObject);
        }
    }
}
