/*
 * Controls one tile of a rotating picture puzzle on the board. Start reads the level's puzzle
 * index to choose a locked and a solved texture and the tile grid. It then shows this tile's cell
 * of the texture and gives the tile a random quarter turn. A hit starts a coroutine that turns the
 * tile 90 degrees and afterwards checks every object tagged puzzle. When all of them read
 * rotationZ 0, the GameManager is told and each tile is marked resolved, switching to the solved
 * texture, spawning an effect and possibly being destroyed or replaced by a sprite.
 */
using UnityEngine;
using System.Collections;

public class Puzzle : MonoBehaviour {

    GameManager manager;
    /// <summary>
    /// Columns and rows of tiles in the puzzle texture; Start overwrites these defaults for each
    /// known puzzle.
    /// </summary>
    private float uvTileX = 1f;
    private float uvTileY = 2f;

    private int PuzzleIndex;

    Texture LockedTexture;
    Texture SolvedTexture;

    public GameObject ResolveEffect;
	public GameObject DestroyEffect;

    /// <summary>
    /// Position of this tile in the grid, counted row by row from the top-left cell; set from
    /// outside before Start.
    /// </summary>
    public int index;
    private int uIndex;
    private int vIndex;
	
	/// <summary>
	/// Current turn in degrees; 0 means correctly oriented, and the puzzle counts as solved only
	/// when every tile reads 0.
	/// </summary>
	public int rotationZ = 180;

    public int row;
    public int column;
    private bool resolved;
	/// <summary>
	/// When true, solving spawns DestroyEffect and removes the tile instead of leaving the solved
	/// picture.
	/// </summary>
	private bool DestroyAfterSolve;
    private void Awake()
    {
        // Fetched in Awake so Start can already use it.
        manager = GameManager.getInstance();
    }

	// Use this for initialization
	void Start () {
        PuzzleIndex = manager.getLevel().GetPuzzleIndex();

        // An index outside 0 to 18 leaves both textures null and keeps the 1 × 2 grid.
        switch(PuzzleIndex)
        {
            case 0:
                SolvedTexture = Resources.Load("Puzzles/Cherry") as Texture;
                LockedTexture = Resources.Load("Puzzles/Cherry-off") as Texture;
                uvTileX = 1f;
                uvTileY = 2f;
                break;
			//WatermelonHammer
			case 1:
				SolvedTexture = Resources.Load("Puzzles/Watermelon") as Texture;
                LockedTexture = Resources.Load("Puzzles/Watermelon-off") as Texture;
                uvTileX = 2f;
                uvTileY = 2f;
				break;
			//BananaBomb
			case 2:
				SolvedTexture = Resources.Load("Puzzles/Banana") as Texture;
                LockedTexture = Resources.Load("Puzzles/Banana-off") as Texture;
                uvTileX = 2f;
                uvTileY = 2f;
				break;
			//GrapesSaw
			case 3:
				SolvedTexture = Resources.Load("Puzzles/Grapes") as Texture;
                LockedTexture = Resources.Load("Puzzles/Grapes-off") as Texture;
                uvTileX = 2f;
                uvTileY = 2f;
				break;
			case 4:
				SolvedTexture = Resources.Load("Puzzles/pineapple") as Texture;
                LockedTexture = Resources.Load("Puzzles/pineapple-off") as Texture;
                uvTileX = 2f;
                uvTileY = 3f;
				break;
			case 5:
				SolvedTexture = Resources.Load("Puzzles/Cherry") as Texture;
                LockedTexture = Resources.Load("Puzzles/Cherry-off") as Texture;
                uvTileX = 2f;
                uvTileY = 4f;
				break;
			//Bat
			case 6:
				SolvedTexture = Resources.Load("Puzzles/Bat") as Texture;
                LockedTexture = Resources.Load("Puzzles/Bat-off") as Texture;
                uvTileX = 2f;
                uvTileY = 1f;
		    	break;
			//Crate
			case 7:
				// Locked and solved textures are the same; the tile is removed on solve, so the
				// solved picture is never shown.
				SolvedTexture = Resources.Load("Puzzles/CratePuzzle-off") as Texture;
                LockedTexture = Resources.Load("Puzzles/CratePuzzle-off") as Texture;
                uvTileX = 2f;
                uvTileY = 2f;
			    DestroyAfterSolve = true;
				break;
			//Pumpkin
			case 8:
				SolvedTexture = Resources.Load("Puzzles/Pumpkin") as Texture;
                LockedTexture = Resources.Load("Puzzles/Pumpkin-off") as Texture;
                uvTileX = 3f;
                uvTileY = 3f;
				break;
			//Crate 2
			case 9:
				SolvedTexture = Resources.Load("Puzzles/CratePuzzle-off") as Texture;
                LockedTexture = Resources.Load("Puzzles/CratePuzzle-off") as Texture;
				uvTileX = 3f;
                uvTileY = 3f;
			    DestroyAfterSolve = true;
				break;
			//Wizard
			case 10:
				SolvedTexture = Resources.Load("Puzzles/wizard") as Texture;
                LockedTexture = Resources.Load("Puzzles/wizard-off") as Texture;
                uvTileX = 2f;
                uvTileY = 3f;
				break;
			//Bat only top
			case 11:
				SolvedTexture = Resources.Load("Puzzles/Bat") as Texture;
                LockedTexture = Resources.Load("Puzzles/Bat-off") as Texture;
                uvTileX = 4f;
                uvTileY = 2f;
				break;
			//Spider
			case 12:
				SolvedTexture = Resources.Load("Puzzles/spider") as Texture;
                LockedTexture = Resources.Load("Puzzles/spider-off") as Texture;
                uvTileX = 2f;
                uvTileY = 3f;
				break;
			//Star
			case 13:
				SolvedTexture = Resources.Load("Puzzles/StarPuzzle") as Texture;
                LockedTexture = Resources.Load("Puzzles/StarPuzzle-off") as Texture;
                uvTileX = 2f;
                uvTileY = 2f;
				break;
			//Dolphin
			case 14:
				SolvedTexture = Resources.Load("Puzzles/Dolphin") as Texture;
                LockedTexture = Resources.Load("Puzzles/Dolphin-off") as Texture;
                uvTileX = 2f;
                uvTileY = 3f;
				break;
			//Clam
			case 15:
				SolvedTexture = Resources.Load("Puzzles/Clam-off") as Texture;
                LockedTexture = Resources.Load("Puzzles/Clam-off") as Texture;
                uvTileX = 2f;
                uvTileY = 2f;
				DestroyAfterSolve = true;
				break;
			//Mystery
			case 16:
				SolvedTexture = Resources.Load("Puzzles/MysteryPuzzle-off") as Texture;
                LockedTexture = Resources.Load("Puzzles/MysteryPuzzle-off") as Texture;
                uvTileX = 2f;
                uvTileY = 2f;	
				DestroyAfterSolve = true;
				break;
			//Mystery with Crate
			case 17:
				SolvedTexture = Resources.Load("Puzzles/MysteryPuzzleBig-off") as Texture;
                LockedTexture = Resources.Load("Puzzles/MysteryPuzzleBig-off") as Texture;
                uvTileX = 3f;
                uvTileY = 3f;
				DestroyAfterSolve = true;
				break;
			//Witch
			case 18:
				SolvedTexture = Resources.Load("Puzzles/Witch-off") as Texture;
                LockedTexture = Resources.Load("Puzzles/Witch-off") as Texture;
                uvTileX = 2f;
                uvTileY = 2f;					
				DestroyAfterSolve = true;
				break;
        };

		// Any replacement name, including "Empty", makes tiles disappear on solve.
		if(manager.getLevel().GetPuzzleReplacement() != string.Empty) {
			DestroyAfterSolve = true;
		}

        renderer.material.mainTexture = LockedTexture;       
        // Worked example, 3 × 3 grid with index 5: size is (1/3, 1/3), u = 5 % 3 = 2, v = floor(5
        // / 3) = 1, and the offset is (2/3, 2/3 − 1/3 = 1/3). The y offset is measured up from the
        // texture's bottom, so v counts rows down from the top.
        Vector2 size = new Vector2(1f / uvTileX, 1f / uvTileY);

        uIndex = Mathf.FloorToInt(index % uvTileX);
        vIndex = Mathf.FloorToInt(index / uvTileX);

        Vector2 offset = new Vector2(uIndex * size.x, (1.0f - size.y) - vIndex * size.y);
        renderer.material.SetTextureOffset("_MainTex", offset);
        renderer.material.SetTextureScale("_MainTex", size);
		
		// Integer Random.Range excludes its upper bound, so the angle is 90, 180 or 270 and no
		// tile starts correctly oriented unless it is fixed below.
		int randAngle = Random.Range(1, 4);
		bool setRotation = true;
		//Crate must be fixed
		if(PuzzleIndex == 8 || PuzzleIndex == 9 || PuzzleIndex == 17)
		{
			// For puzzle indices 8, 9 and 17, tiles 4 and 7 stay at 0 and are never rotated, since
			// isItemFixed then reports them fixed.
			if(index == 4 || index == 7)
			{
				setRotation = false;
				rotationZ = 0;
			}
		}
		
		if(setRotation) {
			rotationZ = randAngle * 90;
			transform.Rotate(new Vector3(0,0,rotationZ));
		}        
	}
	
	/// <summary>
	/// Recomputes the same cell offset on the solved texture. When the tile is to be destroyed,
	/// Destroy only takes effect after the current frame, so the replacement check below still runs
	/// on this object.
	/// </summary>
	public void setResolved(bool isResolved)
	{
		 resolved = isResolved;
		if(resolved) {
			transform.Rotate(new Vector3(0,0,0));
			renderer.material.mainTexture = SolvedTexture;       
			Vector2 size = new Vector2(1f / uvTileX, 1f / uvTileY);

			uIndex = Mathf.FloorToInt(index % uvTileX);
			vIndex = Mathf.FloorToInt(index / uvTileX);

			Vector2 offset = new Vector2(uIndex * size.x, (1.0f - size.y) - vIndex * size.y);
			renderer.material.SetTextureOffset("_MainTex", offset);
			renderer.material.SetTextureScale("_MainTex", size);

			if(DestroyAfterSolve) {
                Instantiate(DestroyEffect, new Vector3(column, row, 0.8f), Quaternion.identity);
				Destroy(gameObject);
			}
			else {
                Instantiate(ResolveEffect, new Vector3(column, row, 0.8f), Quaternion.identity);
			}

			// A real replacement name spawns DestroyEffect again and adds that sprite at this
			// tile's column and row; "Empty" only removes the tile.
			if(manager.getLevel().GetPuzzleReplacement() != string.Empty && manager.getLevel().GetPuzzleReplacement() != "Empty") {
				Instantiate(DestroyEffect, new Vector3(column, row, 0.8f), Quaternion.identity);	
				manager.AddSprite(manager.getLevel().GetPuzzleReplacement(), column, row, false);
				Destroy(gameObject);
			}
		}
	}

    public bool isItemFixed() 
    {
		// Any tile at 0 counts as fixed, so a tile turned into place also ignores further hits,
		// not only the locked cells set in Start.
		if(rotationZ == 0)
		{
			return true;	
		}
		return false;
    }

    public void OnHit() 
	{               
        // Resolved tiles and tiles already in place do nothing on hit.
        if(!resolved && !isItemFixed())
        {
            StartCoroutine(rotate());
        }
    }
	
	IEnumerator rotate() {
		  // 18 steps of 5 degrees make one quarter turn, each step waiting at least 0.01 seconds.
		  for (int i = 0; i < 90 / 5; i++) 
		  {
		      transform.Rotate(new Vector3(0,0,5));
			  rotationZ += 5;
		      yield return new WaitForSeconds (0.01f);
		  }
		  

		// Wraps back into 0 to 359: a tile at 270 that turns reaches 360 and becomes 0, the solved
		// value.
		if(rotationZ >= 360) {
			rotationZ -= 360;
		}
		       
		// Solving is checked over every tile in the scene after each quarter turn, not just this
		// one.
		GameObject[] puzzles = GameObject.FindGameObjectsWithTag("puzzle");
		bool allSolved = true;
		foreach(GameObject puzzleGameObject in puzzles)
		{
			Puzzle puzzle = puzzleGameObject.GetComponent<Puzzle>();
			if(puzzle.rotationZ != 0)
			{
				allSolved = false;
			}
		}
		// When every tile is in place, the GameManager is told first, with this tile's
		// DestroyAfterSolve, and then every tile, this one included, is switched to its solved
		// state.
		if(allSolved)
		{		
			//AllCrates should be destroyed
            manager.OnPuzzleResolve(DestroyAfterSolve);
			foreach(GameObject puzzleGameObject in puzzles)
			{
				Puzzle puzzle = puzzleGameObject.GetComponent<Puzzle>();
				puzzle.setResolved(true);

			}
		}
		yield return null;
	}
	

}
