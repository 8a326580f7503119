/*
 * Runs one match-three board scene. It loads the current level, builds fruit and obstacle objects
 * from the level's map codes, and turns mouse clicks, drags and touch swipes into swaps of
 * neighbouring fruits. It also resolves matches, refills columns from the top and draws the header
 * HUD with immediate-mode GUI. Start calls LoadLevel, which resets state and starts StartLevel;
 * StartLevel waits for the intro prefabs, then runs spawn, which sets GameStatus to Ready. While
 * Ready, each Update counts down time, handles input, checks the completion conditions and calls
 * dropFruits. swapFruit, findMatches and the public On… and onFruit… methods feed back into
 * dropFruits and findMatches. The shared level object holds the map codes, fruit grid, score and
 * moves, while GameStatus, allowMove, isSwapping and isSpawning decide which steps may run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;

public class GameManager : MonoBehaviour {

	//GUI Assets
	public GameObject Background;
	public Font font;
	public Texture clock;
	public Texture moves;
	public Texture vegetablesIcon;
	public Texture ScoreBarBackground;
	public Texture GamePlayHeaderTexture;
	public Texture FishIcon;
	
	//Game Data
	private bool testMode = false;
	private bool RepeatTest = false;

	//GamePrefabs
	public GameObject cellBackground;
	
	/// <summary>
	/// Fruit prefabs indexed by kind. Random picks only use the first level.getFruitCount()
	/// entries. Map code 101 always takes entry 0, and addFruitBox maps indexes 0 to 5 onto box
	/// colours.
	/// </summary>
	public GameObject[] fruits;
	/// <summary>
	/// These prefab fields start empty. Each is loaded from Resources the first time a method needs
	/// it and then reused, so every prefab is loaded at most once per GameManager.
	/// </summary>
	private GameObject CratePrefab;
	private GameObject WallPrefab;
	private GameObject ChainedWallPrefab;
	private GameObject LockedWallPrefab;
	private GameObject MysteryCratePrefab;
	private GameObject CrabPrefab;
	private GameObject BlueBoxPrefab;
	private GameObject GreenBoxPrefab;
	private GameObject RedBoxPrefab;
	private GameObject OrangeBoxPrefab;
	private GameObject WhiteBoxPrefab;
	private GameObject YellowBoxPrefab;
	private GameObject GlassPrefab;
	private GameObject puzzlePrefab;
	private GameObject IcePrefab;
	private GameObject BombPrefab;
	/// <summary>
	/// The effect prefabs below are assigned in the inspector rather than loaded lazily.
	/// RubyBeamEffect must carry a UVAnimation component, because AddRubyBeam reads it without a
	/// null check.
	/// </summary>
	public GameObject JuiceExplosionEffect;
	public GameObject JugExplosionEffect;
	public GameObject RubyBeamEffect;
	public GameObject RubyExplosionEffect;
	private GameObject ClamPrefab;
	private GameObject SeaShellPrefab;
	private GameObject CoralPrefab;
	private GameObject StarFishPrefab;
	private GameObject SeaHorsePrefab;
	private GameObject PuffFishPrefab;
	private GameObject fanPrefab;
	private GameObject fanSwitchPrefab;
	public GameObject pumpkinPrefab;
	public GameObject WebPrefab;
	private GameObject AngryWallPrefab;
	private GameObject AngryStonePrefab;
	private GameObject SpiderPrefab;
	private GameObject RedSpiderPrefab;
	private GameObject TarantulaPrefab;
	private GameObject GhostPrefab;
	private GameObject BlackGhostPrefab;
	private GameObject WitchPrefab;
	
	

	//Sounds
	public AudioClip ClickSound;
	/// <summary>
	/// findMatches plays entries 0 to 6 at the combo thresholds, so this array needs at least seven
	/// clips.
	/// </summary>
	public AudioClip[] ComboSounds;
	public AudioClip HitEffectNormalSound;
	public AudioClip HitMatch4Sound;
	public AudioClip HitMatchJugSound;
	public AudioClip HitMatchRubySound;
	public AudioClip HitRowSound;
	public AudioClip JugExplodeSound;
	public AudioClip RubyExplodeSound;
	public AudioClip NoMatchSound;
	public AudioClip DropSound;
	public AudioClip PauseSound;
	public AudioClip GlassSound;
	public AudioClip BrickSound;
	public AudioClip VegetableLandSound;
	public AudioClip PuzzleTurnSound;
	public AudioClip IceCreateSound;
	public AudioClip IceBreakSound;
	public AudioClip TimeBonusSound;
	public AudioClip FanSwitchSound;
	public AudioClip BombExplosionSound;
	public AudioClip UnlockSound;
	public AudioClip ChainBreakSound;
	public AudioClip WallCrackSound;
	public AudioClip WallHealSound;
	public AudioClip WebDestroySound;
	public AudioClip SpiderKillSound;
	public AudioClip CoralSpreadSound;
	
	/// <summary>
	/// Alternates between 0 and 1, so that each time the combo count reaches 4 the feedback
	/// switches between message/sound 0 and message/sound 1.
	/// </summary>
	public int LastFeedBackSound;

	//Game variables
	public enum GameStatusList{Init, Loading, Ready, Paused, TimeUp, OutOfMoves, Failed, Completed, Shop};
	/// <summary>
	/// Update handles input, the timer, refilling and the completion check only while the status is
	/// Ready. Init covers loading and reshuffling, and Paused makes Update return right after
	/// stopping the music.
	/// </summary>
	public GameStatusList GameStatus = GameStatusList.Init;

	//GameObjects
	private List<GuiMessage> guiMessages = new List<GuiMessage>();
	/// <summary>
	/// displayScore and displayPercent trail the real score and goal percentage, so the HUD counts
	/// up smoothly instead of jumping.
	/// </summary>
	private int displayScore = 0;
	private float displayPercent = 0;
	private Level level;
	/// <summary>
	/// The fruit picked by a press or touch. It is cleared when the button or touch is released and
	/// when swapFruit starts.
	/// </summary>
	private Fruit selectedFruit;
	/// <summary>
	/// Seconds since the last input or hint. Update shows a hint when this passes 8 seconds, or 0.3
	/// seconds in test mode.
	/// </summary>
	private float hintCounter = 0f;
	public static bool VerticalHitDirect = false;
	/// <summary>
	/// Guards swapFruit so only one swap coroutine runs at a time. Every caller sets it to true
	/// before StartCoroutine, and swapFruit clears it on exit. LoadLevel and spawn also reset it,
	/// because StopAllCoroutines can stop a swap before it reaches the end.
	/// </summary>
	public bool isSwapping=false;
	/// <summary>
	/// When false, input, the pause and shop buttons, and new power-up creation are all off.
	/// LevelCompleted and TimeUp set it to false, and spawn sets it back to true.
	/// </summary>
	public bool allowMove=true;
	/// <summary>
	/// True while spawn is building the board, which lets OnGUI draw the HUD even though GameStatus
	/// is still Init.
	/// </summary>
	private bool isSpawning = false;
	/// <summary>
	/// Counts every fruit dropped in from the top. The bomb, juice, jug and time-bonus schedules
	/// are taken modulo this counter, and LoadLevel does not reset it.
	/// </summary>
	private int dropFruitCounter = 0;
	/// <summary>
	/// Column that received the last pepper, so two peppers in a row never drop into the same
	/// column. The starting value of -1 lets the first pepper use any column.
	/// </summary>
	private int vegetableDropColumn = -1;
	public bool GravityActive = true;

	/// <summary>
	/// Number of fruits the next spawn turns into powerUp 3. Whatever is left after the board is
	/// filled goes into LevelFactory.RubyCount.
	/// </summary>
	public int BoostCount=0;

	/// <summary>
	/// The fish now crossing the board, set by dropFruit. HitGhosts hits it when it lies within 0.6
	/// cells of a hit cell.
	/// </summary>
	public Fish ActiveFish;

	//Sound Settings
	public int MusicVolume = 100;
	/// <summary>
	/// These are the second and third AudioSource components on this object. The first one is the
	/// `audio` source used for background music.
	/// </summary>
	private AudioSource HeartBeatSound;
	private AudioSource FanSound;

	// Singleton instance
	private static GameManager instance = null;
	
	/// <summary>
	/// Awake needs at least three AudioSource components on this object, in order, because it takes
	/// indexes 1 and 2 without checking the count. Setting instance here means getInstance never
	/// has to search by tag while this object exists.
	/// </summary>
	void Awake () 
	{
		achievements = Achievements.getInstance();

		instance = this;

		AudioSource[] audios = GetComponents<AudioSource>();
		
		HeartBeatSound = audios[1];
		FanSound = audios[2];
	}

	Achievements achievements;

	// Use this for initialization
	void Start ()
	{
		// The loading screen is optional, so it is only hidden when Loading.getInstance returns an
		// object.
		Loading loading = Loading.getInstance();
		
		if(loading != null)
		{
			loading.Hide();
		}

		// Height divided by width, floored at 1.59 so that wide screens are not squeezed. A
		// 1080x1920 portrait screen gives 1.778, so the size is 8.0; a 768x1024 screen gives
		// 1.333, which is raised to 1.59, so the size is 7.155. LoadLevel sets the camera again
		// from the level's column count.
		float aspectRatio = (float)Screen.height/(float)Screen.width;

		if(aspectRatio<1.59f)
		{
			aspectRatio = 1.59f;
		}

		Camera.main.orthographicSize = aspectRatio * 4.5f;
		Camera.main.transform.position = new Vector3(4f,4f,0f);	

		GUITexture bgi = Background.GetComponent<GUITexture>();

		// Chapters 2 and 3 have their own backgrounds, and every other chapter number falls to the
		// default forest texture.
		switch(LevelFactory.CurrentChapter)
		{
			default:
				bgi.texture = Resources.Load("Backgrounds/GreenForest") as Texture;
			break;
			case 2:
				bgi.texture = Resources.Load("Backgrounds/GhostTown") as Texture;
			break;
			case 3:
				bgi.texture = Resources.Load("Backgrounds/BlueOcean") as Texture;
			break;
		}

		// The inset is centred on the GUITexture's anchor and sized to the whole screen, so the
		// background always fills the view.
		Rect r = new Rect(-Screen.width/2,-Screen.height/2,Screen.width,Screen.height);
		
		bgi.pixelInset = r;


		// Volume is stored as 0–100 and AudioSource.volume expects 0–1, so 75 becomes 0.75.
		MusicVolume = LevelFactory.MusicVolume;
		audio.volume = MusicVolume / 100f;

		// The number passed in only selects the "Coming Soon" branch. LoadLevel and StartLevel
		// both load LevelFactory.CurrentLevel.
		LoadLevel(LevelFactory.CurrentLevel);	
	}

	/// <summary>
	/// The order each frame is: sync the volume, stop for pause, handle mouse input while Ready,
	/// handle single touches, check for completion, refill columns, and advance the hint timer.
	/// </summary>
	void  Update ()
	{
		// The volume is read again every frame, so a change made in another menu takes effect
		// without a restart.
		if(MusicVolume != LevelFactory.MusicVolume)
		{
			MusicVolume = LevelFactory.MusicVolume;
			audio.volume = MusicVolume / 100f;
		}

		if(GameStatus == GameStatusList.Paused)
		{
			if(audio.isPlaying)
				audio.Stop();

			return;
		}

		if(GameStatus == GameStatusList.Ready && allowMove)
		{	
			if(!audio.isPlaying)
				audio.Play();

			// A maximum time limit of -1 or lower means the level has no clock. Otherwise the
			// remaining time falls by the frame time; when it goes below zero it is pinned at 0
			// and TimeUp changes the status, so this branch stops on the next frame.
			if(getLevel().getMaxTimeLimit()>-1)
			{
				float TimeLimit = level.getTimeLimit() - Time.deltaTime;
				
				if(TimeLimit<0){TimeLimit=0;TimeUp();}
				
				level.setTimeLimit(TimeLimit);
				
			}
			
			// On Android and BlackBerry the Escape key code reports the back button, which pauses
			// the game the same way the on-screen button does.
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.BlackBerryPlayer)
			{
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					PlaySound(PauseSound,1.0f);
					PauseGame(true);
				}
			}
			
			
			// While the button is held after a selection, a per-frame mouse axis beyond ±1 picks
			// the neighbour in that direction. Horizontal movement is checked first, so a diagonal
			// drag swaps sideways.
			if(selectedFruit!=null && Input.GetMouseButton(0))
			{
				Fruit target = null;
				
				if(Input.GetAxis("Mouse X")<(-1))
				{
					target = level.getFruitAtLocation(selectedFruit.column - 1, selectedFruit.row);
				}
				else if(Input.GetAxis("Mouse X")>(1))
				{
					target = level.getFruitAtLocation(selectedFruit.column + 1, selectedFruit.row);
				}
				else if(Input.GetAxis("Mouse Y")<(-1))
				{
					target = level.getFruitAtLocation(selectedFruit.column, selectedFruit.row - 1);
				}
				else if(Input.GetAxis("Mouse Y")>(1))
				{
					target = level.getFruitAtLocation(selectedFruit.column, selectedFruit.row + 1);					
				}
				else
				{
					target = null;
				}
				
				
				// The swap needs the board to be settled and the target to be unlocked. isSwapping
				// stops a held drag from starting a second coroutine on later frames.
				if(target)
				{
					hintCounter=0;
					
					if(level.AllFruitsLanded() && !target.isLocked())
					{
						if(!isSwapping)
						{
							isSwapping = true;
							StartCoroutine(swapFruit(selectedFruit, target));
						}

					}
				}
				
			}
			
			// Releasing the button always ends the selection, so the next press starts fresh.
			if(Input.GetMouseButtonUp(0))
			{
				if(selectedFruit)
				{
					selectedFruit.SetSelected(false);
				}
				
				selectedFruit = null;

			}
			
			// A click casts a ray from the camera, so fruits need colliders to be picked. If a
			// live selected fruit exists, the clicked fruit becomes the swap partner, and
			// swapFruit drops it when the two cells are not neighbours. If the earlier selection
			// has been destroyed or deactivated, the clicked fruit replaces it.
			if(Input.GetMouseButtonDown(0))
			{
				hintCounter=0;
				
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				
				if (Physics.Raycast(ray, out hit))
				{
					if(hit.transform.gameObject)
					{					
						Fruit fruit = hit.transform.gameObject.GetComponent<Fruit>();
						
						if(fruit)
						{
							if(GameStatus == GameStatusList.Ready)
							{
								if(level.AllFruitsLanded() && !fruit.isLocked())
								{
									if(selectedFruit)
									{	
										if(!selectedFruit.isDestroyed() && selectedFruit.gameObject.activeSelf)
										{
											if(!isSwapping)
											{
												isSwapping = true;
												StartCoroutine(swapFruit(selectedFruit, fruit));
											}
										}
										else
										{
											selectedFruit = fruit;
											fruit.SetSelected(true);
										}
									}
									else
									{
										selectedFruit = fruit;
										fruit.SetSelected(true);
									}
								}
							}							
						}
					}
				}
			}
		}
		
		// Touch is handled outside the mouse block and checks Ready and allowMove itself. Only
		// single-finger touches count. The Began phase selects a fruit; later phases read the
		// finger's movement for that frame.
		if (Input.touchCount == 1 && GameStatus == GameStatusList.Ready && allowMove)
		{
			if(Input.GetTouch(0).phase == TouchPhase.Began)
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
				RaycastHit hit;
				
				if (Physics.Raycast(ray, out hit))
				{
					if(hit.transform.gameObject)
					{					
						Fruit fruit = hit.transform.gameObject.GetComponent<Fruit>();
						
						if(fruit && level.AllFruitsLanded() && !fruit.isLocked() && !fruit.isDestroyed() && fruit.gameObject.activeSelf)
						{
							selectedFruit = fruit;
							fruit.SetSelected(true);
						}
					}
				}
			}
			
			if(selectedFruit!=null)
			{		
				if(Input.GetTouch(0).phase != TouchPhase.Began && selectedFruit.gameObject.activeSelf && !selectedFruit.isDestroyed())
				{
					Touch touch = Input.GetTouch(0);
					
					Fruit targetNeighbor = null;
					
					// A swipe counts only once either axis moves 3 pixels or more in one frame,
					// and the larger axis wins. For example, a delta of (5, -2) picks column + 1.
					// If both axes move the same amount, no neighbour is chosen.
					if(Mathf.Abs(touch.deltaPosition.x) >= 3 || Mathf.Abs(touch.deltaPosition.y) >= 3 )
					{
						
						if(Mathf.Abs(touch.deltaPosition.x) > Mathf.Abs(touch.deltaPosition.y))
						{
							if(touch.deltaPosition.x > 0)
							{
								// The neighbour cell must not be locked. This is checked in
								// addition to the target fruit's own isLocked check below.
								if(!level.IsCellLocked(selectedFruit.column + 1, selectedFruit.row))
								{
									targetNeighbor = level.getFruitAtLocation(selectedFruit.column + 1, selectedFruit.row);
								}
							}
							else if(touch.deltaPosition.x < 0)
							{
								if(!level.IsCellLocked(selectedFruit.column - 1, selectedFruit.row))
								{
									targetNeighbor = level.getFruitAtLocation(selectedFruit.column - 1, selectedFruit.row);									
								}
							}
						}
						else if(Mathf.Abs(touch.deltaPosition.y) > Mathf.Abs(touch.deltaPosition.x))
						{
							if(touch.deltaPosition.y > 0)
							{
								if(!level.IsCellLocked(selectedFruit.column, selectedFruit.row + 1))
								{
									targetNeighbor = level.getFruitAtLocation(selectedFruit.column, selectedFruit.row + 1);
								}
							}
							else if(touch.deltaPosition.y < 0)
							{
								if(!level.IsCellLocked(selectedFruit.column, selectedFruit.row - 1))
								{
									targetNeighbor = level.getFruitAtLocation(selectedFruit.column, selectedFruit.row - 1);									
								}								
							}
						}
						
						if(targetNeighbor)
						{
							hintCounter=0;
								
							if(level.AllFruitsLanded() && !targetNeighbor.isLocked())
							{							
								if(!isSwapping)
								{
									isSwapping = true;
									StartCoroutine(swapFruit(selectedFruit, targetNeighbor));
								}
							}
						}
					}
				}	
			}
			
			// Ended and Canceled both clear the selection, so an interrupted touch cannot leave a
			// fruit highlighted.
			if(Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
			{
				if(selectedFruit)
				{
					selectedFruit.SetSelected(false);
				}
				
				selectedFruit = null;
			}			
		}


		if(GameStatus == GameStatusList.Ready)
		{
			// The level is done when the score goal is met or the level has no score objective,
			// and also all of these hold: no blocks left, no vegetables counted or present with
			// the "vegetable" tag, no fish left, and the puzzle solved. allowMove is cleared
			// first, so LevelCompleted starts only once.
			if(GameStatus == GameStatusList.Ready && (level.getScore()>=level.getScoreGoal() || !level.IsScoreObjective()))
			{
				if(level.getBlocksLeft()==0 && level.GetVegetables()<=0 && GameObject.FindGameObjectsWithTag("vegetable").Length ==0 && level.GetFishCount()<=0 && allowMove && level.GetPuzzleResolved())
				{
					allowMove = false;
					StartCoroutine(LevelCompleted());		
				}
			}

			// Refill is tried every frame. dropFruits only adds fruit to columns that allow a drop
			// and have landed.
			dropFruits();

			hintCounter += Time.deltaTime;

			if(testMode)
			{
				if(hintCounter>0.3f)
				{	
					showHint();
				}
			}
			else
			{
				// In normal play a hint shows after 8 idle seconds, but only on a settled board.
				// Otherwise the timer restarts, so falling fruit is never hinted.
				if(hintCounter>8f)
				{
					if(level.AllFruitsLanded())
					{
						showHint();
					}
					else
						hintCounter=0f;
				}
			}
		}
	}

	/// <summary>
	/// GUI.depth 12 places this HUD behind GUI drawn by scripts with a lower depth.
	/// </summary>
	void OnGUI()
	{
		GUI.depth = 12;

		GUIStyle style = new GUIStyle ();
		GUIStyle gameStyle = new GUIStyle ();
		gameStyle.font = font;
		gameStyle.normal.textColor = Color.white;

		// Only the head of the queue is shown. Its size grows with the frame count, which is
		// capped at 12: with a Big font size of 40, it is 5 at frame 1, 40 at frame 8 and 60 from
		// frame 12.
		if(this.guiMessages.Count > 0)
		{
			gameStyle.alignment = TextAnchor.MiddleCenter;
			AssemblyCSharp.GuiMessage guiMessage = this.guiMessages[0];
			
			guiMessage.frames++;
			
			if(guiMessage.frames>12)
				guiMessage.frames=12;
			
			gameStyle.fontSize = Mathf.FloorToInt((Util.getFontSize(Util.FontSizeMode.Big) * guiMessage.frames) /8);

			Color oldColor = GUI.color;
			
			oldColor.a = 0.5f;
			
			GUI.color = oldColor;
			
			// Five pairs of half-transparent copies, black offset down-right and gray offset
			// up-left by 1 to 5 pixels, give the coloured text a thick outline.
			for(int loop=1;loop<=5;loop++)
			{
				gameStyle.normal.textColor = Color.black;

				GUI.Label(new Rect(loop,loop,Screen.width,Screen.height),guiMessage.message, gameStyle);

				gameStyle.normal.textColor = Color.gray;
				
				GUI.Label(new Rect(-loop,-loop,Screen.width,Screen.height),guiMessage.message, gameStyle);
			}
			
			oldColor.a = 1f;
			GUI.color = oldColor;
			
			gameStyle.normal.textColor = guiMessage.color;

			GUI.Label(new Rect(0,0,Screen.width,Screen.height),guiMessage.message,gameStyle);
			
			// OnGUI can run more than once per frame (once per GUI event), and each call advances
			// the frame count and subtracts the frame time. The updated copy is stored back at
			// index 0 so the next call sees the new values.
			guiMessage.delay -= Time.deltaTime;
			
			this.guiMessages[0] = guiMessage;
			
			if(guiMessage.delay <= 0f)
				this.guiMessages.RemoveAt(0);
		}


		// Until the first spawn starts, nothing but queued messages is drawn.
		if(GameStatus == GameStatusList.Init && !isSpawning)
		{
			return;
		}

		// The header keeps its texture's aspect ratio at full screen width. For example, a
		// 1024x256 texture on a 1080-wide screen gives a header 270 pixels tall.
		Rect header = new Rect(0,0,Screen.width, GamePlayHeaderTexture.height * Screen.width / GamePlayHeaderTexture.width);

		GUI.DrawTexture(header,GamePlayHeaderTexture, ScaleMode.StretchToFill,true);

		// Closes a twentieth of the gap plus one point per call. From 0 towards 1000 the first
		// step adds 51, the next 48, and so on; the clamp below stops it from going past the real
		// score.
		if(displayScore<getLevel().getScore())
		{
			float difference = getLevel().getScore() - displayScore;
			displayScore += Mathf.FloorToInt(difference / 20);
			displayScore++;
		}
		
		if(displayScore>getLevel().getScore())
		{
			displayScore = getLevel().getScore();
		}
		
		
		// Progress towards the goal, capped at 100. For example, 1500 points against a 3000 goal
		// gives 50.
		float percent = (getLevel().getScore()*100) / getLevel().getScoreGoal();

		if(percent>100)
		{
			percent = 100;
		}
		
		// Eases towards the target by a fortieth of the gap plus 0.05. The extra 0.05 makes sure
		// it still reaches the target when the gap is tiny.
		if(displayPercent<percent)
		{
			float difference = percent - displayPercent;
			
			displayPercent += difference / 40;

			displayPercent += 0.05f;
		}
		
		if(displayPercent>percent)
		{
			displayPercent = percent;
		}

		gameStyle.normal.textColor = Color.black;
		
		gameStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Big);

		// The group starts with zero width and is then widened to the filled share of the bar. The
		// texture is still drawn at full bar width inside it, so the group clips it and shows just
		// the filled part.
		if(level.IsScoreObjective())
		{
			Rect barRect = new Rect(0,0,Screen.width /1.945f,header.height*0.405f);
			

			GUI.BeginGroup (new Rect (Screen.width /4.11f, header.height*0.595f, 0, header.height*0.405f) {width = barRect.width * Mathf.Clamp(displayPercent,0,100) / 100f });
			GUI.DrawTexture(barRect, ScoreBarBackground, ScaleMode.StretchToFill, true);
			GUI.EndGroup();
		}

		// Only one objective counter shows at a time: vegetables left come first, then fish, and
		// the score is shown only when neither applies.
		if(level.GetVegetables()>0)
		{
			gameStyle.alignment = TextAnchor.UpperLeft;
			
			GUI.DrawTexture(new Rect(header.width * 0.44f,header.height * 0.63f,header.height * 0.17f,header.height * 0.17f),vegetablesIcon, ScaleMode.ScaleToFit,true);
			
			GUI.Label(new Rect(header.width * 0.5f,header.height * 0.65f,Screen.width,header.height * 0.1f),"x "+level.GetVegetables(),gameStyle);
		}
		else if(level.GetFishCount()>0)
		{
			gameStyle.alignment = TextAnchor.UpperLeft;
			
			GUI.DrawTexture(new Rect(header.width * 0.4f,header.height * 0.63f,header.height * 0.27f,header.height * 0.22f),FishIcon, ScaleMode.ScaleToFit,true);
			
			GUI.Label(new Rect(header.width * 0.5f,header.height * 0.65f,Screen.width,header.height * 0.1f),"x "+level.GetFishCount(),gameStyle);
		}
		else
		{
			gameStyle.alignment = TextAnchor.UpperCenter;

			GUI.Label(new Rect(0,header.height * 0.65f,Screen.width,header.height * 0.1f),displayScore.ToString(),gameStyle);
		}


		if((GameStatus == GameStatusList.Ready || isSpawning))
		{
			// The pause button has an empty style, so it is an invisible hit area over the header
			// art.
			Rect pauseRect = new Rect(Screen.width * 0.85f,Screen.height * 0.017f,Screen.width * 0.12f,Screen.height * 0.08f);	
			
			if(allowMove)
			{
				if(GUI.Button(pauseRect,string.Empty,style))
				{
					PlaySound(PauseSound, 1.0f);				
					PauseGame(true);
				}
			}
		}
		else
		{
			// Outside play and spawning, the looping heartbeat and fan sources are stopped so they
			// do not keep sounding over menus or result screens.
			if(HeartBeatSound.isPlaying)
				HeartBeatSound.Stop();
			
			if(FanSound.isPlaying)
				FanSound.Stop();
		}

		gameStyle.normal.textColor = Color.white;
			
		// A maximum of 0 or more means moves are limited. With 5 or fewer moves left, the number
		// is hidden whenever the frame count divided by 15 is odd (frames 15–29, 45–59, …), so it
		// blinks.
		if(getLevel().getMaxMoves()>=0)
		{	
			GUI.DrawTexture(new Rect(Screen.width * 0.035f,header.height * 0.48f,Screen.width * 0.14f,Screen.width * 0.06f),moves, ScaleMode.ScaleToFit,true);
			
			gameStyle.alignment = TextAnchor.MiddleLeft;
			
			gameStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Bigger);			

			bool showMoves = true;
			
			if(level.getMoves()<=5)
			{
				if(Mathf.FloorToInt((Time.frameCount) / 15)%2==1)
				{
					showMoves = false;
				}
			}

			if(showMoves)
			{
				Rect moveRect = new Rect(Screen.width * 0.188f,header.height * 0.5f,Screen.width * 0.1f,Screen.width * 0.06f);
				
				gameStyle.normal.textColor = Color.white;
				
				// The two white copies offset by 1 and 2 pixels act as a shadow for the black (or
				// red, when moves are low) number drawn on top.
				GUI.Label(new Rect(moveRect.x + 1f,moveRect.y + 1f,moveRect.width,moveRect.height), getLevel().getMoves().ToString(), gameStyle);	
				GUI.Label(new Rect(moveRect.x + 2f,moveRect.y + 2f,moveRect.width,moveRect.height), getLevel().getMoves().ToString(), gameStyle);
				
				if(level.getMoves()<=5)
				{
					gameStyle.normal.textColor = Color.red;
				}	
				else
				{
					gameStyle.normal.textColor = Color.black;
				}
				
				GUI.Label(moveRect, getLevel().getMoves().ToString(), gameStyle);	
			}
			
		}		


		if(getLevel().getTimeLimit()>=0)
		{
			gameStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Bigger);

			GUI.DrawTexture(new Rect(Screen.width * 0.035f,header.height * 0.1f,Screen.width * 0.09f,Screen.width * 0.09f),clock, ScaleMode.ScaleToFit,true);

			gameStyle.alignment = TextAnchor.MiddleLeft;

			bool showClock = true;
			
			// At 10 seconds or less, the heartbeat loops and whole seconds blink in red every 20
			// frames. Above that, the heartbeat stops and the LevelFactory.FormatTime string is
			// drawn in black over a white shadow.
			if(getLevel().getTimeLimit()<=10)
			{

				if(!HeartBeatSound.isPlaying)
					PlayAudioSource(HeartBeatSound,true);

				if(Mathf.FloorToInt((Time.frameCount) / 20)%2==1)
				{
					showClock = false;
				}

				if(showClock)
				{
					Rect clockRect = new Rect(Screen.width * 0.14f,header.height * 0.1f,Screen.width * 0.16f,Screen.width * 0.1f);
				
					gameStyle.normal.textColor = Color.yellow;
					
					GUI.Label(new Rect(clockRect.x + 1f,clockRect.y + 1f,clockRect.width,clockRect.height), Mathf.FloorToInt(getLevel().getTimeLimit()).ToString(), gameStyle);	
					GUI.Label(new Rect(clockRect.x + 2f,clockRect.y + 2f,clockRect.width,clockRect.height), Mathf.FloorToInt(getLevel().getTimeLimit()).ToString(), gameStyle);
					
					gameStyle.normal.textColor = Color.red;
					
					GUI.Label(clockRect, Mathf.FloorToInt(getLevel().getTimeLimit()).ToString(), gameStyle);
				}
			}
			else
			{
				if(HeartBeatSound.isPlaying)
					HeartBeatSound.Stop();

				gameStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Big);

				Rect timerRect = new Rect(Screen.width * 0.14f,Screen.height * 0.02f,Screen.width * 0.16f,Screen.width * 0.1f);
				
				gameStyle.normal.textColor = Color.white;

				GUI.Label(new Rect(timerRect.x + 1f,timerRect.y + 1f,timerRect.width,timerRect.height), LevelFactory.FormatTime(getLevel().getTimeLimit()), gameStyle);	
				GUI.Label(new Rect(timerRect.x + 2f,timerRect.y + 2f,timerRect.width,timerRect.height), LevelFactory.FormatTime(getLevel().getTimeLimit()), gameStyle);
				
				gameStyle.normal.textColor = Color.black;
				
				GUI.Label(timerRect, LevelFactory.FormatTime(getLevel().getTimeLimit()), gameStyle);
			}
		}


		gameStyle.alignment = TextAnchor.MiddleCenter;
		
		gameStyle.normal.textColor = Color.black;

		// The ruby count is drawn twice in black, offset by one pixel each way, and then in white
		// on top, which gives it an outline.
		GUI.Label(new Rect(Screen.width * 0.03f + 1,header.height * 0.22f + 1,Screen.width,header.height * 0.2f),LevelFactory.RubyCount.ToString(),gameStyle);
		GUI.Label(new Rect(Screen.width * 0.03f - 1,header.height * 0.22f - 1,Screen.width,header.height * 0.2f),LevelFactory.RubyCount.ToString(),gameStyle);

		gameStyle.normal.textColor = Color.white;

		GUI.Label(new Rect(Screen.width * 0.03f,header.height * 0.22f,Screen.width,header.height * 0.2f),LevelFactory.RubyCount.ToString(),gameStyle);

		// Both invisible buttons open the same shop. Setting the status to Shop stops Update's
		// gameplay branch until something sets it back.
		if(GameStatus == GameStatusList.Ready && allowMove)
		{
			if(GUI.Button(new Rect(Screen.width * 0.32f,header.height * 0.1f,Screen.width * 0.12f,Screen.height * 0.08f),string.Empty,gameStyle))
			{
				PlaySound(ClickSound,1.0f);
				
				GameStatus = GameStatusList.Shop;
				
				Instantiate(Resources.Load("Prefabs/Shop") as GameObject, this.transform.position, Quaternion.identity);
			}

			if(GUI.Button(new Rect(Screen.width * 0.67f,header.height * 0.1f,Screen.width * 0.12f,Screen.height * 0.08f),string.Empty,gameStyle))
			{
				PlaySound(ClickSound,1.0f);
				
				GameStatus = GameStatusList.Shop;
				
				Instantiate(Resources.Load("Prefabs/Shop") as GameObject, this.transform.position, Quaternion.identity);
			}
		}

	}

	/// <summary>
	/// Floating text comes from a pooled ScoreText and is shown by id. The ids used here are 0–6
	/// for combos, 7 for level cleared, 8 for reshuffle, and 9–18 for the time announcement (8 plus
	/// whole minutes).
	/// </summary>
	public void ShowGuiMessage(int messageId)
	{		
		ScoreText scoreText = PoolManager.getInstance().getScoreText();
		
		scoreText.gameObject.SetActive(true);
		
		scoreText.ShowMessage(messageId);		
	}

	/// <summary>
	/// Queues a message that OnGUI draws after any already waiting. A frame count of 0 makes it
	/// start tiny and grow. The callBack argument is not stored.
	/// </summary>
	public void addGuiMessage(string strMessage, float delay, Color color, string callBack = "")
	{		
		AssemblyCSharp.GuiMessage guiMessage = new AssemblyCSharp.GuiMessage();
		guiMessage.message = strMessage;
		guiMessage.delay = delay;
		guiMessage.color = color;
		guiMessage.frames = 0;
		
		this.guiMessages.Add(guiMessage);	
	}

	/// <summary>
	/// Each call adds at most 100 points, so a 150-point hit counts as 100. The total is set on the
	/// level first, then the HUD counter animation and a pooled floating score at the given cell
	/// start.
	/// </summary>
	public void addScore(int score, float col, float row)
	{		
		if(score>100)
		{
			score = 100;
		}

		getLevel().setScore(getLevel().getScore() + score);

		StartCoroutine(showScoreEffect(level.getScore()));

		ScoreText scoreText = PoolManager.getInstance().getScoreText();
		
		scoreText.gameObject.SetActive(true);
		
		scoreText.ShowScore(score, col, row);		
	}

	/// <summary>
	/// Advances the HUD counter with the same easing as OnGUI, once per frame until it reaches
	/// Score. Both this and OnGUI can move displayScore in the same frame.
	/// </summary>
	IEnumerator showScoreEffect(int Score)
	{
		while(displayScore<Score)
		{
			float difference = Score - displayScore;
			displayScore += Mathf.FloorToInt(difference / 20);
			displayScore++;

			yield return null;
		}
		
		if(displayScore>getLevel().getScore())
		{
			displayScore = getLevel().getScore();
		}

		yield return null;
	}

	/// <summary>
	/// Each load costs a life, retries included, and LevelCompleted gives one back. The old board
	/// is cleared before StopAllCoroutines, and stopping the coroutines cancels any pending spawn,
	/// swap or completion sequence, which is why isSwapping is reset afterwards.
	/// </summary>
	public void LoadLevel(int levelNumber)
	{
		if(HeartBeatSound && HeartBeatSound.isPlaying)
			HeartBeatSound.Stop();

		selectedFruit = null;		

		GameStatus = GameStatusList.Init;
		LevelFactory.lives = LevelFactory.lives - 1;

		if(level!=null)
		{
			RemoveItems(false);
		}

		StopAllCoroutines();

		isSwapping = false;

		// Numbers past LevelFactory.MaxLevels only queue a long-lived "Coming Soon..." message.
		// The status stays Init and the board stays empty.
		if(levelNumber>LevelFactory.MaxLevels)
		{
			addGuiMessage("Coming Soon...",50,Color.white);
		}
		else
		{
			level = LevelFactory.loadLevel(LevelFactory.CurrentLevel);

			float aspectRatio = (float)Screen.height/(float)Screen.width;

			if(aspectRatio<1.59f)
			{
				aspectRatio = 1.59f;
			}

			// The camera is fitted to the level's width and centred on the grid. With 9 columns, 9
			// rows and a 1.778 ratio, the size is 9 × 1.778 / 1.95 ≈ 8.2 and the centre is (4,
			// 4.25).
			Camera.main.orthographicSize = (level.GetColumns() * (aspectRatio/1.95f));
			Camera.main.transform.position = new Vector3((level.GetColumns()-1)/2f,(level.GetRows()-0.5f)/2f,0f);	

			StartCoroutine(StartLevel(levelNumber));
		}
	}

	IEnumerator StartLevel(int levelNumber)
	{
		// The short wait lets the objects destroyed in LoadLevel go away before the level is
		// loaded again and the intro prefabs appear.
		yield return new WaitForSeconds(0.1f);

		level = LevelFactory.loadLevel(LevelFactory.CurrentLevel);

		if(!testMode)
		{
			Instantiate(Resources.Load("Prefabs/Objectives") as GameObject, this.transform.position, Quaternion.identity);
			
			// Polls every 0.2 seconds until no object tagged Objectives remains. The second loop
			// below polls the same tag after the optional hints prefab appears.
			while(GameObject.FindGameObjectsWithTag("Objectives").Length>0)
			{
				yield return new WaitForSeconds(0.2f);			
			}
			
			if(level.getShowHint())
			{
				Instantiate(Resources.Load("Prefabs/Hints") as GameObject, this.transform.position, Quaternion.identity);
			}
			
			while(GameObject.FindGameObjectsWithTag("Objectives").Length>0)
			{
				yield return new WaitForSeconds(0.2f);			
			}
		}

		// Timed levels get an announcement before play. 90 seconds has its own message and clip.
		// Otherwise whole minutes are clamped to 1–10: 180 seconds gives 3, so message 11 and clip
		// "3Min" play, and 45 seconds gives 0, which is raised to 1.
		if(level.getMaxTimeLimit()>-1)
		{
			if(level.getMaxTimeLimit()==90)
			{
				addGuiMessage("90 Seconds",4,Color.white);

				PlaySound(Resources.Load("Sounds/90Sec") as AudioClip,0.6f);
			}
			else
			{
				int minutes = Mathf.Clamp(Mathf.FloorToInt(level.getMaxTimeLimit() / 60), 1, 10);
				
				ShowGuiMessage(8+minutes);
				
				PlaySound(Resources.Load("Sounds/"+minutes+"Min") as AudioClip,0.6f);
			}
			
			yield return new WaitForSeconds(1);
		}

		if(achievements)
		{
			achievements.OnLevelLoad();
		}

		// Build the full board (FruitsOnly false). Play only starts once spawn has set the status
		// to Ready.
		yield return StartCoroutine(spawn(false));

		yield return null;
	}	
	
	/// <summary>
	/// Fills every empty fruit cell from the map and, on a full build, also creates cell
	/// backgrounds and obstacles. With FruitsOnly set it reshuffles instead: it waits 2 seconds,
	/// clears only plain fruits through RemoveItems(true), and refills the gaps while leaving
	/// obstacles and special fruits in place.
	/// </summary>
	private System.Collections.IEnumerator spawn(bool FruitsOnly)
	{
		isSpawning = true;
		isSwapping = false;

		if(FruitsOnly)
		{
			yield return new WaitForSeconds(2f);
			
			RemoveItems(true);
		}

		#region Spawning Level Fruits...
		
		// Cells are filled row by row from row 0 upwards, left to right within each row. So when a
		// cell is filled, the two cells to its left and the two at lower row numbers already hold
		// fruit.
		for(int row = 0;row < level.GetRows();row++)
		{
			for(int column = 0;column < level.GetColumns();column++)
			{
				if(level.getLevelMapItemAtLocation(column, row) > 0)
				{	
					int ItemCode = level.getLevelMapItemAtLocation(column, row);

					// Map codes that get a fruit are 1–19, 27, 53, 57–62, 67, 69–71 and 101. Any
					// other positive code only gets the obstacle handling below.
					if(ItemCode == 67 || ItemCode == 101 || ItemCode == 53 || ItemCode == 69 || ItemCode == 70 || ItemCode == 71 || (ItemCode >= 57 && ItemCode <= 62) || (ItemCode == 27 || (ItemCode >= 13 && ItemCode <= 15)) || (ItemCode >= 1 && ItemCode < 20))
					{
						// Occupied cells are skipped, which is how special fruits kept during a
						// reshuffle stay where they are.
						if(level.getFruitAtLocation(column, row) == null)
						{
							int counter = 0;
						
							// Stops the starting board from containing a ready-made line of three.
							// If the two cells at column − 1 and column − 2 share a tag, that tag
							// is excluded; the same goes for row − 1 and row − 2. For example, two
							// apples to the left mean this cell cannot be an apple. At most two
							// tags are ever excluded.
							List<string> ignoreTags = new List<string>();
							
							Fruit left1Fruit = level.getFruitAtLocation(column -1, row);
							Fruit left2Fruit = level.getFruitAtLocation(column -2, row);
									
							Fruit up1Fruit = level.getFruitAtLocation(column, row -1);
							Fruit up2Fruit = level.getFruitAtLocation(column, row -2);
							
							if(left1Fruit && left2Fruit && left1Fruit.tag == left2Fruit.tag)
							{
								ignoreTags.Add(left1Fruit.tag);
							}	
							
							if(up1Fruit && up2Fruit && up1Fruit.tag == up2Fruit.tag)
							{
								ignoreTags.Add(up1Fruit.tag);
							}
							
							List<int> indexList = new List<int>();
						
							while(counter < level.getFruitCount())
							{							
								if(!ignoreTags.Contains(fruits[counter].tag))
								{
									indexList.Add(counter);
								}
								
								counter++;
							}
							
							GameObject target = fruits[indexList[UnityEngine.Random.Range(0, indexList.Count)]];

							// Code 101 always gets the first fruit kind. The map cell is then set
							// to Nothing, so a later reshuffle picks randomly there.
							if(ItemCode == 101)
							{
								target = fruits[0];
								level.setLevelMapItemAtLocation(column,row,(int)LevelMap.MapItemsType.Nothing);
							}
							
							int FruitPowerUp = 0;

							// Boost rubies go only to cells whose code is Nothing, 10 or 11. Each
							// one placed uses up one boost.
							if(BoostCount>0)
							{								
								if(level.getLevelMapItemAtLocation(column, row)==(int)LevelMap.MapItemsType.Nothing || level.getLevelMapItemAtLocation(column, row)==10 || level.getLevelMapItemAtLocation(column, row)==11)
								{
									FruitPowerUp = 3;						

									BoostCount-=1;
								}
							}

							// Codes 2 and 14 give powerUp 1, codes 3 and 15 give 2, and code 4
							// gives 3. Codes 14 and 15 are rewritten to 12 rather than Nothing.
							// Because codes 10–15 are turned into glass further down, code 14 ends
							// as a juice fruit under glass with health 3.
							if(level.getLevelMapItemAtLocation(column, row)==2 || level.getLevelMapItemAtLocation(column, row)==14)
							{
								FruitPowerUp = 1;

								if(level.getLevelMapItemAtLocation(column, row)==14)
								{
									level.setLevelMapItemAtLocation(column,row,12);	
								}
								else
								{
									level.setLevelMapItemAtLocation(column,row,(int)LevelMap.MapItemsType.Nothing);
								}
							}
							
							if(level.getLevelMapItemAtLocation(column, row)==3  || level.getLevelMapItemAtLocation(column, row)==15)
							{
								FruitPowerUp = 2;

								if(level.getLevelMapItemAtLocation(column, row)==15)
								{
									level.setLevelMapItemAtLocation(column,row,12);	
								}
								else
								{
									level.setLevelMapItemAtLocation(column,row,(int)LevelMap.MapItemsType.Nothing);
								}							
							}
							
							if(level.getLevelMapItemAtLocation(column, row)==4)
							{
								FruitPowerUp = 3;
								
								level.setLevelMapItemAtLocation(column,row,(int)LevelMap.MapItemsType.Nothing);
							}
							
							if(level.getLevelMapItemAtLocation(column, row)==5)
							{
								target = Resources.Load("Sprites/Cherries") as GameObject;

								level.setLevelMapItemAtLocation(column,row,(int)LevelMap.MapItemsType.Nothing);
							}
							
							// Codes 27 and 13 swap in the bomb prefab but keep the tag of the
							// fruit picked at random, so the bomb still matches as that fruit.
							// Code 13 becomes 12 and so also receives glass with health 3.
							if(level.getLevelMapItemAtLocation(column, row)==27 || level.getLevelMapItemAtLocation(column, row)==13)
							{
								string tagname = target.tag;
								
								if(BombPrefab == null)
								{
									BombPrefab = Resources.Load("Sprites/Bomb") as GameObject;
								}
								
								target = BombPrefab;
								
								target.tag = tagname;

								if(level.getLevelMapItemAtLocation(column, row)==13)
								{
									level.setLevelMapItemAtLocation(column,row,12);	
								}
								else
								{
									level.setLevelMapItemAtLocation(column,row,(int)LevelMap.MapItemsType.Nothing);
								}							
							}

							// The fruit is placed at its grid coordinates, so world x and y equal
							// column and row. It is registered in the level grid before the next
							// cell is examined, which keeps the line-of-three check above correct.
							GameObject item = (GameObject)Instantiate(target, new Vector3(column, row, 0.9f), Quaternion.identity);
	
							Fruit fruit = item.GetComponent<Fruit>();

							fruit.column = column;
							fruit.row = row;
								
							fruit.powerUp = FruitPowerUp;
								
							level.setFruitLocation(column,row,fruit);
							
							fruit.addEffect("hit");

							Bomb bomb = item.GetComponent<Bomb>();
							
							if(bomb)
							{
								bomb.SetPhase(level.getBombsPhase());
							}
							
							// The pause after each fruit staggers their appearance. A full 9x9
							// board takes at least 81 × 0.02 ≈ 1.6 seconds.
							float delay = 0.02f;
							
							yield return new WaitForSeconds(delay);
						}
					}
					
					#endregion
					
					// Obstacles, backgrounds and creatures are created only on a full build. A
					// reshuffle keeps the existing ones. Checks from here down mix two sources:
					// some re-read the map, which the fruit step may have rewritten, and the
					// ItemCode checks use the code read before it.
					if(!FruitsOnly)
					{
						Instantiate(cellBackground, new Vector3(column, row, 1.1f), Quaternion.identity);

						// Codes 10–15 turn into glass with health code − 9, clamped to 1–3 inside
						// addGlass. Codes 20–24 turn into blocks with health code − 19: for
						// example 22 gives health 3, the chained wall.
						if(level.getLevelMapItemAtLocation(column, row)>=10 && level.getLevelMapItemAtLocation(column, row)<=15)
						{
							addGlass(column,row,level.getLevelMapItemAtLocation(column, row)-9);
						}
						
						if(level.getLevelMapItemAtLocation(column, row)>=20 && level.getLevelMapItemAtLocation(column, row)<=24)
						{
							addBrick(column,row,level.getLevelMapItemAtLocation(column, row)-19);
						}
						
						if(level.getLevelMapItemAtLocation(column, row)==25)
						{
							addFruitBox(column,row);
						}
						
						if(level.getLevelMapItemAtLocation(column, row)==26)
						{
							addIce(column,row,false);
						}
						
						if(level.getLevelMapItemAtLocation(column, row)==28)
						{
							addIce(column,row,true);
						}
						
						if(level.getLevelMapItemAtLocation(column, row)>=30 && level.getLevelMapItemAtLocation(column, row)<40)
						{
							// Codes 30–39 become puzzle pieces with index 0–9.
							addPuzzle(column,row,level.getLevelMapItemAtLocation(column, row)-30);
						}
						
						// Codes 41 and 43 both make an active fan; 43 marks it Angry. Code 42
						// makes a fan switch and starts the looping fan sound.
						if(level.getLevelMapItemAtLocation(column, row)==41 || level.getLevelMapItemAtLocation(column, row)==43)
						{
							if(fanPrefab == null)
							{
								fanPrefab = Resources.Load("Sprites/Fan") as GameObject;
							}
							
							GameObject fan = (GameObject)Instantiate(fanPrefab, new Vector3(column, row, 1f), Quaternion.identity);
							
							Fan fanObj = fan.GetComponent<Fan>();
							
							fanObj.column = column;
							fanObj.row = row;
							fanObj.Active = true;

							if(level.getLevelMapItemAtLocation(column, row)==43)
							{
								fanObj.Angry = true;
							}
							else
							{
								fanObj.Angry = false;
							}
							
							level.setGameObjectLocation(column,row,fan);
						}
						
						if(level.getLevelMapItemAtLocation(column, row)==42)
						{
							if(fanSwitchPrefab == null)
							{
								fanSwitchPrefab = Resources.Load("Sprites/FanSwitch") as GameObject;
							}
							
							GameObject fanswitch = (GameObject)Instantiate(fanSwitchPrefab, new Vector3(column, row, 1f), Quaternion.identity);
							
							FanSwitch fanSwitchObj = fanswitch.GetComponent<FanSwitch>();
							
							fanSwitchObj.column = column;
							fanSwitchObj.row = row;
							fanSwitchObj.Active = true;
							
							level.setGameObjectLocation(column,row,fanswitch);

							PlayFanSound(true);
						}

						if(level.getLevelMapItemAtLocation(column, row)==50)
						{
							GameObject pumpkinObj = (GameObject)Instantiate(pumpkinPrefab, new Vector3(column, row, 1f), Quaternion.identity);
							
							Pumpkin pumpkin = pumpkinObj.GetComponent<Pumpkin>();
							
							pumpkin.column = column;
							pumpkin.row = row;
							
							level.setGameObjectLocation(column,row,pumpkinObj);
						}

						if(level.getLevelMapItemAtLocation(column, row)==51)
						{
							if(AngryWallPrefab == null)
							{
								AngryWallPrefab = Resources.Load("Sprites/AngryWall") as GameObject;
							}
							
							GameObject angryWallObj = (GameObject)Instantiate(AngryWallPrefab, new Vector3(column, row, 1f), Quaternion.identity);
							
							AngryWall angryWall = angryWallObj.GetComponent<AngryWall>();
							
							angryWall.column = column;
							angryWall.row = row;
							
							level.setGameObjectLocation(column,row,angryWallObj);
						}	

						if(level.getLevelMapItemAtLocation(column, row)==54)
						{
							if(AngryStonePrefab == null)
							{
								AngryStonePrefab = Resources.Load("Sprites/AngryStone") as GameObject;
							}
							
							GameObject angryStoneObj = (GameObject)Instantiate(AngryStonePrefab, new Vector3(column, row, 1f), Quaternion.identity);
							
							AngryStone angryStone = angryStoneObj.GetComponent<AngryStone>();
							
							angryStone.column = column;
							angryStone.row = row;
							
							level.setGameObjectLocation(column,row,angryStoneObj);
						}

						if(level.getLevelMapItemAtLocation(column, row)==52)
						{
							if(SpiderPrefab == null)
							{
								SpiderPrefab = Resources.Load("Sprites/Spider") as GameObject;
							}
							
							GameObject spiderObj = (GameObject)Instantiate(SpiderPrefab, new Vector3(column, row, 1f), Quaternion.identity);
							
							Spider spider = spiderObj.GetComponent<Spider>();
							
							spider.column = column;
							spider.row = row;
							
							level.setGameObjectLocation(column,row,spiderObj);
						}
						
						if(level.getLevelMapItemAtLocation(column, row)==55)
						{
							if(RedSpiderPrefab == null)
							{
								RedSpiderPrefab = Resources.Load("Sprites/RedSpider") as GameObject;
							}
							
							GameObject spiderObj = (GameObject)Instantiate(RedSpiderPrefab, new Vector3(column, row, 1f), Quaternion.identity);
							
							Spider spider = spiderObj.GetComponent<Spider>();
							
							spider.column = column;
							spider.row = row;
							spider.RedBackSpider = true;
							
							level.setGameObjectLocation(column,row,spiderObj);
						}
						
						if(level.getLevelMapItemAtLocation(column, row)==56 || level.getLevelMapItemAtLocation(column, row)==57)
						{
							if(TarantulaPrefab == null)
							{
								TarantulaPrefab = Resources.Load("Sprites/Tarantula") as GameObject;
							}
							
							GameObject tarantulaObj = (GameObject)Instantiate(TarantulaPrefab, new Vector3(column, row, 0.6f), Quaternion.identity);
							
							Tarantula tarantula = tarantulaObj.GetComponent<Tarantula>();
							
							tarantula.column = column;
							tarantula.row = row;
							
							// A running tarantula (code 57) is not registered as the cell's grid
							// object, and its map cell is cleared. A standing one (code 56) is
							// registered, so HitBlock can reach it.
							if(level.getLevelMapItemAtLocation(column, row)==57)
							{
								tarantula.Running = true;							
								
								level.setLevelMapItemAtLocation(column,row,(int)LevelMap.MapItemsType.Nothing);
							}
							else
							{					
								level.setGameObjectLocation(column,row,tarantulaObj);
							}
						}
						
						// The remaining creatures and sea objects are built by AddSprite by name.
						// For code 53, the fruit step above has already placed a fruit under the
						// web.
						if(level.getLevelMapItemAtLocation(column, row)==53)
						{
							AddSprite("Web",column,row);					
						}
						
						if(level.getLevelMapItemAtLocation(column, row)==58)
						{
							AddSprite("Ghost",column,row);					
						}
						
						if(ItemCode == 61)
						{
							AddSprite("BlackGhost",column,row);					
						}
						
						if(ItemCode == 62)
						{
							AddSprite("AngryBlackGhost",column,row);					
						}
						
						if(ItemCode == 59)
						{
							AddSprite("Witch",column,row);					
						}
						
						if(ItemCode == 60)
						{
							AddSprite("AngryWitch",column,row);					
						}
						
						if(ItemCode == 63)
						{
							AddSprite("Clam",column,row);					
						}
						
						if(ItemCode == 64)
						{
							AddSprite("SeaShell",column,row);					
						}

						if(ItemCode == 65)
						{
							AddSprite("Coral",column,row);					
						}
						
						if(ItemCode == 66)
						{
							AddSprite("StarFish",column,row);					
						}
						
						if(ItemCode == 67)
						{
							AddSprite("SeaHorse",column,row);					
						}
						
						if(ItemCode == 68)
						{
							AddSprite("MysteryCrate",column,row);					
						}
						
						if(ItemCode == 69)
						{
							AddSprite("Crab",column,row);					
						}
						
						if(ItemCode == 70)
						{
							AddSprite("PuffFish",column,row);					
						}
						
						if(ItemCode == 71)
						{
							AddSprite("PuffFishBig",column,row);					
						}						
					}					
				}
			}					
		}

		// Boosts not used for lack of eligible cells are returned as rubies. For example, 3 boosts
		// with only 1 eligible cell add 2 rubies, and the save happens right away.
		LevelFactory.RubyCount+=BoostCount;
		BoostCount = 0;
		
		LevelFactory.SaveData();

		hintCounter = 0f;

		// A pause that came during spawning stays in place. PauseGame(false) later sets Ready.
		if(GameStatus != GameStatusList.Paused)
		{
			GameStatus = GameStatusList.Ready;
		}

		allowMove = true;
		isSpawning = false;				
		
		// In test mode, an automatic hint swap starts as soon as the board exists.
		if(testMode)
		{
			showHint();
		}

		yield return null;
	}

	/// <summary>
	/// Creates one named object at a cell. Juice, Jug and Ruby reuse a pooled random fruit with
	/// powerUp 1, 2 or 3 and clear the map cell. Ghosts, witches and the sea horse are not
	/// registered as grid objects. Web, clam, sea shell, coral, star fish and mystery crate are
	/// registered and leave their own code in the map. Crab and puff fish are registered but clear
	/// the map. An unknown name does nothing.
	/// </summary>
	public void AddSprite(string spriteName, int col, int row, bool childStart = false)
	{
		switch(spriteName)
		{
			case "Juice":
				Fruit juice = PoolManager.getInstance().getFruit(fruits[UnityEngine.Random.Range(0, level.getFruitCount())].tag);
			
				juice.column = col;
				juice.row = row;
				juice.powerUp = 1;
				// The pooled fruit may still sit where it was cached, so Align is called after
				// column and row are set and before the object is turned on.
				juice.Align();
				juice.gameObject.SetActive(true);
				
				level.setFruitLocation(col,row,juice);						

				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);

			break;
			case "Jug":
				Fruit jug = PoolManager.getInstance().getFruit(fruits[UnityEngine.Random.Range(0, level.getFruitCount())].tag);
			
				jug.column = col;
				jug.row = row;
				jug.powerUp = 2;
				jug.Align();
				jug.gameObject.SetActive(true);
				
				level.setFruitLocation(col,row,jug);						

				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);

			break;
			case "Ruby":
				Fruit ruby = PoolManager.getInstance().getFruit(fruits[UnityEngine.Random.Range(0, level.getFruitCount())].tag);
				
				ruby.column = col;
				ruby.row = row;
				ruby.powerUp = 3;
				ruby.Align();
				ruby.gameObject.SetActive(true);
				
				level.setFruitLocation(col,row,ruby);						

				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);

			break;
			case "Ghost":
				if(GhostPrefab == null)
				{
					GhostPrefab = Resources.Load("Sprites/Ghost") as GameObject;
				}
				
				GameObject ghostObj = (GameObject)Instantiate(GhostPrefab, new Vector3(col, row, 0.6f), Quaternion.identity);
				
				Ghost ghost = ghostObj.GetComponent<Ghost>();
				
				ghost.column = col;
				ghost.row = row;
				
				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);					
			break;
			case "BlackGhost":
				if(BlackGhostPrefab == null)
				{
					BlackGhostPrefab = Resources.Load("Sprites/BlackGhost") as GameObject;
				}
				
				GameObject blackGhostObj = (GameObject)Instantiate(BlackGhostPrefab, new Vector3(col, row, 0.4f), Quaternion.identity);
				
				BlackGhost blackGhost = blackGhostObj.GetComponent<BlackGhost>();
				
				blackGhost.column = col;
				blackGhost.row = row;
				
				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);							
			break;
			case "AngryBlackGhost":
				if(BlackGhostPrefab == null)
				{
					BlackGhostPrefab = Resources.Load("Sprites/BlackGhost") as GameObject;
				}
				
				GameObject angryBlackGhostObj = (GameObject)Instantiate(BlackGhostPrefab, new Vector3(col, row, 0.4f), Quaternion.identity);
				
				BlackGhost angryBlackGhost = angryBlackGhostObj.GetComponent<BlackGhost>();
				
				angryBlackGhost.column = col;
				angryBlackGhost.row = row;
				// The angry black ghost and angry witch use the same prefabs as the plain ones;
				// only the DropGhost or IsAngry flag differs.
				angryBlackGhost.DropGhost = true;
				
				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);							
			break;
			case "Web":
				GameObject webObj = (GameObject)Instantiate(WebPrefab, new Vector3(col, row, 0.65f), Quaternion.identity);
				
				Web web = webObj.GetComponent<Web>();
				
				web.column = col;
				web.row = row;
				
				level.setGameObjectLocation(col,row,webObj);
				
				level.setLevelMapItemAtLocation(col,row,53);							
			break;
			case "Witch":
				if(WitchPrefab == null)
				{
					WitchPrefab = Resources.Load("Sprites/Witch") as GameObject;
				}
				
				GameObject witchObj = (GameObject)Instantiate(WitchPrefab, new Vector3(col, row, 0.5f), Quaternion.identity);
				
				Witch witch = witchObj.GetComponent<Witch>();
				
				witch.column = col;
				witch.row = row;
				witch.IsAngry = false;
				
				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);							
			break;
			case "AngryWitch":
				if(WitchPrefab == null)
				{
					WitchPrefab = Resources.Load("Sprites/Witch") as GameObject;
				}
				
				GameObject angryWitchObj = (GameObject)Instantiate(WitchPrefab, new Vector3(col, row, 0.5f), Quaternion.identity);
				
				Witch angryWitch = angryWitchObj.GetComponent<Witch>();
				
				angryWitch.column = col;
				angryWitch.row = row;
				angryWitch.IsAngry = true;
				
				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);							
			break;
			case "Clam":
				if(ClamPrefab == null)
				{
					ClamPrefab = Resources.Load("Sprites/Clam") as GameObject;
				}
				
				GameObject clam = (GameObject)Instantiate(ClamPrefab, new Vector3(col, row, 1f), Quaternion.identity);
				
				Clam clamObj = clam.GetComponent<Clam>();
				
				clamObj.column = col;
				clamObj.row = row;
				
				level.setGameObjectLocation(col,row,clam);
				
				level.setLevelMapItemAtLocation(col,row,63);							
			break;
			case "SeaShell":
				if(SeaShellPrefab == null)
				{
					SeaShellPrefab = Resources.Load("Sprites/SeaShell") as GameObject;
				}
				
				GameObject seaShell = (GameObject)Instantiate(SeaShellPrefab, new Vector3(col, row, 1f), Quaternion.identity);
				
				SeaShell seaShellObj = seaShell.GetComponent<SeaShell>();
				
				seaShellObj.column = col;
				seaShellObj.row = row;
				
				level.setGameObjectLocation(col,row,seaShell);
				
				level.setLevelMapItemAtLocation(col,row,64);							
			break;	
			case "Coral":
				if(CoralPrefab == null)
				{
					CoralPrefab = Resources.Load("Sprites/Coral") as GameObject;
				}
				
				GameObject coral = (GameObject)Instantiate(CoralPrefab, new Vector3(col, row, 1f), Quaternion.identity);
				
				Coral coralObj = coral.GetComponent<Coral>();
				
				coralObj.column = col;
				coralObj.row = row;
				
				level.setGameObjectLocation(col,row,coral);
				
				level.setLevelMapItemAtLocation(col,row,65);							
			break;
			case "StarFish":
				if(StarFishPrefab == null)
				{
					StarFishPrefab = Resources.Load("Sprites/StarFish") as GameObject;
				}
				
				GameObject starFish = (GameObject)Instantiate(StarFishPrefab, new Vector3(col, row, 0.6f), Quaternion.identity);
				
				StarFish starFishObj = starFish.GetComponent<StarFish>();
				
				starFishObj.column = col;
				starFishObj.row = row;
				
				level.setGameObjectLocation(col,row,starFish);
				
				level.setLevelMapItemAtLocation(col,row,66);							
			break;
			case "SeaHorse":
				if(SeaHorsePrefab == null)
				{
					SeaHorsePrefab = Resources.Load("Sprites/SeaHorse") as GameObject;
				}
				
				GameObject seaHorse = (GameObject)Instantiate(SeaHorsePrefab, new Vector3(col, row, 0.6f), Quaternion.identity);
				
				SeaHorse seaHorseObj = seaHorse.GetComponent<SeaHorse>();
				
				seaHorseObj.column = col;
				seaHorseObj.row = row;
				
				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);							
			break;
			case "MysteryCrate":
				if(MysteryCratePrefab == null)
				{
					MysteryCratePrefab = Resources.Load("Sprites/MysteryCrate") as GameObject;
				}
				
				GameObject mysteryCrate = (GameObject)Instantiate(MysteryCratePrefab, new Vector3(col, row, 1f), Quaternion.identity);
				
				MysteryCrate mysteryCrateObj = mysteryCrate.GetComponent<MysteryCrate>();
				
				mysteryCrateObj.column = col;
				mysteryCrateObj.row = row;
				
				level.setGameObjectLocation(col,row,mysteryCrate);
				
				level.setLevelMapItemAtLocation(col,row,68);							
			break;
			case "Crab":
				if(CrabPrefab == null)
				{
					CrabPrefab = Resources.Load("Sprites/Crab") as GameObject;
				}
				
				GameObject crab = (GameObject)Instantiate(CrabPrefab, new Vector3(col, row, 0.6f), Quaternion.identity);
				
				Crab crabObj = crab.GetComponent<Crab>();
				
				crabObj.column = col;
				crabObj.row = row;
				
				level.setGameObjectLocation(col,row,crab);
				
				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);							
			break;
			case "PuffFish":
				if(PuffFishPrefab == null)
				{
					PuffFishPrefab = Resources.Load("Sprites/PuffFish") as GameObject;
				}
				
				GameObject puffFish = (GameObject)Instantiate(PuffFishPrefab, new Vector3(col, row, 0.59f), Quaternion.identity);
				
				PuffFish puffFishObj = puffFish.GetComponent<PuffFish>();
				
				puffFishObj.column = col;
				puffFishObj.row = row;
				
				// childStart is only used for the small puff fish and sets ChildStart on it. The
				// big variant sets BigFish instead.
				if(childStart)
				{
					puffFishObj.ChildStart = true;
				}

				level.setGameObjectLocation(col,row,puffFish);
				
				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);							
			break;	
			case "PuffFishBig":
				if(PuffFishPrefab == null)
				{
					PuffFishPrefab = Resources.Load("Sprites/PuffFish") as GameObject;
				}
				
				GameObject puffFishBig = (GameObject)Instantiate(PuffFishPrefab, new Vector3(col, row, 0.59f), Quaternion.identity);
				
				PuffFish puffFishBigObj = puffFishBig.GetComponent<PuffFish>();
				
				puffFishBigObj.column = col;
				puffFishBigObj.row = row;
				
				puffFishBigObj.BigFish = true;
				
				level.setGameObjectLocation(col,row,puffFishBig);
				
				level.setLevelMapItemAtLocation(col,row,(int)LevelMap.MapItemsType.Nothing);							
			break;	
		}	
	}
	
	/// <summary>
	/// Health is clamped to 1–3, and the map code is written back as health + 9, so the map always
	/// holds 10, 11 or 12 for glass.
	/// </summary>
	private void addGlass(int column, int row, int health)
	{
		if(GlassPrefab == null)
		{
			GlassPrefab = Resources.Load("Sprites/Glass") as GameObject;
		}
		
		GameObject glass = (GameObject)Instantiate(GlassPrefab, new Vector3(column, row, 0.9f), Quaternion.identity);
		
		Glass glassObj = glass.GetComponent<Glass>();
		
		glassObj.column = column;
		glassObj.row = row;
		glassObj.health = Mathf.Clamp(health,1,3);
		
		level.setGameObjectLocation(column, row, glass);
		
		level.setLevelMapItemAtLocation(column,row,Mathf.Clamp(health,1,3)+9);
	}
	
	/// <summary>
	/// Health 1 gives a crate, 2 a wall, 3 a chained wall and 4 a locked wall. The map code is
	/// written back as health + 19 (20–23). The Brick's own health field is set to the same value,
	/// which HitBlock uses to choose the break sound.
	/// </summary>
	public void addBrick(int column, int row, int health)
	{
		GameObject brickPrefab = null;
		
		switch(health)
		{
			case 1:
				if(CratePrefab == null)
				{
					CratePrefab = Resources.Load("Sprites/Crate") as GameObject;
				}
				
				brickPrefab = CratePrefab;
				
			break;
			case 2:
				if(WallPrefab == null)
				{
					WallPrefab = Resources.Load("Sprites/Wall") as GameObject;
				}
				
				brickPrefab = WallPrefab;
				
			break;	
			
			case 3:
				if(ChainedWallPrefab == null)
				{
					ChainedWallPrefab = Resources.Load("Sprites/ChainedWall") as GameObject;
				}
				
				brickPrefab = ChainedWallPrefab;
				
			break;	
			
			case 4:
				if(LockedWallPrefab == null)
				{
					LockedWallPrefab = Resources.Load("Sprites/LockedWall") as GameObject;
				}
				
				brickPrefab = LockedWallPrefab;
				
			break;	
		}
		
		GameObject brick = (GameObject)Instantiate(brickPrefab, new Vector3(column, row, 0.9f), Quaternion.identity);
		
		Brick brickObj = brick.GetComponent<Brick>();
		
		brickObj.column = column;
		brickObj.row = row;
		brickObj.health = health;
		
		level.setGameObjectLocation(column, row, brick);
		
		level.setLevelMapItemAtLocation(column,row,health+19);
	}
	
	/// <summary>
	/// The box colour is a random fruit index. Indexes 0–5 have a box prefab; any higher index
	/// leaves boxPrefab null, so no box is created and the map code is left as it was.
	/// </summary>
	private void addFruitBox(int column, int row)
	{
		GameObject boxPrefab = null;
		
		switch(UnityEngine.Random.Range(0, level.getFruitCount()))
		{
			case 0:
				if(BlueBoxPrefab == null)
				{
					BlueBoxPrefab = Resources.Load("Sprites/BlueBox") as GameObject;
				}
				
				boxPrefab = BlueBoxPrefab;
				
			break;
			case 1:
				if(GreenBoxPrefab == null)
				{
					GreenBoxPrefab = Resources.Load("Sprites/GreenBox") as GameObject;
				}
				
				boxPrefab = GreenBoxPrefab;
				
			break;	
			case 2:
				if(RedBoxPrefab == null)
				{
					RedBoxPrefab = Resources.Load("Sprites/RedBox") as GameObject;
				}
				
				boxPrefab = RedBoxPrefab;
				
			break;	
			case 3:
				if(OrangeBoxPrefab == null)
				{
					OrangeBoxPrefab = Resources.Load("Sprites/OrangeBox") as GameObject;
				}
				
				boxPrefab = OrangeBoxPrefab;
				
			break;	
			case 4:
				if(WhiteBoxPrefab == null)
				{
					WhiteBoxPrefab = Resources.Load("Sprites/WhiteBox") as GameObject;
				}
				
				boxPrefab = WhiteBoxPrefab;
				
			break;	
			case 5:
				if(YellowBoxPrefab == null)
				{
					YellowBoxPrefab = Resources.Load("Sprites/YellowBox") as GameObject;
				}
				
				boxPrefab = YellowBoxPrefab;
				
			break;					
		}
		
		if(boxPrefab!=null)
		{
			GameObject box = (GameObject)Instantiate(boxPrefab, new Vector3(column, row, 0.9f), Quaternion.identity);
			
			Brick boxObj = box.GetComponent<Brick>();
			
			boxObj.column = column;
			boxObj.row = row;
			boxObj.health = 1;
			
			level.setGameObjectLocation(column, row, box);
			level.setLevelMapItemAtLocation(column,row,25);
		}
	}
	
	/// <summary>
	/// Both plain ice (26) and angry ice (28) are written back as 26. From then on, only the
	/// IceCube's angry flag records the difference.
	/// </summary>
	private void addIce(int column, int row, bool angry)
	{
		if(IcePrefab == null)
		{
			IcePrefab = Resources.Load("Sprites/IceCube") as GameObject;
		}		
		
		GameObject ice = (GameObject)Instantiate(IcePrefab, new Vector3(column, row, 0.9f), Quaternion.identity);
		
		IceCube iceObj = ice.GetComponent<IceCube>();
		
		iceObj.column = column;
		iceObj.row = row;
		iceObj.angry = angry;
		
		level.setGameObjectLocation(column, row, ice);
		
		level.setLevelMapItemAtLocation(column,row,26);
	}
	
	/// <summary>
	/// The puzzle prefab is loaded on every call rather than cached. The map code is left
	/// unchanged, so the 30–39 index stays in the map.
	/// </summary>
	private void addPuzzle(int column, int row, int index)
	{
		GameObject puzzle = (GameObject)Instantiate(Resources.Load("Sprites/Puzzle") as GameObject, new Vector3(column, row, 1f), Quaternion.identity);
		
		Puzzle puzzleObj = puzzle.GetComponent<Puzzle>();
		
		puzzleObj.index = index;
		puzzleObj.column = column;
		puzzleObj.row = row;
		
		level.setGameObjectLocation(column, row, puzzle);
	}

	/// <summary>
	/// With NoMoreMoves set (a reshuffle), only plain fruits are returned to the pool: not
	/// cherries, vegetables, bombs, locked fruits or fruits with a power-up. Otherwise every fruit
	/// goes back, and tagged glass, ice, bricks, puzzles, fish, cell backgrounds and every
	/// registered grid object are destroyed. Effects are destroyed in both cases.
	/// </summary>
	public void RemoveItems(bool NoMoreMoves)
	{
		List<Fruit> allFruits = level.GetAllFruits();

		for(int index = 0; index < allFruits.Count; index ++)
		{
			if(!NoMoreMoves || (!allFruits[index].isCherry() && !allFruits[index].IsVegetable && !allFruits[index].isBomb() && !allFruits[index].isLocked() && allFruits[index].powerUp <= 0))
			{
				// The grid cell is cleared before the fruit is cached, so the level never points
				// at a pooled object.
				level.setFruitLocation(allFruits[index].column, allFruits[index].row, null);
				PoolManager.getInstance().cacheFruit(allFruits[index]);
			}
		}

		GameObject[] effects = GameObject.FindGameObjectsWithTag("Effect");
		
		for(int counter = 0;counter<effects.Length;counter++)
			Destroy(effects[counter]);

		if(!NoMoreMoves)
		{
			GameObject[] glass = GameObject.FindGameObjectsWithTag("glass");
			
			for(int counter = 0;counter<glass.Length;counter++)
				Destroy(glass[counter]);
			
			GameObject[] ice = GameObject.FindGameObjectsWithTag("ice");
			
			for(int counter = 0;counter<ice.Length;counter++)
				Destroy(ice[counter]);
			
			GameObject[] bricks = GameObject.FindGameObjectsWithTag("brick");
			
			for(int counter = 0;counter<bricks.Length;counter++)
				Destroy(bricks[counter]);
			
			GameObject[] puzzles = GameObject.FindGameObjectsWithTag("puzzle");
			
			for(int counter = 0;counter<puzzles.Length;counter++)
				Destroy(puzzles[counter]);
			
			GameObject[] fishes = GameObject.FindGameObjectsWithTag("fish");		
			
			for(int counter = 0;counter<fishes.Length;counter++)
				Destroy(fishes[counter]);
			
			GameObject[] cellBackgrounds = GameObject.FindGameObjectsWithTag("cellBackground");		
			
			for(int counter = 0;counter<cellBackgrounds.Length;counter++)
				Destroy(cellBackgrounds[counter]);

			for(int column = 0;column < level.GetColumns();column++)
			{
				for(int row = 0;row < level.GetRows();row++)
				{
					var cellObject = level.getGameObjectAtLocation(column, row);
					
					if(cellObject)
					{
						Destroy(cellObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Swaps two fruits when they are neighbours. If the swap makes no match, it is undone; if it
	/// does, the move is spent and findMatches runs. Selection highlights and the combo count are
	/// reset first, so each player move starts a new combo chain.
	/// </summary>
	private System.Collections.IEnumerator swapFruit(Fruit target, Fruit destination)
	{		
		DeselectAll();

		if(target && destination && !target.isDestroyed() && !destination.isDestroyed())
		{	
			level.setComboHits(0);

			selectedFruit = null;
			
			target.SetSelected(false);
			destination.SetSelected(false);
			
			bool isNeighbor = false;	
			
			List<Fruit> neighbors = getLevel().getNeighborFruits(target.column, target.row, false);
			
			for(int index=0;index<neighbors.Count;index++)
			{
				if(neighbors[index].column==destination.column && neighbors[index].row==destination.row)
				{
					isNeighbor = true;
				}
			}
			
			if(isNeighbor)
			{	
				// A ruby swapped with anything but a vegetable fires into the other fruit with 20
				// points and costs a move, whichever of the two was the ruby. Its partner does not
				// move.
				if(target.tag=="ruby" || destination.tag=="ruby")
				{
					if(target.tag=="ruby" && !destination.IsVegetable)
					{
						target.HitFruit(destination,20);
						getLevel().setMoves(getLevel().getMoves()-1);
					}
					else
					{
						if(!target.IsVegetable)
						{
							destination.HitFruit(target,20);
							getLevel().setMoves(getLevel().getMoves()-1);	
						}
					}

					yield return null;
				}
				else
				{			
					// Two jugs (powerUp 2) swapped together trigger each other with 30 points
					// without moving, and no move is taken off in this branch.
					if(target.powerUp == 2 && destination.powerUp == 2)
					{						
						target.HitFruit(destination,30);
					}
					else
					{
						// Column and row are swapped first. SwapMode then lets each fruit move
						// towards its new cell on its own.
						int tmpColumn = target.column;
						int tmpRow = target.row;
						
						target.column = destination.column;
						target.row = destination.row;
						
						destination.column = tmpColumn;
						destination.row = tmpRow;
						
						target.SwapMode = destination.SwapMode = true;

						if(target.gameObject)
						{
							// Waits frame by frame until the target's transform reaches exactly
							// its new column and row, or until the target is destroyed. Only the
							// target is watched, on the basis that both fruits travel the same
							// distance.
							bool shouldWait = true;
							while (shouldWait) 
							{
								if(target.isDestroyed())
								{
									shouldWait = false;
								}	
								else if(target.column == target.transform.position.x)
								{
									if(target.row == target.transform.position.y)
									{
										shouldWait = false;
									}
									else
										yield return null;
								}
								else
									yield return null;
							}						
						}

						target.SwapMode = destination.SwapMode = false;
						
						// The grid is updated only after the move has finished, so findBestMatch
						// sees the board as it will be after the swap.
						level.setFruitLocation(target.column, target.row, target);
						level.setFruitLocation(destination.column, destination.row, destination);
						
						List<List<AssemblyCSharp.MatchPoint>> matches = getLevel().findBestMatch();
						
						// No match: column and row are set back, the grid is rewritten and the
						// fruits slide back, with the position checked every 0.05 seconds. No move
						// is spent.
						if(matches.Count==0)
						{
							//restore previous state
							destination.column = target.column;
							destination.row = target.row;
							
							target.column = tmpColumn;
							target.row = tmpRow;
							
							level.setFruitLocation(target.column, target.row, target);
							level.setFruitLocation(destination.column, destination.row, destination);
							
							PlaySound(NoMatchSound, 1.0f);
							
							target.SwapMode = destination.SwapMode = true;
							
							if(target)
							{
								bool shouldWait = true;
								while(shouldWait)
								{
									if(!target.gameObject.activeSelf || target.isDestroyed())
									{
										shouldWait = false;
									}
									else if(target.column == target.transform.position.x)
									{
										if(target.row == target.transform.position.y)
										{
											shouldWait = false;
										}
									}
									
									yield return new WaitForSeconds(0.05f);
								}
							}

							target.SwapMode = destination.SwapMode = false;
						}
						else
						{
							// Marking both fruits as not landed keeps AllFruitsLanded false until
							// they settle. That holds off hints and further swaps while the match
							// resolves.
							target.isLanded = false;				
							destination.isLanded = false;
							
							getLevel().setMoves(getLevel().getMoves()-1);
							
							findMatches();
						}
					}
				}
			}
		}

		isSwapping = false;

		yield return null;
	}

	/// <summary>
	/// Loads the level on first use, so HUD code that runs before LoadLevel still has a level to
	/// read.
	/// </summary>
	public Level getLevel()
	{
		if(level==null)
		{
			level = LevelFactory.loadLevel(LevelFactory.CurrentLevel);
		}
		
		return level;
	}
	
	/// <summary>
	/// Reached from findMatches when a limited-move level has 0 moves left and no match is pending.
	/// The board is cleared before the failure prefab appears.
	/// </summary>
	private void OutOfMoves()
	{
		GameStatus = GameStatusList.OutOfMoves;

		RemoveItems(false);

		if(testMode)
		{
			Retry();
		}
		else
		{
			Instantiate(Resources.Load("Prefabs/MissionFailed"), this.transform.position, Quaternion.identity);
		}
	}
	
	/// <summary>
	/// Ends the game when the board is nearly full and has no valid move. The free-slot limit is 6
	/// plus 2 per fish, so with 1 fish, 8 or fewer free slots and an empty hint list mean failure.
	/// </summary>
	public void CheckGameOver()
	{
		if(level.GetFreeSlots() <= 6 + level.GetFishCount() *2 && level.getHint().Count==0 && GameStatus == GameStatusList.Ready)
		{
			GameOver();
		}
	}
	
	public void GameOver()
	{
		GameStatus = GameStatusList.Failed;
		
		RemoveItems(false);
		
		if(testMode)
		{
			Retry();
		}
		else
		{
			Instantiate(Resources.Load("Prefabs/MissionFailed"), this.transform.position, Quaternion.identity);
		}
	}
	
	/// <summary>
	/// Called by Update when the clock reaches 0. allowMove is cleared so no input is taken before
	/// the MissionFailed prefab appears.
	/// </summary>
	public void TimeUp()
	{
		GameStatus = GameStatusList.TimeUp;

		allowMove = false;

		RemoveItems(false);
		
		if(testMode)
		{
			Retry();
		}
		else
		{
			Instantiate(Resources.Load("Prefabs/MissionFailed"), this.transform.position, Quaternion.identity);
		}
	}

	/// <summary>
	/// Plays the level-cleared sequence once Update has seen every goal met. It waits for the board
	/// to settle, shows message 7, switches music, gives back the life LoadLevel took, and then
	/// fires every remaining special fruit for bonus points before showing the result.
	/// </summary>
	public IEnumerator LevelCompleted()
	{	
		DeselectAll();		
		
		guiMessages.Clear();

		while(!level.AllFruitsLanded())
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		guiMessages.Clear();
		
		PlaySound(Resources.Load("Sounds/LevelCleared") as AudioClip, 0.4f);
		
		ShowGuiMessage(7);
		
		yield return new WaitForSeconds(2);
		
		audio.Stop();
		
		PlayMusic(Resources.Load("Sounds/LevelComplete") as AudioClip);
		
		allowMove = false;
		
		LevelFactory.lives = LevelFactory.lives + 1;

		bool SpecialsExist = true;
		
		// One non-special fruit is fetched once and used as the hit target for every special fruit
		// fired below.
		Fruit noneSpecialFruit = level.getFirstItem(false);
		
		// Each pass fires the first special fruit found at the fixed target for 10 points, which
		// takes 1 second with both waits. When none is left, the loop ends only after the board
		// has settled, so cascades from the last one still finish.
		while(SpecialsExist)
		{
			Fruit item = level.getFirstItem(true);
			
			if(item)
			{
				item.HitFruit(noneSpecialFruit, 10);
				
				yield return new WaitForSeconds(0.5f);
			}
			else
			{					
				if(level.AllFruitsLanded())
				{							
					SpecialsExist = false;
				}
			}
			
			yield return new WaitForSeconds(0.5f);
		}
		
		// In test mode the level repeats when RepeatTest is false. When it is true, the next level
		// number is set and loaded.
		if(testMode)
		{
			if(!RepeatTest)
				LoadLevel(level.getLevel());
			else
			{
				LevelFactory.CurrentLevel = level.getLevel() + 1;
				LoadLevel(level.getLevel() + 1);
			}
		}
		else
		{		
			Instantiate(Resources.Load("Prefabs/LevelComplete"), this.transform.position, Quaternion.identity);
		}	
		
		yield return null;
	}

	/// <summary>
	/// Pausing creates the Pause prefab. Unpausing only sets Ready, so whatever runs the pause menu
	/// is expected to call this with false.
	/// </summary>
	public void PauseGame(bool isPaused)
	{
		if(isPaused)
		{
			GameStatus = GameStatusList.Paused;
			
			Instantiate(Resources.Load("Prefabs/Pause"), this.transform.position, Quaternion.identity);
		}
		else
		{
			GameStatus = GameStatusList.Ready;
		}
	}

	public void Retry()
	{
		LoadLevel(level.getLevel());
	}
	
	/// <summary>
	/// With no valid move left, the board is reshuffled. The status is set to Init, which stops
	/// Update's gameplay and refilling, message 8 is shown, and spawn(true) runs; spawn sets Ready
	/// again. The status check stops a second reshuffle from starting while one is already running.
	/// </summary>
	private void showHint()
	{
		DeselectAll();
	
		List<Fruit> hintFruit = level.getHint();
		
		if( hintFruit.Count == 0 )
		{
			if(GameStatus == GameStatusList.Ready)
			{
				GameStatus = GameStatusList.Init;

				guiMessages.Clear();
				
				ShowGuiMessage(8);
				
				StartCoroutine(spawn(true));
			}
			return;
		}

		if(isSwapping || !allowMove)
		{
			return;
		}
		
		// In test mode the hint is also played: the first two hinted fruits are swapped, as long
		// as moves remain or moves are unlimited.
		if(testMode)
		{
			if(level.getMoves()>0 || level.getMaxMoves()<0)
			{
				if(level.AllFruitsLanded())
				{
					isSwapping = true;
					
					StartCoroutine(swapFruit(hintFruit[0],hintFruit[1]));		
				}
			}

		}		

		// A two-entry hint highlights both fruits. In a four-entry hint, entries 0, 2 and 3 are
		// highlighted and entry 1 is skipped.
		if(hintFruit.Count == 2)
		{
			hintFruit[0].ShowHint();
			hintFruit[1].ShowHint();
		}
		
		if(hintFruit.Count == 4)
		{
			hintFruit[0].ShowHint();
			hintFruit[2].ShowHint();
			hintFruit[3].ShowHint();
		}
		
		hintCounter = 0;
	}
		
	/// <summary>
	/// Refills only while Ready, so reshuffles, pauses and result screens freeze the board. A
	/// column gets a new fruit only when the level allows a drop there and everything in it has
	/// landed.
	/// </summary>
	public void dropFruits()
	{
		if(GameStatus != GameStatusList.Ready)
		{
			return;
		}
		
		for(int column = 0;column < level.GetColumns();column++)
		{
			if(level.AllowDropFruit(column) && level.isColumnLanded(column))
			{
				dropFruit(column);
			}
		}
	}
	
	/// <summary>
	/// The drop sound plays only when the whole board has settled, not for every column.
	/// </summary>
	public void onColumnLand(int columnNumber)
	{
		if(level.AllFruitsLanded())
		{
			PlaySound(DropSound, 0.3f);
		}
		
		dropFruits();
	}
	
	/// <summary>
	/// Each fruit that settles resets the hint timer. Once the whole board has landed, matches are
	/// looked for again, which lets falling fruit set off cascades.
	/// </summary>
	public void onFruitReady()
	{
		hintCounter = 0;
		
		if(level.AllFruitsLanded())
		{
			if(GameStatus == GameStatusList.Ready)
			{
				findMatches();
			}
		}
		
		dropFruits();
	}
		
	/// <summary>
	/// Shows a line blast from the fruit to both board edges using two pooled effects. If either
	/// effect is unavailable, nothing is shown. An effect is stretched along its x scale to the
	/// distance to the edge, and its texture is tiled at a tenth of that length.
	/// </summary>
	public void OnJuiceExplode(Fruit fruit, bool vertical)
	{
		PlaySound(HitRowSound, 1.0f);

		UVAnimation glassExplosionEffectLeft = PoolManager.getInstance().getGlassExplosionEffect(fruit.tag);
		UVAnimation glassExplosionEffectRight = PoolManager.getInstance().getGlassExplosionEffect(fruit.tag);
		
		if(!glassExplosionEffectLeft || !glassExplosionEffectRight)
		{
			return;
		}
		
		if(vertical)
		{
			// Upward beam: its length is (rows + 0.5) − (row + 1), centred half that length above
			// the fruit. With 9 rows and the fruit at row 3, the length is 5.5 and the centre is
			// at y 5.75, so it spans y 3 to 8.5. The top row skips this half.
			if(fruit.row<(level.GetRows()-1))
			{
				float SideEffectSizeUp = (level.GetRows()+0.5f)-((fruit.row)+1);
				
				glassExplosionEffectLeft.transform.position = new Vector3(fruit.column, fruit.row + (SideEffectSizeUp/2), 0.65f);
				glassExplosionEffectLeft.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 90f));
				
				Vector3 localScaleLeft = glassExplosionEffectLeft.transform.localScale;
				localScaleLeft.x = SideEffectSizeUp;
				glassExplosionEffectLeft.transform.localScale = localScaleLeft;
				
				glassExplosionEffectLeft.xScaleFactor = (SideEffectSizeUp/10);
				glassExplosionEffectLeft.framesPerSecond = 18;
				
				glassExplosionEffectLeft.Play();
			}
			
			// Downward beam: its length is row + 0.5, centred at (row − 1)/2 + 0.5. For row 3 that
			// is 3.5 long centred at 1.5, spanning y −0.25 to 3.25. Row 0 skips this half.
			if(fruit.row>0)
			{
				float SideEffectSizeDown = fruit.row + 0.5f;
			
				glassExplosionEffectRight.transform.position = new Vector3(fruit.column, (fruit.row-1)/2f+0.5f, 0.65f);
				glassExplosionEffectRight.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, -90f));

				Vector3 localScaleRight = glassExplosionEffectRight.transform.localScale;
				localScaleRight.x = SideEffectSizeDown;
				glassExplosionEffectRight.transform.localScale = localScaleRight;
				
				glassExplosionEffectRight.xScaleFactor = (SideEffectSizeDown/10);
				glassExplosionEffectRight.framesPerSecond = 18;
				
				glassExplosionEffectRight.Play();
			}
		}
		else
		{
			// The horizontal beams follow the same rules along columns, rotated 0° to the right
			// and 180° to the left. The left half is centred at (column − 1)/2 with a length of
			// column + 0.5.
			if(fruit.column<(level.GetColumns()-1))
			{
				float SideEffectSizeRight = (level.GetColumns()+0.5f)-((fruit.column)+1);			
			
				glassExplosionEffectLeft.transform.position = new Vector3(fruit.column + (SideEffectSizeRight/2), fruit.row, 0.65f);
				glassExplosionEffectLeft.transform.rotation = Quaternion.identity;
				
				Vector3 localScaleLeft = glassExplosionEffectLeft.transform.localScale;
				localScaleLeft.x = SideEffectSizeRight;
				glassExplosionEffectLeft.transform.localScale = localScaleLeft;
				
				glassExplosionEffectLeft.xScaleFactor = (SideEffectSizeRight/10);
				glassExplosionEffectLeft.framesPerSecond = 18;

				glassExplosionEffectLeft.Play();
			}
			
			if(fruit.column>0)
			{
				float SideEffectSizeLeft = fruit.column + 0.5f;			
			
				glassExplosionEffectRight.transform.position = new Vector3((fruit.column-1)/2f, fruit.row, 0.65f);
				glassExplosionEffectRight.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));

				Vector3 localScaleRight = glassExplosionEffectRight.transform.localScale;
				localScaleRight.x = SideEffectSizeLeft;
				glassExplosionEffectRight.transform.localScale = localScaleRight;
				
				glassExplosionEffectRight.xScaleFactor = (SideEffectSizeLeft/10);
				glassExplosionEffectRight.framesPerSecond = 18;

				glassExplosionEffectRight.Play();
			}
		}
	}
	
	public void OnWallHeal()
	{
		PlaySound( WallHealSound, 0.8f);
	}
	
	public void OnCoralSpread()
	{
		PlaySound( CoralSpreadSound, 0.6f);
	}
	
	/// <summary>
	/// A jug explosion is shown at the fruit's cell. A combo explosion is enlarged to 6 units on x
	/// and y.
	/// </summary>
	public void OnJugExplode(Fruit fruit, bool combo)
	{
		PlaySound(JugExplodeSound, 1.0f);

		UVAnimation jugExplosionEffect = PoolManager.getInstance().getJugExplosionEffect(fruit.tag);
		
		if(jugExplosionEffect)
		{
			jugExplosionEffect.gameObject.transform.position = new Vector3(fruit.column, fruit.row, 0.8f);
			
			jugExplosionEffect.Play();
			
			if(combo)
			{
				Vector3 newScale = jugExplosionEffect.gameObject.transform.localScale;				
				newScale.x = newScale.y = 6f;
				
				jugExplosionEffect.gameObject.transform.localScale = newScale;
			}
		}
	}
	
	public void PlayUnlockSound()
	{
		PlaySound(UnlockSound, 1.0f);
	}
	
	public void PlayFanSound(bool playing)
	{
		PlayAudioSource(FanSound,playing);
	}
	
	public void OnRubyExplode(Fruit fruit)
	{
		PlaySound(RubyExplodeSound, 1.0f);

		Instantiate(RubyExplosionEffect, fruit.transform.position, Quaternion.identity);
	}
	
	/// <summary>
	/// Draws a beam between a ruby and the fruit it hits, and does nothing if either is missing.
	/// The angle is −atan2(dColumn, dRow) in degrees plus 90, moved into 0–360. A fruit straight
	/// above gives 90°; one straight to the right gives about −0.05°, which becomes 359.95°. The
	/// 3.14 approximation adds that small offset.
	/// </summary>
	public void AddRubyBeam(Fruit ruby, Fruit fruit)
	{
		if(!fruit || !ruby)
		{
			return;
		}
		
		float angle = -Mathf.Atan2(fruit.column-ruby.column,fruit.row-ruby.row)*180/3.14f;
		angle +=90;
		
		if(angle<0)
		{
			angle+=360;
		}
		
		// posX and posY are the midpoint of the two cells. Both branches of each pair give the
		// same value, (a + b)/2.
		float posX = (ruby.column-fruit.column)/2f + fruit.column;
		
		if(fruit.column>ruby.column)
		{
			posX = (fruit.column-ruby.column)/2f + ruby.column;
		}
		
		float posY = (ruby.row-fruit.row)/2f + fruit.row;
		
		if(fruit.row<ruby.row)
		{
			posY = (fruit.row-ruby.row)/2f + ruby.row;
		}
		
		GameObject hit = (GameObject)Instantiate(RubyBeamEffect, new Vector3(posX,posY, 0.99f), Quaternion.Euler(new Vector3(0f,0f,angle)));
		
		// The beam takes the target fruit's tag. Its x scale is the distance between the two
		// objects, and the texture is tiled at a tenth of that.
		hit.tag = fruit.tag;
		
		float effectWidth = Vector3.Distance(ruby.transform.position, fruit.transform.position);
		
		Vector3 localScale = hit.transform.localScale;
		localScale.x = effectWidth;
		
		hit.transform.localScale = localScale;
		
		UVAnimation uvAnimation = hit.GetComponent<UVAnimation>();
		
		uvAnimation.xScaleFactor = (effectWidth/10);
		uvAnimation.framesPerSecond = 30;		
	}
	
	/// <summary>
	/// A bomb going off sets Failed straight away. No failure prefab is created here.
	/// </summary>
	public void OnBombExplode()
	{
		PlaySound(BombExplosionSound, 1.0f);
		
		GameStatus = GameStatusList.Failed;
	}
	
	/// <summary>
	/// Each time-bonus fruit adds 5 seconds to the remaining time and can push it above the level's
	/// starting limit.
	/// </summary>
	public void OnTimeBonusHit(Fruit fruit)
	{
		PlaySound(TimeBonusSound, 1.0f);
		
		level.setTimeLimit(level.getTimeLimit()+5);
	}
	
	public void OnVegetableLand()
	{
		PlaySound(VegetableLandSound, 1.0f);
	}
	
	/// <summary>
	/// Marks the puzzle as solved, which meets one of the completion conditions. The puzzle pieces
	/// are removed only when destroyAfterSolve is set.
	/// </summary>
	public void OnPuzzleResolve(bool destroyAfterSolve)
	{
		level.SetPuzzleResolved(true);
		
		if(destroyAfterSolve)
		{
			level.removePuzzles();
			
			PlaySound(BrickSound, 1.0f);
		}
		else
		{
			PlaySound(Resources.Load("Sounds/PuzzleSolved") as AudioClip, 1.0f);
		}
	}
	
	public void OnIceCreate()
	{
		PlaySound(IceCreateSound, 0.5f);
	}
	
	public void OnIceCrash(bool angry)
	{
		PlaySound(IceBreakSound, 1.0f);
	}	
	
	/// <summary>
	/// Resolves the best match set on the board and returns how many match groups it found. Each
	/// fruit in a group is hit for points, and the longest first group can make one power-up fruit.
	/// With no match, it checks for running out of moves or reshuffles a board that has no move
	/// left.
	/// </summary>
	public int findMatches()
	{
		List<List<AssemblyCSharp.MatchPoint>> result = level.findBestMatch();

		if(result.Count==0)
		{
			// The out-of-moves check runs only when nothing matched, so the last move's cascade
			// finishes before the level fails.
			if(level.getMoves()<=0 && level.getMaxMoves()>=0 && allowMove)
			{
				OutOfMoves();
				return 0;
			}
			else
			{
				if(level.getHint().Count==0)
				{
					showHint();
				}
			}
		}
		
		// Bonus level: the current combo count capped at 10, plus up to 3 for a long first group.
		// With combo 2 and a 5-long first group, the bonus is 2 + 2 = 4, so each fruit scores (4 +
		// 1) × 10 = 50, and addScore caps a single hit at 100.
		int ComboHit = level.getComboHits();
		
		if(ComboHit>10)
		{
			ComboHit=10;
		}	
		
		if(result.Count>0)
		{
			ComboHit += Mathf.FloorToInt(Mathf.Clamp(result[0].Count - 3,0,3));
		}		
		
		bool hasMatchJug = false;
		
		for(int column=0;column<result.Count;column++)
		{
			for(int row=0;row<result[column].Count;row++)
			{	
				MatchPoint matchPoint = result[column][row];

				Fruit fruit = level.getFruitAtLocation(matchPoint.column , matchPoint.row);
				
				if(fruit)
				{
					if(!hasMatchJug)
					{
						// At most one power-up is made per call. If either of the first two groups
						// is 5 or longer, the third fruit of group 0 becomes a ruby and is kept
						// rather than destroyed. Otherwise, exactly two groups turn the second
						// fruit of group 0 into a jug, and a first group of exactly 4 turns it
						// into juice.
						bool upDownMatch = false;
						
						if(result[0].Count>=5)
						{
							upDownMatch = true;
						}
						
						if(result.Count>1 && result[1].Count>=5)
						{
							upDownMatch = true;
						}
						
						// Group 0 is visited first, so its second fruit (row 1) comes before its
						// third. The upDownMatch guard on the jug and juice branches keeps a
						// 5-match from producing a jug or juice before the ruby check runs.
						if(upDownMatch && allowMove && column == 0 && row == 2 && !fruit.isBomb())
						{							
							if(achievements)
							{
								achievements.OnRubyCreate();
							}

							PlaySound(HitMatchRubySound, 0.5f);

							fruit.powerUp = 3;

							hasMatchJug = true;
							
							fruit.DoNotDestroy = true;
						}
						else if(result.Count==2 && allowMove && row == 1 && column == 0 && !fruit.isBomb() && !upDownMatch)
						{
							if(achievements)
							{
								achievements.OnJugCreate();
							}

							PlaySound(HitMatchJugSound, 0.5f);

							fruit.BonusPowerUp = 2;

							hasMatchJug = true;
						}
						else if(result[0].Count==4 && allowMove && column == 0 && row == 1 && !fruit.isBomb() && !upDownMatch)
						{
							if(achievements)
							{
								achievements.OnJuiceCreate();
							}

							PlaySound(HitMatch4Sound, 0.5f);

							fruit.BonusPowerUp = 1;

							hasMatchJug = true;
						}

					}

					// The ruby's DoNotDestroy flag is cleared right after it is skipped, so later
					// hits can destroy it normally.
					if(fruit.DoNotDestroy)
					{
						fruit.DoNotDestroy = false;
					}
					else
					{
						fruit.HitFruit(fruit, (ComboHit+1) * 10);
					}
				}
			}
		}
		
		if(result.Count>0)
		{			
			// The plain hit sound plays for a 3-match and during the completion sequence. The
			// 4-match, jug and ruby cases played their own sounds above.
			if(result[0].Count == 3 || !allowMove)
			{
				PlaySound(HitEffectNormalSound, 0.7f);
			}

			// Praise and sound play at combo counts 4, 9, 14, 20, 25 and 30. The count goes up by
			// one after each call that found a match, and swapFruit resets it for the next move.
			if(level.getComboHits() == 4)
			{
				if(LastFeedBackSound==1)
				{
					ShowGuiMessage(0);
				
					PlaySound(ComboSounds[0], 0.3f);
				
					LastFeedBackSound = 0;
				}
				else
				{
					ShowGuiMessage(1);
				
					PlaySound(ComboSounds[1], 0.3f);
										
					LastFeedBackSound = 1;
				}				
			}
			
			if(level.getComboHits() == 9)
			{
				ShowGuiMessage(2);
				PlaySound(ComboSounds[2], 0.3f);
			}
			
			if(level.getComboHits() == 14)
			{
				ShowGuiMessage(3);
				PlaySound(ComboSounds[3], 0.3f);
			}
			
			if(level.getComboHits() == 20)
			{
				ShowGuiMessage(4);
				PlaySound(ComboSounds[4], 0.3f);
			}
			
			if(level.getComboHits() == 25)
			{
				ShowGuiMessage(5);
				PlaySound(ComboSounds[5], 0.3f);
			}
			
			if(level.getComboHits() == 30)
			{
				ShowGuiMessage(6);
				PlaySound(ComboSounds[6], 0.3f);
			}
			
			level.setComboHits(level.getComboHits()+1);

			if(achievements)
			{
				achievements.OnComboCreate(level.getComboHits());
			}
		}
		
		return result.Count;
	}
	
	/// <summary>
	/// Ignored outside normal play. Otherwise the hit cell is struck, and then each of its four
	/// neighbours is struck too if its grid object or ghost carries a BrickHelper. So blockers next
	/// to a match also take damage.
	/// </summary>
	public void onFruitHit(Fruit fruit, int column, int row)
	{
		if(GameStatus != GameStatusList.Ready || !allowMove)
		{
			return;
		}
		
		HitBlock(fruit, column, row);
		
		//side blocks also...		
		
		List<Vector2> neighbors = new List<Vector2>();
		
		neighbors.Add(new Vector2(column - 1, row));
		neighbors.Add(new Vector2(column, row - 1));
		neighbors.Add(new Vector2(column + 1, row));
		neighbors.Add(new Vector2(column, row + 1));
		
		for(int index = 0; index < neighbors.Count; index ++)
		{
			GameObject blockObject = level.getGameObjectAtLocation(Mathf.FloorToInt(neighbors[index].x), Mathf.FloorToInt(neighbors[index].y));
			
			if(blockObject)
			{
				BrickHelper brick = blockObject.GetComponent<BrickHelper>();
				
				if(brick)
				{
					HitBlock(fruit, Mathf.FloorToInt(neighbors[index].x), Mathf.FloorToInt(neighbors[index].y));
					// A grid object found with a BrickHelper takes priority. The ghost lookup only
					// runs when the cell's grid object does not qualify, so a neighbour is struck
					// at most once.
					continue;
				}
			}
			
			GameObject ghostObject = level.getGhostAtLocation(Mathf.FloorToInt(neighbors[index].x), Mathf.FloorToInt(neighbors[index].y));
			
			if(ghostObject)
			{
				BrickHelper brick = ghostObject.GetComponent<BrickHelper>();
				
				if(brick)
				{
					HitBlock(fruit, Mathf.FloorToInt(neighbors[index].x), Mathf.FloorToInt(neighbors[index].y));
				}
			}
		}
	}
	
	/// <summary>
	/// Sends OnHit to every creature component found on the ghost object at the cell. The active
	/// fish is hit too when it lies within 0.6 cells of the cell on both axes.
	/// </summary>
	public void HitGhosts(int column, int row)
	{
		GameObject item = level.getGhostAtLocation(column, row);
		
		if(item)
		{
			Ghost ghost = item.GetComponent<Ghost>();
			
			if(ghost)
			{
				ghost.OnHit();			
			}
			
			BlackGhost blackGhost = item.GetComponent<BlackGhost>();
			
			if(blackGhost)
			{
				blackGhost.OnHit();			
			}
					
			Tarantula tarantula = item.GetComponent<Tarantula>();
			
			if(tarantula)
			{
				tarantula.OnHit();			
			}
			
			Witch witch = item.GetComponent<Witch>();
			
			if(witch)
			{
				witch.OnHit();			
			}
			
			SeaHorse seaHorse = item.GetComponent<SeaHorse>();
			
			if(seaHorse)
			{
				seaHorse.OnHit();			
			}
			
			Crab crab = item.GetComponent<Crab>();
			
			if(crab)
			{
				crab.OnHit();			
			}
			
			PuffFish puffFish = item.GetComponent<PuffFish>();
			
			if(puffFish)
			{
				puffFish.OnHit();			
			}
		}
		
		
		if(ActiveFish && ActiveFish.gameObject)
		{
			if( Mathf.Abs(ActiveFish.transform.position.x - column) <=0.6f)
			{
				if(Mathf.Abs(ActiveFish.transform.position.y - row)<=0.6f)
				{				
					ActiveFish.OnHit();
				}
			}			
		}
	}

	/// <summary>
	/// Damages the grid object at a cell according to its tag. fruit supplies the colour for
	/// coloured bricks and the power-up level for creatures that only juice or jug hits can harm.
	/// The tag checks run one after another and each is tested separately.
	/// </summary>
	public void HitBlock(Fruit fruit, int column, int row, bool HadFruit = false)
	{
		GameObject item = level.getGameObjectAtLocation(column, row);
		
		if(item)		
		{			
			if(item.tag == "brick")
			{
				Brick brick = item.GetComponent<Brick>();
				
				if(brick)
				{
					// A brick with no colour breaks on any hit; a coloured one only on a hit from
					// a fruit with the same tag. The sound is chosen by the health before the hit:
					// 4 unlock, 3 chain, 2 crack, and anything else plain.
					if(brick.color == string.Empty || brick.color == fruit.tag)
					{
						if(brick.health==4)
						{
							PlaySound(UnlockSound, 0.5f);
						}
						else if(brick.health==3)
						{
							PlaySound(ChainBreakSound, 0.9f);
						}
						else if(brick.health==2)
						{
							PlaySound(WallCrackSound, 0.3f);
						}
						else
						{
							PlaySound(BrickSound, 0.8f);	
						}
						
						brick.onHit();
					}					
				}
				else
				{
					// Objects tagged brick but without a Brick component are handled by component.
					// Pumpkins, spiders, tarantulas and clams need a juice or jug hit (powerUp 1
					// or 2). Angry walls, stones, sea shells and mystery crates take any hit.
					// Coral is told whether the hit came from juice. A star fish needs juice or
					// jug and is told whether it was a jug.
					Pumpkin pumpkin = item.GetComponent<Pumpkin>();
					
					if(pumpkin && fruit)
					{
						if(fruit.powerUp == 1 || fruit.powerUp == 2)
						{						
							pumpkin.Hit();
							
							PlaySound(BrickSound, 0.8f);
						}
					}
					
					AngryWall angryWall = item.GetComponent<AngryWall>();
					
					if(angryWall)
					{
						if(angryWall.health>1)
						{			
							PlaySound(WallCrackSound, 0.4f);
						}
						else
						{
							PlaySound(BrickSound, 0.8f);
						}
						
						angryWall.OnHit();
					}
					
					AngryStone angryStone = item.GetComponent<AngryStone>();
					
					if(angryStone)
					{					
						if(angryStone.health>1)
						{			
							PlaySound(WallCrackSound, 0.4f);
						}
						else
						{
							PlaySound(BrickSound, 0.8f);
						}
						
						angryStone.OnHit();
					}
					
					Spider spider = item.GetComponent<Spider>();
					
					if(spider && fruit)
					{
						if(fruit.powerUp == 1 || fruit.powerUp == 2)
						{						
							spider.OnHit();				
						}
					}
					
					Tarantula tarantula = item.GetComponent<Tarantula>();
					
					if(tarantula && fruit)
					{
						if(fruit.powerUp == 1 || fruit.powerUp == 2)
						{						
							tarantula.OnHit();				
						}
					}
					
					Clam clam = item.GetComponent<Clam>();
					
					if(clam && fruit)
					{
						if(fruit.powerUp == 1 || fruit.powerUp == 2)
						{						
							clam.OnHit();				
						}
					}
					
					SeaShell seaShell = item.GetComponent<SeaShell>();
					
					if(seaShell)
					{					
						PlaySound(WallCrackSound, 0.4f);
						
						seaShell.OnHit();
					}
					
					Coral coral = item.GetComponent<Coral>();
					
					if(coral && fruit)
					{
					    if(fruit.powerUp == 1)
						{
							coral.onHit(true);						
						}
						else
						{
							coral.onHit(false);
						}
						
						PlaySound(WallCrackSound, 0.4f);
					}
					
					StarFish starFish = item.GetComponent<StarFish>();
					
					if(starFish && fruit)
					{
					    if(fruit.powerUp == 1 || fruit.powerUp == 2)
						{
							if(fruit.powerUp == 2)
							{
								starFish.onHit(true);						
							}
							else
							{
								starFish.onHit(false);
							}
							
							PlaySound(WallCrackSound, 0.4f);
						}
					}
					
					MysteryCrate mysteryCrate = item.GetComponent<MysteryCrate>();
					
					if(mysteryCrate)
					{
						PlaySound(BrickSound, 0.8f);
						
						mysteryCrate.OnHit();
					}
				}
			}
			
			// The glass tag covers both glass and webs. Glass at health 3 plays the chain sound
			// before taking the hit.
			if(item.tag == "glass")
			{
				Glass glass = item.GetComponent<Glass>();
				
				if(glass)
				{
					if(glass.health==3)
					{
						PlaySound(ChainBreakSound, 0.6f);					
					}
					else
					{
						PlaySound(GlassSound, 0.6f);	
					}
					
					glass.onHit();
				}
				
				Web web = item.GetComponent<Web>();
				
				if(web)
				{
					web.OnHit();
					
					PlaySound(WebDestroySound, 0.5f);
				}
			}
			
			if(item.tag == "ice")
			{		
				IceCube iceCube = item.GetComponent<IceCube>();
				PlaySound(IceBreakSound, 1.0f);
				iceCube.onHit();
			}
			
			if(item.tag == "puzzle")
			{		
				Puzzle puzzle = item.GetComponent<Puzzle>();
				
				// Puzzle pieces turn only while the puzzle is unsolved and the piece is not yet
				// fixed in place.
				if(!level.GetPuzzleResolved() && !puzzle.isItemFixed())
				{
					PlaySound(PuzzleTurnSound, 0.9f);
					
					puzzle.OnHit();
				}
			}
			
			if(item.tag == "fanSwitch")
			{		
				FanSwitch fanSwitch = item.GetComponent<FanSwitch>();
				
				PlaySound(FanSwitchSound, 1.0f);
					
				fanSwitch.OnHit();
			}
		}
	}
	
	/// <summary>
	/// Drops one new fruit into the top of a column. Bombs, peppers, juice, jug and time bonuses
	/// come on a schedule set by the global drop counter. A fish is also spawned when the level
	/// still needs fish and none is on screen.
	/// </summary>
	public void dropFruit(int column)
	{
		if(level.AllowDropFruit(column))
		{
			dropFruitCounter++;
			
			GameObject prefabFruit = fruits[UnityEngine.Random.Range(0, level.getFruitCount())];
			
			int numberOfVegetables = GameObject.FindGameObjectsWithTag("vegetable").Length;				
			
			bool isObjectDropped = false;

			// Every bombsInterval-th drop is a bomb that keeps the randomly chosen fruit's tag.
			// With an interval of 7, drops 7, 14, 21 and so on are bombs.
			if(level.getBombsInterval()>0 && (dropFruitCounter % level.getBombsInterval()) == 0)
			{
				string tagname = prefabFruit.tag;
				
				if(BombPrefab == null)
				{
					BombPrefab = Resources.Load("Sprites/Bomb") as GameObject;
				}
				
				prefabFruit = BombPrefab;
				
				prefabFruit.tag = tagname;

				isObjectDropped = true;
			}			

			// A pepper drops only while vegetables are still needed, none is on the board and the
			// column differs from the last pepper's. A pepper replaces a bomb if both fall on the
			// same drop.
			if(level.GetVegetables()>0 && numberOfVegetables==0 && vegetableDropColumn!=column)
			{
				prefabFruit = Resources.Load("Sprites/Pepper") as GameObject;
				vegetableDropColumn = column;

				isObjectDropped = true;
			}

			Fruit fruit;

			// Bombs and peppers are created fresh, while plain fruit comes from the pool.
			// Scheduled power-ups go only to pooled fruit.
			if(isObjectDropped)
			{
				GameObject droppedObject = (GameObject)Instantiate(prefabFruit, this.transform.position, Quaternion.identity);
				fruit = droppedObject.GetComponent<Fruit>();
			}
			else
			{
				fruit = PoolManager.getInstance().getFruit(prefabFruit.tag);
			}

			if(level.getJuiceInterval()>0 && !isObjectDropped && (dropFruitCounter % level.getJuiceInterval()) == 0)
			{
				fruit.powerUp = 1;		
			}
			
			// Jug is applied after juice, so when both intervals divide the counter the fruit
			// becomes a jug. With intervals 10 and 15, drop 30 is a jug.
			if(level.getJugInterval()>0 && !isObjectDropped && (dropFruitCounter % level.getJugInterval()) == 0)
			{
				fruit.powerUp = 2;		
			}
			
			// The fruit's logical row is the top row, but its position starts one row above the
			// board, so it falls into view.
			fruit.column = column;
			fruit.row = level.GetRows() - 1;
			
			fruit.transform.position = new Vector3(column, level.GetRows(), 1f);
			fruit.gameObject.SetActive(true);

			// The time-bonus schedule uses counter + 1, so with an interval of 12 the bonus lands
			// on drops 11, 23, 35 and so on. It only applies on timed levels.
			if(level.getTimeBonusInterval()>0 && level.getMaxTimeLimit()>-1 && ((dropFruitCounter + 1) % level.getTimeBonusInterval()) == 0)
			{
				fruit.AddTimeBonus();
			}
			
			level.setFruitLocation(column,(level.GetRows() - 1), fruit);
		}
		
		// This check runs even when no fruit could drop. It picks Fish1 to Fish3 (Random.Range
		// excludes the upper bound) and starts it at x −5, at a random row from 0 to rows − 2.
		if(level.GetFishCount()>0 && GameObject.FindGameObjectsWithTag("fish").Length==0)
		{
			GameObject tmpFish = (GameObject)Instantiate(Resources.Load("Sprites/Fish"+UnityEngine.Random.Range(1,4)) as GameObject, new Vector3(-5,UnityEngine.Random.Range(0,level.GetRows()-1),0.35f), Quaternion.identity);
			ActiveFish = tmpFish.GetComponent<Fish>();
		}
	}
	
	private void DeselectAll()
	{
		// The local list hides the fruits prefab field. It clears the highlight on every fruit the
		// level currently tracks.
		List<Fruit> fruits = level.GetAllFruits();
		
		for(int counter=0;counter < fruits.Count;counter++)
		{
			fruits[counter].SetSelected(false);
		}
	}

	//Sound Methods

	public void PlaySound(AudioClip sound, float volume = 1.0f)
	{
		// Sound effects scale with the global sound volume. For example, a setting of 80 and a
		// volume of 0.5 give 0.4. Null clips are ignored. PlayClipAtPoint creates a temporary
		// source at this object's position.
		if(sound != null)
			AudioSource.PlayClipAtPoint(sound, this.transform.position, ((float)LevelFactory.SoundVolume / 100f) * volume);
	}

	public void PlayMusic(AudioClip music)
	{
		// Plays a one-shot clip at the music volume, separate from the looping `audio` source.
		AudioSource.PlayClipAtPoint(music, this.transform.position, ((float)LevelFactory.MusicVolume / 100f));
	}
	
	/// <summary>
	/// Looping sources start at the current music volume, and only if they are not already playing,
	/// so calling this every frame does not restart them. Stopping is likewise skipped when they
	/// are already silent.
	/// </summary>
	public void PlayAudioSource(AudioSource audioSource, bool playing)
	{
		if(playing)
		{
			if(!audioSource.isPlaying)
			{
				audioSource.volume = (float)LevelFactory.MusicVolume / 100f;
				audioSource.Play();		
			}
		}
		else
		{
			if(audioSource.isPlaying)
			{
				audioSource.Stop();		
			}
		}
	}
	
	// Kill
	public void Kill() 
	{
		// Destroy gameobject
		Destroy(this.gameObject);
	}

	// Get singleton instance
	public static GameManager getInstance() 
	{
		// Falls back to searching for the object tagged GameController when Awake has not run yet.
		// That search throws if no such object exists.
		if(instance == null)
			instance = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameManager>();
		return instance;
	}
}
