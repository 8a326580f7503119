/*
 * Runs one board piece of a grid game with falling pieces. Each frame the piece slides toward its
 * grid cell (column, row), speeding up as it goes. Once it reaches the cell it drops to a lower or
 * diagonal empty cell, or reports landing to the GameManager. The powerUp property swaps the
 * material for values 0 to 3. HitFruit starts DestroyEffect, which can chain hits along a row or
 * column, around a 3x3 ring, or across every piece sharing a tag. Freeze and SpreadCoral replace
 * the piece with an ice cube or coral object instead. Finished pieces are handed to PoolManager,
 * and Init clears the removed-from-map flag when a piece is reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;

[SelectionBase] // Whenever you click on a child for this gameobject, it will automatically let us select the parent
public class Fruit : MonoBehaviour
{	
	/// <summary>
	/// Fetched in Awake and used by nearly every method, including Update and the powerUp setter.
	/// </summary>
	private GameManager manager;

	//power up items
	public	Material	FruitMaterial;
	/// <summary>
	/// Together with RubyMaterial below, these are the materials for powerUp 1, 2 and 3;
	/// FruitMaterial above is used for 0.
	/// </summary>
	public	Material	JuiceMaterial;
	public	Material	JugMaterial;
	public	Material	RubyMaterial;
	/// <summary>
	/// Cloned by AddTimeBonus; the clone is kept in TimeBonusInstance as a child, then grown and
	/// destroyed by DestroyEffect when the piece is hit.
	/// </summary>
	public	GameObject	timeBonusPrefab;
	public GameObject	TimeBonusInstance;

	//for time ice cube
	public  GameObject	IceCubePrefab;
	/// <summary>
	/// Instantiated by StartSpreadCoral, while IceCubePrefab above is instantiated by StartFreeze.
	/// </summary>
	public GameObject	CoralPrefab;
		
	public	Color	ScoreColor = Color.white;

	/// <summary>
	/// Base falling speed in world units per second, to which accelerator is added in
	/// MoveToPosition.
	/// </summary>
	private float moveSpeed = 3.0f;

	/// <summary>
	/// addEffect reads index 0 for "hit", 1 for "select" and 2 for "lightening".
	/// </summary>
	public GameObject[] effects;
	/// <summary>
	/// When set, a plain piece takes a pooled pop animation and hides immediately on destruction;
	/// the ruby branch instantiates this prefab directly.
	/// </summary>
	public GameObject popEffect;
	/// <summary>
	/// Holds the current hit or lightening effect; DestroyEffect waits until it is gone before
	/// returning the piece to the pool.
	/// </summary>
	private GameObject effectObject;
	
	//Hint Item
	public bool IsVegetable;
	/// <summary>
	/// Selection or hint marker; it is destroyed on deselection and when the piece starts to die,
	/// freeze or turn to coral.
	/// </summary>
	private GameObject selectObject;
	
	/// <summary>
	/// Added once per moving frame and capped by maxAccelerator, so speed ramps from 3 to 11 units
	/// per second over 20 frames (8 / 0.4).
	/// </summary>
	private float acceleratorDelta = 0.4f;
	private float maxAccelerator = 8.0f;
	/// <summary>
	/// Fixed speed used while SwapMode is on, in place of moveSpeed plus accelerator.
	/// </summary>
	private float swapSpeed = 5.0f;
	/// <summary>
	/// Overwritten in Start with the real localScale.x; the pulse animations snap back to it to
	/// remove accumulated drift.
	/// </summary>
	private float fruitSize = 1.05f;
		
	/// <summary>
	/// Each pulse runs 8 steps of 0.1, so a piece at scale 1.05 peaks at 1.85 before shrinking
	/// back.
	/// </summary>
	private float powerScaleUpSpeed = 0.1f;
	private float powerScaleDownSpeed = 0.1f;

	/// <summary>
	/// Target cell; the transform moves toward (column, row) in world units, and setCoordinates
	/// keeps the level map in step with these two fields.
	/// </summary>
	public int row;
	public int column;
	/// <summary>
	/// Value 3 is also handled, as the ruby power; writing this field directly bypasses the
	/// setter's guards and material changes.
	/// </summary>
	public int _powerUp = 0;	// 0 - none, 1 - Juice, 2 - Jug
	/// <summary>
	/// Set by onLanded and cleared by setCoordinates, so each move to a new cell produces a new
	/// landing notification.
	/// </summary>
	public bool isLanded = false;
	/// <summary>
	/// Set when a hit, freeze or coral spread starts; it stops movement and blocks further hits,
	/// and only the BonusPowerUp revival clears it again.
	/// </summary>
	public bool destroyed = false;
	/// <summary>
	/// Reset to 0 on landing, so each new fall starts at base speed.
	/// </summary>
	public	float	accelerator = 0f;
	
	public bool SwapMode = false;
	/// <summary>
	/// Guards against a second StartHint coroutine; clearing it makes a running hint skip its
	/// remaining steps.
	/// </summary>
	public bool hintActive = false;
	public bool TimeBonus = false;
	
	//dynamite/bomb
	public	Bomb	bombRef;
	
	/// <summary>
	/// When above 0 at the end of DestroyEffect, the piece revives in place with this power instead
	/// of being pooled.
	/// </summary>
	public	int	BonusPowerUp = 0;
		
	#region Properties
	/// <summary>
	/// The setter does nothing for vegetables, cherries and bombs, so they stay at power 0. Values
	/// other than 0 to 3 are stored without any material change. The pulse animation plays only
	/// while the object is active, allowMove is set and the game is Ready; otherwise the material
	/// is swapped at once. Power 3 also retags the object "ruby", which the ruby logic matches on.
	/// </summary>
	public int powerUp{
		get{
			return _powerUp;
		}
		set{
			//don't set these object to this power(cherry, bomb)
			if( !IsVegetable && !isCherry() && !isBomb() )
			{
				_powerUp = value;
				
				if(_powerUp ==0)
				{
					renderer.material = FruitMaterial;
				}
				else if(_powerUp == 1)
				{
					//lerp it to new power
					if( gameObject.activeSelf && manager.allowMove && 
						manager.GameStatus == GameManager.GameStatusList.Ready)
					{	
						StartCoroutine(PowerUpEffect(1));
					}
					else
					{
						renderer.material = JuiceMaterial;
					}
				}
				else if(_powerUp == 2)
				{
					if( gameObject.activeSelf && manager.allowMove && 
						manager.GameStatus == GameManager.GameStatusList.Ready)
					{
						StartCoroutine(PowerUpEffect(2));
					}
					else
					{
						renderer.material = JugMaterial;
					}
				}
				else if(_powerUp == 3)
				{
					if( gameObject.activeSelf && manager.allowMove && 
						manager.GameStatus == GameManager.GameStatusList.Ready)
					{
						StartCoroutine(PowerUpEffect(3));
					}
					else
					{
						renderer.material = RubyMaterial;
					}
					
					tag = "ruby";//make it ruby officially :3
				}
			}
			
		}
	}
	#endregion
	
	/// <summary>
	/// Unique per instance, taken from the static counter shared by all Fruit objects; the ruby
	/// branch compares IDs to tell whether its partner is itself.
	/// </summary>
	public int ID;
	private static int counter = 0;

	#region Built in methods
	/// <summary>
	/// Awake runs once per object, so a pooled piece keeps the same ID across reuses.
	/// </summary>
	void Awake()
	{	
		manager = GameManager.getInstance();
		
		ID = counter++;
	}
	
	public bool IsRemovedFromMap = false;
	public bool DoNotDestroy = false;
	
	/// <summary>
	/// Resets only the removed-from-map flag, which DestroyEffect sets when a juice blast frees the
	/// cell early.
	/// </summary>
	public void Init()
	{
		IsRemovedFromMap = false;
	}

	// Use this for initialization
	void Start ()
	{	
		// Until Start runs bombRef is null, so isBomb reports false before then.
		bombRef = GetComponent<Bomb>();
		
		// z = 1 is the resting depth; pulses and hits move the piece to smaller z values, and
		// PowerUpEffect puts it back to 1.
		transform.position = new Vector3(transform.position.x, transform.position.y, 1f);
		fruitSize = transform.localScale.x;
	}
	
	/// <summary>
	/// Movement stops whenever gravity is off, which the ruby power-conversion branch uses to hold
	/// the board still.
	/// </summary>
	void Update ()
	{	
		if( destroyed == false 
			&& manager.GameStatus == GameManager.GameStatusList.Ready
			&& manager.GravityActive == true
		 ){
			MoveToPosition();
		}
	}
	#endregion
	
	//special Time Bonus
	public void AddTimeBonus()
	{
		// Does nothing without a prefab; the icon sits 0.25 left and up and 0.2 nearer in z, and
		// is parented so it follows the piece.
		if(timeBonusPrefab)
		{
			TimeBonus = true;
			TimeBonusInstance = (GameObject)Instantiate(timeBonusPrefab,
					new Vector3(transform.position.x-0.25f, transform.position.y+0.25f,transform.position.z-0.2f), 
					transform.rotation
			);
			
			TimeBonusInstance.transform.parent = transform;
		}
	}	
	
	#region PowerUp
	/// <summary>
	/// Grows x and y by 0.1 per frame for 8 frames, swaps to the new material at the peak, shrinks
	/// for 8 frames, then snaps the scale to fruitSize and z to 1, so an interrupted hint pulse
	/// cannot leave a wrong size.
	/// </summary>
	private IEnumerator PowerUpEffect(int newPower)
	{	
		transform.position = new Vector3(transform.position.x, transform.position.y, 0.6f);
		for(int i=0;i<8;i++)
		{
			var tmpScale = transform.localScale;
			tmpScale.x = tmpScale.y = tmpScale.y + powerScaleUpSpeed;
			
			transform.localScale = tmpScale;
			yield return null;			
		}
					
		if(newPower == 1)
		{
			renderer.material = JuiceMaterial;
		}
		else if(newPower == 2)
		{
			renderer.material = JugMaterial;
		}
		else if(newPower == 3)
		{
			renderer.material = RubyMaterial;
		}
		yield return null;
		
		//back
		for(int i=0;i<8;i++)
		{
			var tmpScale = transform.localScale;
			tmpScale.x = tmpScale.y = tmpScale.y - powerScaleDownSpeed;
			
			transform.localScale = tmpScale;
			yield return null;			
		}
		
		//set back
		transform.position = new Vector3(transform.position.x, transform.position.y, 1f);
		var newScale = transform.localScale;
		newScale.x = newScale.y = fruitSize;
		transform.localScale = newScale;
		yield return null;
	}
	#endregion
	
	#region Movement Methods
	/// <summary>
	/// Snaps straight to the cell, skipping the gradual movement of MoveToPosition.
	/// </summary>
	public void Align()
	{
		transform.position = new Vector3(column,row,transform.position.z);
	}
	#endregion
	
	#region Hint Methods
	public void ShowHint()
	{
		if(!hintActive)
		{	
			hintActive = true;
			StartCoroutine(StartHint());
		}
	}
	
	/// <summary>
	/// A running StartHint then passes through its remaining steps without waiting and restores the
	/// scale.
	/// </summary>
	public void HideHint()
	{
		hintActive = false;
	}
	
	/// <summary>
	/// Runs four cycles of five shrinks and five grows by 0.04, each 0.05 s apart (about 2 s); a
	/// full cycle returns to the starting scale. The scale is then reset to fruitSize unless the
	/// piece was destroyed.
	/// </summary>
	public IEnumerator StartHint()
	{
		for(int i=0;i<4;i++)
		{
			for(int j=5;j>0;j--)
			{
				if( destroyed == false && hintActive == true )
				{
					var localScale = transform.localScale;
					localScale.x = localScale.y = localScale.x - .04f;
					transform.localScale = localScale;
					yield return new WaitForSeconds(0.05f);
				}
			}
			for(int j=0;j<5;j++)
			{
				if( destroyed == false && hintActive == true )
				{
					var localScale = transform.localScale;
					localScale.x = localScale.y = localScale.x + .04f;
					transform.localScale = localScale;
					yield return new WaitForSeconds(0.05f);
				}
			}
		}
		
		if( destroyed == false )
		{
			var originalScale = transform.localScale;
			originalScale.x = originalScale.y = fruitSize;
			transform.localScale = originalScale;
		}
		hintActive = false;
		yield return null;
	}
	#endregion
	
	#region Move Methods
	/// <summary>
	/// Step length is (3 + accelerator) * smoothDeltaTime; with accelerator at its cap of 8 and 60
	/// frames per second that is about 0.18 units. Each axis is clamped at the target so it never
	/// overshoots, and both axes use the same step, so diagonal drops move on both at once. Once
	/// the piece sits exactly on its cell, PushDown runs every frame to look for a further drop.
	/// </summary>
	void MoveToPosition()
	{	
		float posX = transform.position.x;
		float posY = transform.position.y;
		bool isMoving = false;
		float dist = (moveSpeed + accelerator) * Time.smoothDeltaTime;
		
		if(SwapMode == true)
		{
			// The accelerator still grows during a swap; only the step length ignores it.
			dist = swapSpeed *  Time.smoothDeltaTime;
		}
		
		int localRow = row;
		int localColumn = column;
		
		//Y-Axis
		if(posY > localRow)
		{
			posY -= dist;
			if(posY < localRow)
			{
				posY = localRow;
			}
			isMoving = true;
		}
		if(posY < localRow)
		{
			posY += dist;
			if(posY > localRow)
			{
				posY = localRow;
			}
			isMoving = true;
		}
		
		//X-Axis
		if(posX > localColumn)
		{
			posX -= dist;
			if(posX < localColumn)
			{
				posX = localColumn;
			}
			isMoving = true;
		}
		if(posX < localColumn)
		{
			posX += dist;
			if(posX > localColumn)
			{
				posX = localColumn;
			}
			isMoving = true;
		}
		
		// Accelerator rises only on moving frames, and the transform is written only then.
		if(isMoving == true)
		{
			accelerator += acceleratorDelta;
			if(accelerator > maxAccelerator)
			{
				accelerator = maxAccelerator;
			}
			
			transform.position = new Vector3(posX,posY,transform.position.z);
		}
		else
		{
			PushDown();
		}
	}
	
	/// <summary>
	/// A locked cell lands the piece where it is. Otherwise the method scans down for the first
	/// empty cell; non-empty cells with map value 0 are passed over, and the first non-zero map
	/// value ends the scan. Without a straight drop it tries down-left, then down-right, each
	/// needing an empty cell and AllowSideMove. Failing both, or at row 0, the piece lands.
	/// </summary>
	void PushDown()
	{	
		Level level = manager.getLevel();
		
		if( level.IsCellLocked(column,row) == true )
		{
			if( isLanded == false )
			{
				onLanded( true );
			}
			return;
		}
		
		manager.dropFruit(column);
		
		//scan the way down for next landing spot
		int newRow = row;
		for( int i=row-1;i>=0;i-- )
		{
			if( level.IsCellEmpty(column, i) == true )
			{
				newRow = i;
				break;
			}
			else if( level.getLevelMapItemAtLocation(column, i) != 0 )
			{
				break;
			}
		}
		
		if(newRow != row)
		{
			setCoordinates(column, newRow);
		}
		else
		{
			if(row > 0)
			{	
				if( level.IsCellEmpty(column-1, row-1) == true && level.AllowSideMove(column-1,row-1) == true)
				{
					setCoordinates(column-1, row-1);
				}
				else if( level.IsCellEmpty(column+1, row-1) == true  && level.AllowSideMove(column+1,row-1) == true)
				{
					setCoordinates(column+1, row-1);
				}
				else if( isLanded == false )
				{
					onLanded( true );
				}
			}
			else if( isLanded == false )
			{
				onLanded( true );
			}
		}
	}

	/// <summary>
	/// Clears the old map cell before writing the new one; a destroyed piece is ignored so it
	/// cannot reclaim a cell while dying.
	/// </summary>
	public void setCoordinates(int newColumn, int newRow)
	{ 
		if( destroyed == false )
		{
			isLanded = false;
			
			manager.getLevel().setFruitLocation(column, row, null);
			
			column = newColumn;
			row = newRow;	
			
			manager.getLevel().setFruitLocation(newColumn, newRow, this);
		}
	}
	#endregion
	
	/// <summary>
	/// Selecting goes through addEffect, which also removes any current effect; hintActive is
	/// cleared in both cases.
	/// </summary>
	public void SetSelected(bool isSelected)
	{
		if(isSelected == true)
		{
			if(!selectObject){
				addEffect( "select" );
			}
		}
		else
		{
			if(selectObject){
				Destroy(selectObject);
			}
		}
		
		hintActive = false;
	}
	/// <summary>
	/// A vegetable at or below its column floor is reported and hits itself for 10, skipping the
	/// ready and column notifications. Otherwise onFruitReady fires only on the change from not
	/// landed to landed.
	/// </summary>
	private void onLanded(bool landed)
	{	
		accelerator = 0f;
		bool wasLanded = isLanded;
		isLanded = landed;
		
		//vegetable behaviour
		if(IsVegetable && row <= manager.getLevel().GetColumnFloor(column))
		{
			manager.OnVegetableLand();
			HitFruit(this, 10);
			return;
		}
		
		if( wasLanded == false && landed == true )
		{
			manager.onFruitReady();
		}
		
		if(manager.getLevel().isColumnLanded(column))
		{
			manager.onColumnLand(column);
		}
	}
	
	/// <summary>
	/// Keeps one effect at a time by destroying both effect slots first, even for "select".
	/// Cherries accept only "select", destroyed pieces get nothing, vegetables accept only
	/// "select", and unknown names just clear the slots. Effects are placed at z 0.7.
	/// </summary>
	public void addEffect(string name)
	{
		//add one effect per time
		if(effectObject)
		{
			Destroy(effectObject);
		}
		if(selectObject)
		{
			Destroy(selectObject);
		}
		
		if( isCherry() == true && name != "select" )
		{
			return;//no effect for this guy
		}
		if( destroyed == true)
		{
			return;
		}
		
		Vector3 newPosition = new Vector3(transform.position.x, transform.position.y, 0.7f);
		
		if(IsVegetable)
		{
			switch(name)
			{
				case "select":
					if(effects[1])
					{
						selectObject = (GameObject)Instantiate(effects[1], newPosition, Quaternion.identity );
					}
					selectObject.transform.parent = transform;
					break;
			}
		}
		else
		{
			switch(name)
			{
				case "hit":
					if(effects[0])
					{
						effectObject = (GameObject)Instantiate(effects[0] ,newPosition,Quaternion.identity);
					}
					break;
				
				case "select":
					if(effects[1])
					{
						selectObject = (GameObject)Instantiate(effects[1],newPosition,Quaternion.identity);
					}
					break;
					
				case "lightening":
					if(effects[2])
					{
						effectObject = (GameObject)Instantiate(effects[2], newPosition ,Quaternion.identity);
					}
					break;
			}
			if(effectObject)
			{
				effectObject.transform.parent = transform;
			}
		}
	}
	#region Destry Methods
	
	public bool isDestroyed()
	{
		return destroyed;
	}
	
	/// <summary>
	/// target is the piece causing the hit and is passed on as the combo partner for jugs and
	/// rubies. Cherries only report the hit and stay alive. Vegetables are hit only at or below
	/// their column floor and lower the level's vegetable count. destroyed is set before
	/// DestroyEffect starts, so chain blasts that reach back to this piece stop at the first guard.
	/// </summary>
	public void HitFruit(Fruit target, int hitScore)
	{
		
		if( destroyed == true)
		{
			return;
		}
		if( !gameObject )
		{
			return;
		}
		
		if( isBomb() && bombRef.isExploded == true )
		{
			return;//bomb already exploded
		}
		
		if(gameObject.activeSelf == false)
		{
			return;
		}
		//cherry case
		if( isCherry() )
		{
			manager.onFruitHit(this, column, row );
			return;
		}
		
		//check vegetable
		if(IsVegetable)
		{
			if( row > manager.getLevel().GetColumnFloor(column))
			{
				return;
			}
			manager.getLevel().SetVegetables( manager.getLevel().GetVegetables() - 1 );
			destroyed = true;
		}
		
		destroyed = true;
		manager.addScore( hitScore, column, row );
		
		StartCoroutine(DestroyEffect(target, hitScore));
	}

	/// <summary>
	/// Clears hint and selection, then notifies the manager except for vegetables. Next it runs the
	/// branch for power 1, 2 or 3 and grows the time-bonus icon if there is one. Finally it either
	/// revives the piece with BonusPowerUp or frees its cell, triggers refilling and pools it.
	/// </summary>
	private IEnumerator DestroyEffect(Fruit target, int hitScore)
	{	
		Level level = manager.getLevel();
		
		//now do the removeing stuff
		hintActive = false;
		if(selectObject)
		{
			Destroy(selectObject);
		}
		
		if(!IsVegetable)
		{
			manager.onFruitHit(this, column, row);
		}
				
		//pop effect
		if(powerUp == 0)
		{
			// Plain pieces play a pooled pop animation chosen by tag and hide; powered pieces move
			// to z 0.89 and their partner to 0.88 instead.
			if(popEffect)
			{	
				UVAnimation	anim = PoolManager.getInstance().getPopEffect(tag);
				if(anim)
				{
					anim.gameObject.transform.position = transform.position;
					anim.Play();
				}
			    renderer.enabled = false;
			}
		}
		else
		{
			transform.position = new Vector3(transform.position.x,transform.position.y,0.89f);
			
			if(target)
			{
				target.transform.position = new Vector3(target.transform.position.x,target.transform.position.y,0.88f);
			}
		}
		//Power-up HIT
		if(powerUp == 1){
			// The juice blast sweeps one line outward from the cell, one step every 0.12 s,
			// hitting pieces and sending empty cells to HitBlock.
			UVAnimation	JuiceExpEffect = PoolManager.getInstance().getGlassShatterEffect();
			if(JuiceExpEffect)
			{
				JuiceExpEffect.transform.position = transform.position;
				JuiceExpEffect.Play();
			}
			
			renderer.enabled = false;
			
			// The manager gets the inverse of the shared flag, and the flag is flipped below, so
			// successive juice blasts alternate between row and column.
			manager.OnJuiceExplode(this, !GameManager.VerticalHitDirect);
			manager.HitGhosts(column,row);
			
			// For example 10 becomes 30 and 90 is capped at 100; the raised score is passed to
			// every piece this blast hits.
			hitScore += 20;
			if(hitScore>100)
			{
				hitScore = 100;
			}
			
			//juice
			if(GameManager.VerticalHitDirect == true)
			{
				GameManager.VerticalHitDirect = false;//for next juice
				// For 8 columns this runs 7 steps, about 0.84 s, and hits cells left and right at
				// distance i, including out-of-range cells.
				for(int i=1;i<level.GetColumns();i++)
				{	
					yield return new WaitForSeconds(0.12f);
					
					//left
					Fruit leftFruit = level.getFruitAtLocation(column-i,row);
					if(leftFruit)
					{	
						leftFruit.HitFruit(this, hitScore);
					}
					else
					{
						manager.HitBlock(this,column-i,row,false);
					}
					manager.HitGhosts(column-i,row);
					
					//right
					Fruit rightFruit = level.getFruitAtLocation(column+i,row);
					if(rightFruit)
					{
						rightFruit.HitFruit(this, hitScore);
					}
					else
					{
						manager.HitBlock(this,column+i,row,false);
					}
					manager.HitGhosts(column+i,row);
					
					//delete this fruit
					if(i==2)
					{
						// The cell is freed early, at step 2, and IsRemovedFromMap stops the final
						// cleanup from clearing it again and blocks the BonusPowerUp revival.
						level.setFruitLocation(column,row, null);
						IsRemovedFromMap = true;
					}
				}
			}
			else//more
			{
				GameManager.VerticalHitDirect = true;//for next juice
				for(int i=1;i<level.GetRows();i++)
				{
					yield return new WaitForSeconds(0.12f);
					
					//top
					Fruit topFruit = level.getFruitAtLocation(column,row+i);
					if(topFruit)
					{	
						topFruit.HitFruit(this, hitScore);
					}
					else
					{
						manager.HitBlock(this,column,row+i,false);
					}
					manager.HitGhosts(column,row+i);
					//bottom
					Fruit bottomFruit = level.getFruitAtLocation(column,row-i);
					if(bottomFruit)
					{
						bottomFruit.HitFruit(this, hitScore);
					}
					else
					{
						manager.HitBlock(this,column,row-i,false);
					}
					manager.HitGhosts(column,row-i);
					//delete this fruit
					if(i==2)
					{
						level.setFruitLocation(column,row, null);
						IsRemovedFromMap = true;
					}
				}
			}
			
			// Clearing power here keeps the jug and ruby checks below from also running for this
			// piece.
			powerUp = 0;
		}
		
		//JUG POWER-UP
		if(powerUp == 2)
		{	
			// A jug hit by another jug plays the combined grow animation with its partner; both
			// variants then hit the same eight neighbours.
			bool bothJugs = false;
			if(target && target.powerUp == 2)
			{
				bothJugs = true;
			}
			
			if(bothJugs)
			{
				//two jugs together
				manager.OnJugExplode(this, true);
				transform.position = new Vector3(transform.position.x, transform.position.y, 0.6f);
				
				for(int i=0;i<8;i++)
				{
					var newScale = transform.localScale;
					newScale.x = newScale.y = newScale.y + powerScaleUpSpeed;
					transform.localScale = newScale;
					
					if(target)
					{
						target.transform.localScale = newScale;
					}
					
					yield return null;
				}
				
				UVAnimation	shatterEffect = PoolManager.getInstance().getJugShatterEffect();
				if(shatterEffect)
				{
					shatterEffect.transform.position = transform.position;
					shatterEffect.Play();
				}
				
				renderer.enabled = false;
				hitScore += 30;
				if(hitScore>100)
				{
					hitScore = 100;
				}
				
				// The eight cells around the jug; Vector2 stores floats, so each is floored back
				// to an int before the lookup.
				List<Vector2> jugCells =  new List<Vector2>();
				jugCells.Add( new Vector2(column,row-1) );	//bottom fruit
				jugCells.Add( new Vector2(column,row+1) );  //above
				jugCells.Add( new Vector2(column-1,row) );  //left
				jugCells.Add( new Vector2(column+1,row) );  //right
				
				jugCells.Add( new Vector2(column-1,row-1) );//bottom left
				jugCells.Add( new Vector2(column+1,row-1) );//bottom right
				jugCells.Add( new Vector2(column+1,row+1) );//top right
				jugCells.Add( new Vector2(column-1,row+1) );//top left
				
				for(int i=0;i<jugCells.Count; i++)
				{
					int cellColumn = Mathf.FloorToInt(jugCells[i].x);
					int cellRow = Mathf.FloorToInt(jugCells[i].y);
					Fruit fruitAtLocation = manager.getLevel().getFruitAtLocation(cellColumn, cellRow);
					
					if(fruitAtLocation)
					{
						fruitAtLocation.HitFruit(this, hitScore);
					}
					else
					{
						manager.HitBlock(this, cellColumn, cellRow, false);
					}
					manager.HitGhosts(cellColumn, cellRow);
				}
				
				manager.HitGhosts(column,row);
				target.powerUp = 0;
			}
			else
			{
				//regular jug
				for(int i=0;i<8;i++)
				{
					var newScale = transform.localScale;
					newScale.x = newScale.y = newScale.y + powerScaleUpSpeed;
					transform.localScale = newScale;
					yield return null;
				}
				
				manager.OnJugExplode(this, false);
				
				//back
				for(int i=0;i<8;i++)
				{
					var newScale = transform.localScale;
					newScale.x = newScale.y = newScale.y - powerScaleDownSpeed;
					// Clamped so the shrink can never leave a negative scale.
					if(newScale.x < 0f || newScale.y < 0f)
					{
						newScale.x = newScale.y = 0f;
					}
					transform.localScale = newScale;
					yield return null;
				}
				
				renderer.enabled = false;
				hitScore += 30;
				if(hitScore>100)
				{
					hitScore = 100;
				}
				
				List<Vector2> jugCells =  new List<Vector2>();
				jugCells.Add( new Vector2(column,row-1) );	//bottom fruit
				jugCells.Add( new Vector2(column,row+1) );  //above
				jugCells.Add( new Vector2(column-1,row) );  //left
				jugCells.Add( new Vector2(column+1,row) );  //right
				
				jugCells.Add( new Vector2(column-1,row-1) );//bottom left
				jugCells.Add( new Vector2(column+1,row-1) );//bottom right
				jugCells.Add( new Vector2(column+1,row+1) );//top right
				jugCells.Add( new Vector2(column-1,row+1) );//top left
				
				for(int i=0;i<jugCells.Count; i++)
				{
					int cellColumn = Mathf.FloorToInt(jugCells[i].x);
					int cellRow = Mathf.FloorToInt(jugCells[i].y);
					Fruit fruitAtLocation = manager.getLevel().getFruitAtLocation(cellColumn, cellRow);
					
					if(fruitAtLocation)
					{
						fruitAtLocation.HitFruit(this, hitScore);
					}
					else
					{
						manager.HitBlock(this, cellColumn, cellRow, false);
					}
					manager.HitGhosts(cellColumn, cellRow);
				}
				
				manager.HitGhosts(column,row);
			}//end of jug
		}
		
		//ruby
		if(powerUp == 3)
		{
			// After growing and shrinking together with its partner, the ruby picks a tag and
			// takes one of three paths. A ruby partner clears the whole board. A powered partner
			// converts every piece with its tag to that power and sets them off. Any other partner
			// draws a beam to every piece with the tag and hits them all.
			manager.OnRubyExplode(this);
			
			if(popEffect)
			{
				Instantiate(popEffect,transform.position,Quaternion.identity);
			}
			
			for(int i=0;i<8;i++)
			{
				var newScale = transform.localScale;
				newScale.x = newScale.y = newScale.y + powerScaleUpSpeed;
				transform.localScale = newScale;
				
				if(target)
				{
					target.transform.localScale = newScale;
				}
				
				yield return null;
			}
			
			//back
			for(int i=0;i<8;i++)
			{
				var newScale = transform.localScale;
				newScale.x = newScale.y = newScale.y - powerScaleDownSpeed;
				transform.localScale = newScale;
				
				if(target)
				{
					target.transform.localScale = newScale;
				}
				
				yield return null;			
			}
			//pre-hit
			renderer.enabled = false;
			// Supplies a fallback tag for when there is no partner.
			Fruit tmpTarget = manager.getLevel().getFirstItem(false);
			
			string targetTag = tmpTarget.tag;
			int targetPowerUp=0;
			if(target)
			{
				targetTag = target.tag;
				targetPowerUp = target.powerUp;
			}
			powerUp = 0;
			hitScore += 10;
			if(hitScore>100)
			{
				hitScore = 100;
			}
			
			// When the partner is the ruby itself, a random fruit's tag is used instead.
			if(target.ID == ID)
			{
				targetTag = manager.getLevel().getRandomFruit(true, false).tag;
			}
			//explode ruby
			if(targetTag == "ruby")
			{	
				// Ruby with ruby: both hide, then every other live piece on the board is hit with
				// a lightening effect, one per frame, scanning columns left to right and rows
				// bottom up.
				if(target)
				{
					target.renderer.enabled = false;
				}
				renderer.enabled = false;
				if(popEffect)
				{
					Instantiate(popEffect, new Vector3(column, row,0.5f),Quaternion.identity);
				}
				
				if(target)
				{
					target.powerUp = 0;
					target.HitFruit(this, hitScore);
				}
				yield return null;
				
				for(int i=0;i<level.GetColumns();i++)
				{
					for(int j=0;j<level.GetRows();j++)
					{
						//kill all except the current target
						Fruit targetFruit = level.getFruitAtLocation(i,j);
						if(targetFruit)
						{
							if( targetFruit.row != target.row || targetFruit.column != target.column )
							{
								if(targetFruit.isDestroyed() == false)
								{
									targetFruit.addEffect("lightening");
									// Clearing power first, for pieces the setter accepts, means
									// each swept piece dies plainly instead of starting its own
									// chain.
									targetFruit.powerUp = 0;
									targetFruit.HitFruit(this, hitScore);
									yield return null;
								}
							}
						}
					}
				}
			}
			//explode the power up
			else if( targetPowerUp > 0 && target.ID != ID)
			{	
				// Gravity is off during the slow conversion so the matched pieces stay in their
				// cells. Each object with the tag, bombs aside, gets the partner's power 0.08 s
				// apart, and each conversion is counted in achievements. The pieces are then hit
				// 0.2 s apart, and gravity comes back on.
				manager.GravityActive = false;
				
				//scale down
				for(int i=0;i<8;i++)
				{
					var newScale = transform.localScale;
					newScale.x = newScale.y = newScale.y - powerScaleDownSpeed;
					transform.localScale = newScale;
					yield return null;
				}
				
				//hit all oject with this tag
				List<Fruit> hitList = new List<Fruit>();
				GameObject[] tagMatches =  GameObject.FindGameObjectsWithTag(targetTag);
				foreach(GameObject matchObject in tagMatches)
				{
					if(matchObject)
					{
						Fruit targetFruit = matchObject.GetComponent<Fruit>();
						if(targetFruit)
						{
							if(targetFruit.tag == targetTag && !targetFruit.isBomb())
							{
								if(targetPowerUp == 1){
									powerUp = 1;
									Achievements.getInstance().OnJuiceCreate();
								}
								if(targetPowerUp == 2){
									powerUp = 2;
									Achievements.getInstance().OnJugCreate();
								}
								targetFruit.powerUp = powerUp;
								
								hitList.Add( targetFruit);
								
								yield return new WaitForSeconds(0.08f);
							}
						}
					}
				}
				for(int i=0;i<hitList.Count;i++)
				{	
					hitList[i].HitFruit( hitList[0], hitScore);
					yield return new WaitForSeconds(0.2f);
				}
				
				manager.GravityActive = true;
				
			}
			else
			{	
				//the real bomb move
				List<Fruit> hitList = new List<Fruit>();
				
				// Collects matching pieces column by column from row 0 up, draws a beam to each
				// and waits 0.3 s, then hits them in reverse, so the last collected is hit first.
				for(int i=0;i<level.GetColumns();i++)
				{
					for(int j=0;j<level.GetRows();j++)
					{
						Fruit targetFruit = level.getFruitAtLocation(i,j);
						if(targetFruit)
						{
							if(targetFruit.tag == targetTag)
							{
								hitList.Add( targetFruit);
								manager.AddRubyBeam(this, targetFruit);
							}
						}
					}	
				}
				yield return new WaitForSeconds(0.3f);
				hitList.Reverse();
				
				//hit from the end
				for(int i=0;i<hitList.Count;i++)
				{
					Fruit targetFruit = hitList[i];
					
					// Skips entries whose object was destroyed during the wait.
					if(targetFruit)
					{
						targetFruit.HitFruit(this,hitScore);
					}
				}		
			}
		}
	    renderer.enabled = false;//hit fruit
		
		//time bonus
		if(TimeBonusInstance)
		{
			// The icon grows by 0.05 per frame for 10 frames, to 0.5 above its start, before the
			// bonus is reported and the icon removed.
			for(int i=0;i<10;i++)
			{
				
				var localScale = TimeBonusInstance.transform.localScale;
				localScale.x = localScale.y = localScale.x + .05f;
				TimeBonusInstance.transform.localScale = localScale;
				yield return null;
			}
			manager.OnTimeBonusHit(this);
			
			Destroy(TimeBonusInstance);
		}
		
		
		//fruit
		if(BonusPowerUp>0 && !IsRemovedFromMap)
		{
			// Revival keeps the cell: the piece shows again with its new power, and after 0.25 s
			// it can move and be hit once more.
			powerUp = BonusPowerUp;
			BonusPowerUp = 0;
			renderer.enabled = true;
			yield return new WaitForSeconds(0.25f);
			destroyed = false;
			isLanded = false;
		}
		else
		{
			// Waits for any hit effect to be destroyed, then 0.15 s, before freeing the cell,
			// triggering refill and returning the piece to the pool.
			while(effectObject)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.15f);
			if( !IsRemovedFromMap )
			{
				level.setFruitLocation(column,row, null);
			}
			
			manager.onFruitReady();
			manager.dropFruits();
			
			//cash it
			PoolManager.getInstance().cacheFruit(this);
			
		}
		yield return null;
	}
	#endregion

	/// <summary>
	/// Cherries and bombs never turn to coral; the piece must be live, active and the game Ready.
	/// </summary>
	public void SpreadCoral()
	{
		if(
			destroyed == false
			&& !isBomb() 
			&& manager.GameStatus == GameManager.GameStatusList.Ready 
			&& gameObject.activeSelf 
			&& !isCherry()
		){
			manager.OnCoralSpread();
			StartCoroutine(StartSpreadCoral());
		}
	}
	
	/// <summary>
	/// Hides the piece, spawns coral with the piece's cell and health 1, and writes map value 65
	/// there. The coral grows from 0.1 by 0.05 per frame until it reaches 1.5, about 28 frames. The
	/// cell is then handed from the fruit to the coral object before the game-over check.
	/// </summary>
	private IEnumerator StartSpreadCoral()
	{	
		destroyed = true;
		Level level = manager.getLevel();
		hintActive = false;
		if(selectObject)
		{
			Destroy(selectObject);
		}
		
		renderer.enabled = false;
		GameObject item = (GameObject)Instantiate(CoralPrefab, transform.position, Quaternion.identity);
		Coral newCoral = item.GetComponent<Coral>();
		newCoral.column = column;
		newCoral.row = row;
		newCoral.health = 1;
		newCoral.UpdateTexture();	
		
		if(item)
		{
			level.setLevelMapItemAtLocation(column, row, 65);
					
			Vector3 scale = item.transform.localScale;
			scale.x = scale.y = 0.1f;
			item.transform.localScale = scale;
			
			bool isScaledUp = false;
			while(!isScaledUp)
			{
				if(item)
				{
					Vector3 newScale = item.transform.localScale;
					newScale.x = newScale.y = newScale.y + 0.05f;
					item.transform.localScale = newScale;
					
					if(item.transform.localScale.y >= 1.5f )
					{
						isScaledUp = true;
					}
				}
				else
				{
					isScaledUp = true;
				}
				yield return null;
			}
		}
		
		level.setFruitLocation(column,row, null);
		level.setGameObjectLocation(column, row, item);
		
		//cache this fruit
		PoolManager.getInstance().cacheFruit(this);
		
		manager.CheckGameOver();
		manager.onFruitReady();
		yield return null;
	}
	
	/// <summary>
	/// Unlike SpreadCoral this accepts cherries, and destroyed is set before the coroutine so no
	/// hit can start meanwhile.
	/// </summary>
	public void Freeze(bool angry)
	{
		if(
			destroyed == false
			&& !isBomb() 
			&& manager.GameStatus == GameManager.GameStatusList.Ready 
			&& gameObject.activeSelf 
		){
			destroyed = true;
			
			manager.OnIceCreate();
			
			StartCoroutine(StartFreeze(angry));
		}
	}
	
	/// <summary>
	/// A cherry first grows to 2.5 at z 0.75. Every piece then shrinks by 0.1 per frame until 0.1
	/// or less; from 1.05 that takes ten frames. The ice cube grows from 0.1 to 1 at 0.1 per frame
	/// and takes the cell with map value 26. Freezing a cherry ends the game.
	/// </summary>
	private IEnumerator StartFreeze(bool angry)
	{	
		Level level = manager.getLevel();
		hintActive = false;
		if(selectObject)
		{
			Destroy(selectObject);
		}
		
		if(isCherry())
		{
			transform.position = new Vector3(transform.position.x,transform.position.y,0.75f);
			while(transform.localScale.y < 2.5f)
			{
				var newScale = transform.localScale;
				newScale.x = newScale.y = newScale.y + 0.1f;
				transform.localScale = newScale;
				yield return null;
			}	
		}
		while(transform.localScale.y > 0.1f)
		{
			var newScale = transform.localScale;
			newScale.x = newScale.y = newScale.y - 0.1f;
			transform.localScale = newScale;
			yield return null;
		}
		GameObject item = (GameObject)Instantiate(IceCubePrefab, transform.position, Quaternion.identity);
		
		Vector3 scale = item.transform.localScale;
		scale.x = scale.y = 0.1f;
		item.transform.localScale = scale;
		
		IceCube newIceCube = item.GetComponent<IceCube>();
		newIceCube.column = column;
		newIceCube.row = row;
		newIceCube.angry = angry;
		
		if(item)
		{
			level.setLevelMapItemAtLocation(column, row, 26);
			
			bool isScaledUp = false;
			while(!isScaledUp)
			{
				if(item)
				{
					Vector3 newScale = item.transform.localScale;
					newScale.x = newScale.y = newScale.y + 0.1f;
					item.transform.localScale = newScale;
					
					if(item.transform.localScale.y >= 1f )
					{
						isScaledUp = true;
					}
				}
				else
				{
					isScaledUp = true;
				}
				yield return null;
			}
		}
		
		level.setFruitLocation(column,row, null);
		level.setGameObjectLocation(column, row, item);
		
		//cache this fruit
		PoolManager.getInstance().cacheFruit(this);
		
		manager.CheckGameOver();
		manager.onFruitReady();
		
		if( isCherry() )
		{
			manager.GameOver();
		}
		yield return null;
	}
	
	#region Util Methods
	public bool isLocked()
	{
		return manager.getLevel().IsCellLocked(column,row);
	}
	/// <summary>
	/// True only for the exact tag "Cherries".
	/// </summary>
	public bool isCherry()
	{
		if(tag == "Cherries")
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Depends on the Bomb component cached in Start.
	/// </summary>
	public bool isBomb()
	{
		if(bombRef)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// A piece counts as landed only when alive, exactly on its cell, and either in a locked cell
	/// or with no empty cell below or diagonally below. The exact float comparison works because
	/// MoveToPosition clamps positions to whole numbers.
	/// </summary>
	public bool isFruitLanded()
	{
		if(destroyed == true)
		{
			return false;
		}
		//still move
		if( row != transform.position.y || column != transform.position.x)
		{
			return false;
		}
		//still on a way down
		if( manager.getLevel().IsCellLocked(column,row) == false  
			&& ( manager.getLevel().IsCellEmpty(column, row-1) == true || 
				 manager.getLevel().IsCellEmpty(column-1, row-1) == true  ||
				 manager.getLevel().IsCellEmpty(column+1, row-1) == true  ) 
		)
		{	
			return false;
		}
		
		return isLanded;
	}
	#endregion
}
