/*
 * Shows the level's objectives on a board that slides down from above the screen when the
 * component wakes, then slides back up and removes itself when its invisible OK area is pressed.
 * Awake queries the level through the game manager, fills up to three objective lines, loads the
 * board texture that matches their count, sizes the board and starts showObjectives. OnGUI draws
 * everything at yPosition, which the coroutines move. showObjectives also sets ShowTasks and grows
 * taskFontSize. SlideUp and onExitClick both unload Board and set it to null, which stops OnGUI
 * from drawing.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuiObjectives : MonoBehaviour
{
	/// <summary>
	/// While false, pressing the OK area does nothing, because SlideUp skips its whole body.
	/// </summary>
	public bool				IsActive			= true;
	/// <summary>
	/// Chosen in Awake from taskCount, and set to null by SlideUp and onExitClick; OnGUI draws
	/// nothing while it is null.
	/// </summary>
	private Texture			Board;
	public	AudioClip		ClickSound;
	public	Texture			Ruby;

	private float			boardWidth;
	private float			boardHeight;
	private float			boardLeft;
	/// <summary>
	/// Top edge of the board in pixels. It starts one full screen height above the top, so the
	/// board is off screen until showObjectives moves it down to 0.
	/// </summary>
	private float			yPosition;
	public	AudioClip		DropSound;

	public	Font			font;

	/// <summary>
	/// Each frame the board moves boardHeight / dropFrames pixels, so it covers its own height in
	/// about 30 frames.
	/// </summary>
	private float			dropFrames			= 30;

	private GameManager		manager;
	private bool			ShowTasks			= false;
	/// <summary>
	/// Stays 1 unless at least two lines are filled, so a level with no objectives still gets the
	/// one-line board with an empty line.
	/// </summary>
	private int				taskCount			= 1;
	/// <summary>
	/// Grows from 1 up to the medium font size after the slide-in, so the lines appear to grow in;
	/// OnGUI floors it to an int.
	/// </summary>
	private float			taskFontSize		= 1;
	private string			task1				= string.Empty;
	private string			task2				= string.Empty;
	private string			task3				= string.Empty;
	/// <summary>
	/// Stops onExitClick from running again if Escape is pressed during its half-second wait.
	/// </summary>
	private bool			IsExisting			= false;
	/// <summary>
	/// Set on the first accepted press so later presses of the OK area don't start more slide-out
	/// coroutines.
	/// </summary>
	private bool			isClosing			= false;

	void Update ()
	{
		// check for escape key
		if ( (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player) && Input.GetKeyDown(KeyCode.Escape ) )
			StartCoroutine( onExitClick() );
	}

	void Awake ()
	{
		// Every query below goes through this manager and its current level, so they must be ready
		// before this component wakes.
		manager = GameManager.getInstance();
		// set up the objectives
		// target score
		if ( manager.getLevel().IsScoreObjective() )
		{
			task1 = "Target Score: " + manager.getLevel().getScoreGoal();
		}
		// cherries
		if ( manager.getLevel().GetCherriesCount() > 0 )
		{
			// Only the score objective comes before this one, so only task1 can already be taken.
			if ( task1 == string.Empty )
				task1 = "Save cherries";
			else
				task2 = "Save cherries";
		}
		// puzzle
		if ( manager.getLevel().GetPuzzleIndex() > -1 )
		{
			// Every later objective takes the first empty slot of the three, in the fixed order of
			// these blocks. Once all three are full, later objectives are not shown: with a score
			// goal, cherries and a puzzle, "Clear All Blocks" is dropped.
			if ( task1 == string.Empty )
				task1 = "Resolve The Puzzle";
			else if ( task2 == string.Empty )
				task2 = "Resolve The Puzzle";
			else if ( task3 == string.Empty )
				task3 = "Resolve The Puzzle";
		}
		// clear blocks
		if ( manager.getLevel().getTotalBlocks() > 0 || manager.getLevel().GetFanCount() > 0 )
		{
			if ( task1 == string.Empty )
				task1 = "Clear All Blocks";
			else if ( task2 == string.Empty )
				task2 = "Clear All Blocks";
			else if ( task3 == string.Empty )
				task3 = "Clear All Blocks";
		}
		// Vegetables
		if ( manager.getLevel().GetMaxVegetables() > 0 )
		{
			string vegTask = "Collect 1 Vegetable";
			// A count of one keeps the singular text. Above one, the count goes into the text,
			// e.g. 3 gives "Collect 3 Vegetables".
			if ( manager.getLevel().GetMaxVegetables() > 1 )
			{
				vegTask = "Collect " + manager.getLevel().GetMaxVegetables() + " Vegetables";
			}
			// apply task
			if ( task1 == string.Empty )
				task1 = vegTask;
			else if ( task2 == string.Empty )
				task2 = vegTask;
			else if ( task3 == string.Empty )
				task3 = vegTask;
		}
		// spiders
		int spiderCount = manager.getLevel().getItemCountInMap(52) + manager.getLevel().getItemCountInMap(55) + manager.getLevel().getItemCountInMap(56) + manager.getLevel().getItemCountInMap(57);
		// The counts of the listed map item ids are summed. A total of one gives the singular text
		// and anything more gives the plural.
		if ( spiderCount > 0 )
		{
			string spiderTask = "Zap The Spider";
			if ( spiderCount > 1 )
			{
				spiderTask = "Zap Spiders";
			}
			// apply task
			if ( task1 == string.Empty )
				task1 = spiderTask;
			else if ( task2 == string.Empty )
				task2 = spiderTask;
			else if ( task3 == string.Empty )
				task3 = spiderTask;
		}
		// wizards
		int wizardCount = manager.getLevel().getItemCountInMap(59) + manager.getLevel().getItemCountInMap(60);
		if ( wizardCount > 0 )
		{
			string wizardTask = "Defeat The Witch";
			if ( wizardCount > 1 )
			{
				wizardTask = "Defeat Witches";
			}
			// apply task
			if ( task1 == string.Empty )
				task1 = wizardTask;
			else if ( task2 == string.Empty )
				task2 = wizardTask;
			else if ( task3 == string.Empty )
				task3 = wizardTask;
		}
		// ghosts
		int ghostCount = manager.getLevel().getItemCountInMap(58) + manager.getLevel().getItemCountInMap(61) + manager.getLevel().getItemCountInMap(62);
		if ( ghostCount > 0 )
		{
			string ghostTask = "Banish The Ghost";
			if ( ghostCount > 1 )
			{
				ghostTask = "Banish Ghosts";
			}
			// apply task
			if ( task1 == string.Empty )
				task1 = ghostTask;
			else if ( task2 == string.Empty )
				task2 = ghostTask;
			else if ( task3 == string.Empty )
				task3 = ghostTask;
		}
		// count fish
		if ( manager.getLevel().GetLevelTargetFish() > 0 )
		{
			string fishTask = "Catch " + manager.getLevel().GetLevelTargetFish() + " Fish";
			// apply task
			if ( task1 == string.Empty )
				task1 = fishTask;
			else if ( task2 == string.Empty )
				task2 = fishTask;
			else if ( task3 == string.Empty )
				task3 = fishTask;
		}
		// seahorses
		int horseCount = manager.getLevel().getItemCountInMap(67);
		if ( horseCount > 0 )
		{
			string horseTask = "Stop the Seahorse";
			if ( horseCount > 1 )
			{
				horseTask = "Stop Seahorses";
			}
			// apply task
			if ( task1 == string.Empty )
				task1 = horseTask;
			else if ( task2 == string.Empty )
				task2 = horseTask;
			else if ( task3 == string.Empty )
				task3 = horseTask;
		}
		// crabs
		int crabCount = manager.getLevel().getItemCountInMap(69);
		if ( crabCount > 0 )
		{
			string crabTask = "Hunt the Crab";
			if ( crabCount > 1 )
			{
				crabTask = "Hunt Crabs";
			}
			// apply task
			if ( task1 == string.Empty )
				task1 = crabTask;
			else if ( task2 == string.Empty )
				task2 = crabTask;
			else if ( task3 == string.Empty )
				task3 = crabTask;
		}
		// pufferfish
		int pufferCount = manager.getLevel().getItemCountInMap(70) + manager.getLevel().getItemCountInMap(71);
		if ( pufferCount > 0 )
		{
			string pufferTask = "Hunt the Pufferfish";
			if ( pufferCount > 1 )
			{
				pufferTask = "Hunt Pufferfish";
			}
			// apply task
			if ( task1 == string.Empty )
				task1 = pufferTask;
			else if ( task2 == string.Empty )
				task2 = pufferTask;
			else if ( task3 == string.Empty )
				task3 = pufferTask;
		}

		// count tasks
		if ( task1 != string.Empty && task2 != string.Empty )
			taskCount = 2;
		// Slots fill in order, so task2 is only set when task1 is. One filled line or none leaves
		// taskCount at 1.
		if ( task1 != string.Empty && task2 != string.Empty && task3 != string.Empty )
			taskCount = 3;

		// board
		switch ( taskCount )
		{
		case 2:
			Board = Resources.Load("GamePlay/objectives") as Texture;				// with 2 tasks
			break;
		case 3:
			Board = Resources.Load("GamePlay/objectives3") as Texture;				// with 3 tasks
			break;
		default:
			Board = Resources.Load("GamePlay/Objective") as Texture;				// with 1 task
			break;
		}

		// The board takes 80% of the screen width and keeps the texture's aspect ratio. On a 1000
		// px wide screen with a 500×400 texture, it is 800 wide, 640 high and 100 from the left.
		boardWidth = Screen.width * 0.8f;
		boardHeight = Board.height * boardWidth / Board.width;
		boardLeft = (Screen.width - boardWidth) / 2;
		yPosition = -Screen.height;

		// slide in the objectives
		StartCoroutine( showObjectives() );
	}

	void OnGUI()
	{
		// check board
		if ( Board == null )
			return;
		// set the depth
		GUI.depth = 11;
		// draw the board
		GUI.DrawTexture (new Rect (boardLeft, yPosition , boardWidth , boardHeight) , Board, ScaleMode.StretchToFill , true);

		// level text
		string levelString = "Level: " + manager.getLevel().getLevel();
		// Level 0 swaps the heading and rewrites task1 every frame. taskCount was fixed in Awake,
		// so this changes only the text of the first line, not the board layout.
		if ( manager.getLevel().getLevel( ) == 0 )
		{
			levelString = "Challenge Mode";
			task1 = "Aim for higher score!";
		}
		GUIStyle style = new GUIStyle();
		style.normal.textColor = Color.black;
		style.font = font;
		style.alignment = TextAnchor.MiddleCenter;
		// Every position is a fraction of the board's size, so the layout scales with the board.
		// With only one objective, its line sits 0.18 of the board height below this heading.
		Rect levelPosition = new Rect( boardLeft + boardWidth * 0.13f, yPosition + boardHeight * 0.22f, boardWidth * 0.77f, boardHeight * 0.2f);
		// 1 task
		if ( taskCount == 1 )
		{
			// objectives
			if ( ShowTasks )
			{
				style.fontSize = Mathf.FloorToInt(taskFontSize);
				GUI.Label( new Rect( levelPosition.x, levelPosition.y + boardHeight * 0.18f, levelPosition.width, levelPosition.height ),
				          task1, 
				          style
				          );
			}
			
			// level text
			style.fontSize = Util.getFontSize ( Util.FontSizeMode.Bigger );
			style.normal.textColor = Color.white;
			
			// Four white copies offset by ±1 and ±2 pixels go under the black text drawn last,
			// which gives the heading a white edge.
			GUI.Label( new Rect( levelPosition.x + 1, levelPosition.y + 1, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			GUI.Label( new Rect( levelPosition.x + 2, levelPosition.y + 2, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			GUI.Label( new Rect( levelPosition.x - 1, levelPosition.y - 1, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			GUI.Label( new Rect( levelPosition.x - 2, levelPosition.y - 2, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			style.normal.textColor = Color.black;
			
			
			// The OK button below has empty text and a plain style, so it is an invisible hit area
			// over the button painted on the board art.
			GUI.Label( levelPosition,
			          levelString, 
			          style
			          );
			// exit( ok ) button
			if ( GUI.Button( new Rect (boardLeft + boardWidth * 0.24f , yPosition + boardHeight * 0.80f, boardWidth * 0.56f, boardHeight * 0.18f), string.Empty, style) )
			{
				// slide out
				StartCoroutine( SlideUp() );
			}
		}
		// 2 tasks
		if ( taskCount == 2 )
		{
			// objectives
			if ( ShowTasks )
			{
				style.fontSize = Mathf.FloorToInt(taskFontSize);
				GUI.Label( new Rect( boardLeft + boardWidth * 0.13f, yPosition + boardHeight * 0.29f, boardWidth * 0.77f, boardHeight * 0.2f),
				          task1,
				          style
				          );
				GUI.Label( new Rect( boardLeft + boardWidth * 0.13f, yPosition + boardHeight * 0.46f, boardWidth * 0.77f, boardHeight * 0.2f ),
				          task2,
				          style
				          );
			}
			
			// level text
			levelPosition.y = yPosition + boardHeight * 0.15f;
			style.fontSize = Util.getFontSize ( Util.FontSizeMode.Bigger );
			style.normal.textColor = Color.white;
			GUI.Label( new Rect( levelPosition.x + 1, levelPosition.y + 1, levelPosition.width, levelPosition.height ),
			          
			          levelString, 
			          
			          style
			          );
			GUI.Label( new Rect( levelPosition.x + 2, levelPosition.y + 2, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			GUI.Label( new Rect( levelPosition.x - 1, levelPosition.y - 1, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			GUI.Label( new Rect( levelPosition.x - 2, levelPosition.y - 2, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			style.normal.textColor = Color.black;
			GUI.Label( levelPosition,
			          levelString, 
			          style
			          );
			// exit( ok ) button
			if ( GUI.Button( new Rect (boardLeft + boardWidth * 0.25f , yPosition + boardHeight * 0.82f, boardWidth * 0.55f, boardHeight * 0.17f), string.Empty, style) )
			{
				// slide out
				StartCoroutine( SlideUp() );
			}
		}
		// 3 tasks
		if ( taskCount == 3 )
		{
			// objectives
			if ( ShowTasks )
			{
				style.fontSize = Mathf.FloorToInt(taskFontSize);
				GUI.Label( new Rect( boardLeft + boardWidth * 0.13f, yPosition + boardHeight * 0.27f, boardWidth * 0.77f, boardHeight * 0.2f),
				          task1,
				          style
				          );
				GUI.Label( new Rect( boardLeft + boardWidth * 0.13f, yPosition + boardHeight * 0.42f, boardWidth * 0.77f, boardHeight * 0.2f ),
				          task2,
				          style
				          );
				GUI.Label( new Rect( boardLeft + boardWidth * 0.13f, yPosition + boardHeight * 0.56f, boardWidth * 0.77f, boardHeight * 0.2f ),
				          task3,
				          style
				          );
			}
			
			// level text
			levelPosition.y = yPosition + boardHeight * 0.2f;
			style.fontSize = Util.getFontSize ( Util.FontSizeMode.Bigger );
			// The net offset is 0.2 − 0.05 = 0.15 of the board height, the same heading position
			// as the two-line board.
			levelPosition.y -= boardHeight * 0.05f;
			style.normal.textColor = Color.white;
			GUI.Label( new Rect( levelPosition.x + 1, levelPosition.y + 1, levelPosition.width, levelPosition.height ),
			          
			          levelString, 
			          
			          style
			          );
			GUI.Label( new Rect( levelPosition.x + 2, levelPosition.y + 2, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			GUI.Label( new Rect( levelPosition.x - 1, levelPosition.y - 1, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			GUI.Label( new Rect( levelPosition.x - 2, levelPosition.y - 2, levelPosition.width, levelPosition.height ),
			          levelString, 
			          style
			          );
			style.normal.textColor = Color.black;
			GUI.Label( levelPosition,
			          levelString, 
			          style
			          );
			// exit( ok ) button
			if ( GUI.Button( new Rect (boardLeft + boardWidth * 0.24f , yPosition + boardHeight * 0.82f, boardWidth * 0.54f, boardHeight * 0.17f), string.Empty, style) )
			{
				// slide out
				StartCoroutine( SlideUp() );
			}
		}
	}

	private IEnumerator showObjectives()
	{
		// sound effect
		manager.PlaySound(DropSound, 1.0f);
		// slide down
		while ( yPosition < 0 )
		{
			// With boardHeight 600 the step is 20 px per frame, so moving in from −1280 takes 64
			// frames.
			yPosition += boardHeight / dropFrames;
			yield return null;
		}
		// The last step can overshoot past 0, so the board is snapped exactly to the top.
		yPosition = 0 ;
		taskFontSize = 1;
		ShowTasks = true;
		// delay a bit
		yield return new WaitForSeconds(0.01f);
		// fade tasks in
		int maxFontSize = Util.getFontSize ( Util.FontSizeMode.Medium );
		while ( taskFontSize < maxFontSize )
		{
			// Screen.width / 5 is integer division, giving a rate per second. On a 720 px wide
			// screen that is 144 per second, so growing from 1 to a size of 36 takes about a
			// quarter second; the clamp stops it at the maximum.
			float newValue = taskFontSize + (Screen.width / 5) * Time.deltaTime ;
			if ( newValue > maxFontSize )
				newValue = maxFontSize;
			taskFontSize = newValue;
			yield return null;
		}
		
		yield return null;
	}

	private IEnumerator SlideUp()
	{
		if ( !isClosing )
		{
			if ( IsActive )
			{
				isClosing = true;
				// sound effect
				manager.PlaySound(ClickSound, 1.0f);
				// slide up
				while ( yPosition > -Screen.height )
				{
					yPosition -= boardHeight / dropFrames;
					yield return null;
				}
				// unload resources
				Resources.UnloadAsset( Board );
				Board = null;
				Resources.UnloadUnusedAssets ();
				System.GC.Collect();
				// destroy game object
				Destroy(gameObject);
			}
		}

		yield return null;
	}

	private IEnumerator onExitClick()
	{
		if ( !IsExisting )
		{
			// we are exiting
			IsExisting = true;
			// play sound
			manager.PlaySound( ClickSound , 1.0f );									// Click sound
			Resources.UnloadAsset( Board );
			Board = null;
			// Clean up
			Resources.UnloadUnusedAssets ();
			System.GC.Collect();
			// The delay lets the click sound play before the manager is killed and the level map
			// scene replaces this one.
			yield return new WaitForSeconds(0.5f);
			// Here comes the fun part, we destroy our game manager...
			manager.Kill();
			// load the level map
			Application.LoadLevel( "LevelMap" );
		}
	}
}
