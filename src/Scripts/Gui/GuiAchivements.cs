/*
 * Shows a scrollable list of achievements on a board over a grey overlay. Four string arrays
 * (AchivementNames, AchivementKeys, LockedLabels and UnLockedLabels) are matched by index, and
 * Awake loads a locked and an unlocked icon for each key in the same order. Update turns touch
 * drags, a coasting fling after release and the arrow keys into yPosition, kept between maxScroll
 * and 0. OnGUI draws each row offset by yPosition inside a clipping group and asks Achievements
 * for each key's progress. CloseThis reactivates parentMenu, frees the board texture and destroys
 * this GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiAchivements : MonoBehaviour {
	
	Achievements achivementsInstance;
	
	/// <summary>
	/// The four string arrays must stay the same length and order as AchivementKeys, because
	/// ShowAchivementItem reads all of them by the same index.
	/// </summary>
	string[] AchivementNames = { "Ruby Master", "Star Newbie", "Star Hunter", "Star Champion", "Ice Crasher", "Ice Smasher", "Juice Maniac",	
								"Fruit Squeezer", "Master of Disaster", "Ghost Buster", "Combo Idol", "Late Runner", "Match Hero",			
								"Boost Roller", "Easy Runner", "Early Bird", "Smart Matcher", "Top Ranker", "Rock Star", "Score Legend"};		
	string[] AchivementKeys = { "RubyMaster", "StarNewbie", "StarHunter", "StarChampion", "IceCrasher", "IceSmasher", "JuiceManiac", 	
								"FruitSqueezer", "MasterOfDisaster", "GhostBuster", "ComboIdol", "LateRunner", "MatchHero",			
								"BoostRoller", "EasyRunner", "EarlyBird", "SmartMatcher", "TopRanker", "RockStar", "ScoreLegend"};		
	/// <summary>
	/// Both lists are filled in key order from Resources; an entry is null when its resource is
	/// missing or is not a Texture, because of the as cast.
	/// </summary>
	List<Texture> AchivementsLocked;
	List<Texture> AchivementsUnlocked;
	
	
	string[] LockedLabels = { "Create 5 rubies in a level", "Collect 500 stars", "Collect 1000 stars", "Collect 1500 stars", 
							"Crash 100 ice cubes in a level", "Smash 500 angry ice cubes", "Create 100 juices in a level", 
							"Create 100 jugs in a level", "Fail level 1", "Bust 200 ghosts", "Make 35 combo matches with a move",
							"Finish a level with less than 2 seconds left", "Finish a level with no moves left", 
							"Use 5 ruby boosters in a level", "Make no specials in a level", "Score 50,000 points in a level", 
							"Score 75,000 points in a level", "Score 150,000 points in a level", "Score 250,000 points in a level",
							"Score 500,000 points in a level" };		
	string[] UnLockedLabels = { "Created 5 rubies in a level", "500 stars collected", "1000 stars collected", "1500 stars collected", 
							"100 ice cubes crashed", "500 angry ice cubes smashed",  "100 juices created", "100 jugs created", 
							"Level 1 failed", "200 ghosts busted", "made 35 combo matches", "Cleared a level with 2 seconds left", 
							"Cleared a level with no moves left", "5 ruby boosters used in a level", "Cleared a level without specials",
							"Scored 50,000 points in a level", "Scored 75,000 points in a level", "Scored 150,000 points in a level",
							"Scored 250,000 points in a level", "Scored 500,000 points in a level" };		
	
	public Texture gray;
	Texture BoardTexture;
	public AudioClip ClickSound;
	/// <summary>
	/// When true, OnGUI returns before drawing anything.
	/// </summary>
	bool Paused;
	
	public Font font;
	public Font descriptionFont;
	public MenuGui parentMenu;
	
	float boardWidth;
	float boardHeight;
	Rect backgroundRect;
	
	float yPosition;
	/// <summary>
	/// Per-frame scroll delta from the latest drag. After the finger lifts it is reused each frame,
	/// decaying, so the list coasts.
	/// </summary>
	float LastPush;
	/// <summary>
	/// Multiplies touch and key scrolling; Start replaces the default 50 with a fraction of the
	/// screen height on Android and iPhone.
	/// </summary>
	float ScrollSpeed = 50f;
	/// <summary>
	/// One tenth of the board height, used in Update to bound how far the list can scroll.
	/// </summary>
	float itemHeight;
	
	void Awake() {
		achivementsInstance = Achievements.getInstance();
		
		AchivementsLocked = new List<Texture>();
		AchivementsUnlocked = new List<Texture>();
		for (int i = 0; i < AchivementKeys.Length; i++){
			AchivementsLocked.Add(Resources.Load("Achievements/" + AchivementKeys[i]) as Texture);
			AchivementsUnlocked.Add(Resources.Load("Achievements/" + AchivementKeys[i] + "Unlocked") as Texture);
		}
	}
	
	// Use this for initialization
	void Start () {
		BoardTexture = Resources.Load("GamePlay/AchievementsMenu") as Texture;
		boardWidth = Screen.width * 0.95f;
		// The height follows the texture's aspect ratio; a 1000 px wide screen gives boardWidth
		// 950, and a 1024×2048 texture then gives boardHeight 1900.
		boardHeight = BoardTexture.height * boardWidth / BoardTexture.width;
		itemHeight = boardHeight * 0.1f;
		backgroundRect = new Rect((Screen.width - boardWidth) / 2, (Screen.height - boardHeight) / 2, boardWidth, boardHeight);
		
		// On a 1920 px tall screen, Android scrolls with 192 and iPhone with 96.
		if (Application.platform == RuntimePlatform.Android)	ScrollSpeed = Screen.height / 10f;
		if (Application.platform == RuntimePlatform.IPhonePlayer)	ScrollSpeed = Screen.height / 20f;
		
	}
	
	// Update is called once per frame
	void Update () {
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player){
			if (Input.GetKeyDown(KeyCode.Escape)){
				CloseThis();
			}
		}
	
		// Scrolling moves rows up, so the limit is negative; with 20 keys and itemHeight 100 it is
		// -2100.
		float maxScroll = - ((AchivementKeys.Length + 1) * itemHeight);
		if (Input.touchCount == 1) {
			if (Input.GetTouch(0).phase == TouchPhase.Moved ){
				if (Input.GetTouch(0).phase == TouchPhase.Moved ){
					Touch touch = Input.GetTouch(0);
					// The sign is inverted, so moving the finger up gives a negative delta and
					// moves the rows up with it.
					float deltaY = -touch.deltaPosition.y * ScrollSpeed * Time.deltaTime;
					LastPush = deltaY;
					float newScroll = yPosition + deltaY;
					if (newScroll > 0) newScroll = 0;
					if (newScroll < maxScroll) newScroll = maxScroll;
					yPosition = newScroll;
				}
			}
		}
		// While coasting, the delta applied is the value before decay, and LastPush then keeps
		// 14/15 of itself. A push of 30 goes 30, 28, 26.1 and so on, and drops below 1 and stops
		// after about 49 frames.
		if (Input.touchCount == 0 && Mathf.Abs(LastPush) > 0f) {
			float deltaY = LastPush;
			LastPush -= LastPush / 15f;
			if (Mathf.Abs(LastPush) < 1f) LastPush = 0f;
			float newScroll = yPosition + deltaY;
			if (newScroll > 0) newScroll = 0;
			if (newScroll < maxScroll) newScroll = maxScroll;
			yPosition = newScroll;
		}
		// Arrow keys step half of ScrollSpeed per frame, and each direction clamps only the bound
		// it can cross.
		if (Input.GetKey(KeyCode.UpArrow)){
			float newScroll = yPosition + 0.5f * ScrollSpeed;
			if (newScroll > 0) newScroll = 0;
			yPosition = newScroll;
		}
		if (Input.GetKey(KeyCode.DownArrow)){
			float newScroll = yPosition - 0.5f * ScrollSpeed;
			if (newScroll < maxScroll) newScroll = maxScroll;
			yPosition = newScroll;
		}

	}
	
	void OnGUI() {
		
		if (Paused) return;
		
		GUIStyle style = new GUIStyle();
		style.font = font;
		style.normal.textColor = Color.white;
		style.alignment = TextAnchor.MiddleLeft;
		style.fontSize = Util.getFontSize(Util.FontSizeMode.Bigger);
		
		// The grey texture covers the whole screen behind the board.
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), gray, ScaleMode.StretchToFill, true );
		
		if (BoardTexture != null) {
			GUI.DrawTexture(backgroundRect, BoardTexture, ScaleMode.ScaleToFit, true );
		}

		// Invisible close hotspot over the top-right corner of the board.
		if (GUI.Button(new Rect(backgroundRect.x + backgroundRect.width * 0.83f, backgroundRect.y + backgroundRect.height *0.02f, backgroundRect.width * 0.15f, backgroundRect.height * 0.12f), string.Empty, style)){
			CloseThis();
		}
		
		// The group clips the rows to a window spanning 20% to 74% of the board height.
		// Coordinates in ShowAchivementItem are relative to its corner, so scrolled rows are cut
		// off at its edges.
		GUI.BeginGroup(new Rect(backgroundRect.x + backgroundRect.width * 0.08f,
		                        backgroundRect.y + backgroundRect.height *0.2f,
		                        backgroundRect.width * 0.9f,
		                        backgroundRect.height * 0.54f));
		
		for (int i = 0; i < AchivementKeys.Length; i++){
			// A progress of exactly 100 counts as unlocked; anything else is shown as locked.
			ShowAchivementItem(i, achivementsInstance.GetAchivementStatus(AchivementKeys[i]));
		}
		
		GUI.EndGroup();
	}
	
	void ShowAchivementItem(int index, float progress) {

		// Row i starts at yPosition plus i × 13% of the board height, with a square icon 10% of
		// the board height on a side.
		Rect imageRect = new Rect(0, yPosition + index * backgroundRect.height * 0.13f, backgroundRect.height * 0.1f, backgroundRect.height * 0.1f);
		GUIStyle style = new GUIStyle();
		style.font = font;
		
		if (progress == 100f) style.normal.textColor = Color.black;
		else style.normal.textColor = Color.gray;
		style.alignment = TextAnchor.MiddleLeft;
		style.fontSize = Util.getFontSize(Util.FontSizeMode.Medium);
		
		GUI.Label(new Rect(imageRect.width * 1.1f, imageRect.y, backgroundRect.width * 0.8f, backgroundRect.height * 0.08f), AchivementNames[index], style);
			
		style.font = descriptionFont;
		style.normal.textColor = Color.gray;
		style.fontSize = Util.getFontSize(Util.FontSizeMode.Big);
		if(progress == 100f) {
			GUI.DrawTexture(imageRect, AchivementsUnlocked[index], ScaleMode.ScaleToFit,true);
			GUI.Label(new Rect(imageRect.width * 1.1f, imageRect.y + imageRect.height * 0.48f, backgroundRect.width * 0.8f, backgroundRect.height * 0.05f), 
			          UnLockedLabels[index], style);
		}
		else {
			// Because && binds tighter than ||, the test matches indices 1 to 3, 5 and 9, the
			// cumulative goals in LockedLabels (500/1000/1500 stars, 500 angry ice cubes, 200
			// ghosts). Only these rows show a percentage, floored, so 99.7 reads "99%".
			if(index >= 1 && index <= 3 || index == 5 || index == 9) {
				GUI.Label(new Rect(backgroundRect.width * 0.71f, imageRect.y , backgroundRect.width * 0.1f, imageRect.height), Mathf.FloorToInt(progress) + "%", style);	
				}
			GUI.DrawTexture(imageRect, AchivementsLocked[index], ScaleMode.ScaleToFit,true);
			GUI.Label(new Rect(imageRect.width * 1.1f, imageRect.y + imageRect.height * 0.48f, backgroundRect.width * 0.8f, backgroundRect.height * 0.05f), 
			          LockedLabels[index], style);
		}
	}

	/// <summary>
	/// The parentMenu test also fails for a destroyed Unity object. The board texture loaded in
	/// Start is unloaded before the unused-asset sweep and GC run, and then this overlay's
	/// GameObject is destroyed.
	/// </summary>
	void CloseThis() {
		if (parentMenu) {
			parentMenu.IsActive = true;
		}
		PlaySound(ClickSound);
		Resources.UnloadAsset(BoardTexture);
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		Destroy(this.gameObject);
	}
	void PlaySound(AudioClip sound) {
		AudioSource.PlayClipAtPoint(sound, transform.position, LevelFactory.SoundVolume / 100.0f);
	}
}
