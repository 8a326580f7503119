/*
 * Shows the level-selection grid for LevelFactory.CurrentChapter as pages of 20 buttons that slide
 * sideways, and from it starts a level, returns to the chapter scene or asks the store to unlock
 * the chapter. Awake sizes the layout and picks the starting page. Update moves the slide offset
 * and the pulse counter. OnGUI redraws everything from that state on each GUI event. SlideIn,
 * NextPage and PrevioustPage set slideDirection, wait for Update to move xPosition, then snap it
 * to 0. LoadLevel and ExitToMenu share isLevelLoading, so only the first of them to start changes
 * scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Elreno.Adrotator;
using AssemblyCSharp;

public class LevelMapGui : MonoBehaviour {

	public Texture GreenForestBackground;
	public Texture GhostTownBackground;
	public Texture BlueOceanBackground;
	
	public Texture[] HeaderTextures;
	private Texture Background;
	
	public Texture GrayBackground;
	private Texture UnlockGhostTown;
	private Texture UnlockBlueOcean;
	
	public Texture JewelMashIcon;
	
	public Texture Next;
	public Texture Previous;
	
	public Texture Locked;
	public Texture Level0Star;
	public Texture Level1Star;
	public Texture Level2Star;
	public Texture Level3Star;
	
	/// <summary>
	/// Pixel offset added to every grid button: 0 centres the page and Screen.width puts it off the
	/// right edge. Next and Previous appear only while it is exactly 0.
	/// </summary>
	float xPosition;
	
	public AudioClip ClickSound;
	public AudioClip PopSound;
	public AudioClip PurchaseSound;
		
	public Font font;
	
	/// <summary>
	/// Set once a scene change begins. It blocks further LoadLevel, ExitToMenu and UnlockChapter
	/// calls, and it makes OnGUI stop after the header.
	/// </summary>
	private bool isLevelLoading = false;
	/// <summary>
	/// Pulse offset in pixels for Next and Previous. It moves by direction*Screen.height per frame,
	/// not per second.
	/// </summary>
	private float frameCounter = 0;
	private float direction = 0.001f;
	/// <summary>
	/// Reset in Awake to twice the screen width per second, so a full-width slide takes about half
	/// a second.
	/// </summary>
	private float flipSpeed = 500;
	private int itemsPerPage = 20;
	
	private int pageNumber = 1;
	private int totalPages = 1;
	
	public AudioClip LevelUnlockSound;
	
	/// <summary>
	/// Pixels by which the button of LevelFactory.UnlockEffectLevel is shrunk around its centre
	/// during the unlock animation.
	/// </summary>
	private Vector2 LevelEffectScale = new Vector2(0,0);
	/// <summary>
	/// Set to "hide" while the new level still shows as locked and shrinks, "show" while it grows
	/// back with its stars, and empty otherwise.
	/// </summary>
	private string UnlockEffectPhase = "";
	
	private float availableHeight;
	private float menuWidth;
	private float menuHeight;
	private float marginTop;
	
	/// <summary>
	/// -1 slides left, 1 slides right and 0 holds still.
	/// </summary>
	private float slideDirection;
	
	/// <summary>
	/// Added to page-local indices to turn them into LevelFactory level ids.
	/// </summary>
	private int LevelChapterOffset;
	
	void Awake() {
		// Cells are square and one sixth of 70% of the screen height: at height 1000 this gives
		// 700, cells of about 116.7 pixels and a marginTop of 322.
		availableHeight = Screen.height * 0.7f;
		menuWidth = availableHeight / 6;
		menuHeight = menuWidth;
		marginTop = availableHeight * 0.46f;
		
		UnlockGhostTown = Resources.Load("GamePlay/unlock-ghost") as Texture;
		
		LevelChapterOffset = LevelFactory.GetLevelChapterOffset();
		// The division is integer math before CeilToInt, so this is floor((count-1)/20)+1. 45
		// levels give 3 pages, 40 give 2, and 0 give 1.
		totalPages = Mathf.CeilToInt((LevelFactory.getChapterLevelCount(LevelFactory.CurrentChapter)  - 1)/itemsPerPage) + 1;
		if(totalPages < 1) {
			totalPages = 1;
		}
		
		// Opens on the page holding the last playable level: 25 levels into the chapter, 24/20=1,
		// so page 2, which covers chapter levels 21 to 40.
		pageNumber = Mathf.CeilToInt(((LevelFactory.getLastLockedLevel() - LevelChapterOffset) - 1)/itemsPerPage) + 1;
		pageNumber = Mathf.Clamp(pageNumber, 1, totalPages);
		
		xPosition = Screen.width;
		Background = GreenForestBackground;
		if(LevelFactory.CurrentChapter == 2) {
			Background = GhostTownBackground;
		}
		
		if(LevelFactory.CurrentChapter == 3) {
			Background = BlueOceanBackground;
		}
		
		flipSpeed = Screen.width*2;
		
		audio.volume = LevelFactory.MusicVolume/100f;
		
		StartCoroutine(SlideIn());
	}
	
	void Update () {		
		if(slideDirection != 0) {
			xPosition += flipSpeed * Time.deltaTime * slideDirection;
		}
		
		// At height 1000 the counter climbs by 1 per frame and turns around once it passes
		// Screen.height/50 = 20.
		frameCounter += direction * Screen.height;
		if(frameCounter > Screen.height/50) {
			direction = -direction;
		}
		
		if(frameCounter < 0) {
			direction = -direction;
		}
		
		if(Application.platform == RuntimePlatform.Android ||
			Application.platform == RuntimePlatform.WP8Player ) {
			if(Input.GetKeyDown(KeyCode.Escape)) {
				StartCoroutine(ExitToMenu());	
			}
		}
	}
		
	void OnGUI() {
		GUI.depth = 1000;
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		
		GUI.DrawTexture(new Rect(0, 0, screenWidth, screenHeight), Background, ScaleMode.StretchToFill, true);
		// Header height always uses the first header texture's aspect ratio, while the texture
		// itself is chosen by CurrentChapter-1.
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.width * HeaderTextures[0].height/HeaderTextures[0].width), HeaderTextures[LevelFactory.CurrentChapter-1], ScaleMode.StretchToFill, true);
		
		GUIStyle noBackground = new GUIStyle();
		
		if(Elreno.Adrotator.AdRotatorConfig.current.ShowJewelMashIcon) {
			Rect JewelMashButton = new Rect(screenWidth * 0.72f, screenHeight * 0.1f, screenWidth * 0.17f, screenWidth * 0.17f);
			GUI.DrawTexture(JewelMashButton, JewelMashIcon, ScaleMode.ScaleToFit, true);
			if(GUI.Button(JewelMashButton, string.Empty, noBackground)) {
				if(LevelFactory.IsForAmazon) {
					Application.OpenURL("amzn://apps/android?p=com.elreno.jewelmash");
				}
				else {
					Application.OpenURL("market://details?id=com.elreno.jewelmash");
				}
			}
		}
		
		// Background and header stay visible during a load, but nothing below can be pressed.
		if(isLevelLoading) {
			return;
		}
		
		// On a locked chapter the grid is still drawn, but its clicks are ignored and the unlock
		// window covers it.
		bool LockedPage = LevelFactory.IsChapterLocked(LevelFactory.CurrentChapter);
		
		// Invisible hit area over the top-left of the header acts as the back button.
		if(GUI.Button(new Rect(0, 0, screenWidth * 0.2f, screenHeight * 0.12f), " ", noBackground)) {
			StartCoroutine(ExitToMenu());	
		}
		
		// pageNumber reaches totalPages+1 only through NextPage. NextPage is offered on the last
		// page in chapter 3 only.
		if(pageNumber > totalPages) {
			GUIStyle labelstyle = new GUIStyle();
			labelstyle.font = font;
			labelstyle.alignment = TextAnchor.MiddleCenter;
			labelstyle.normal.textColor = Color.white;
			labelstyle.fontSize = Util.getFontSize(Util.FontSizeMode.Big);
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "More Levels Coming Soon...", labelstyle);
		}
		else {
			GUIStyle labelstyle = new GUIStyle();
			labelstyle.font = font;
			labelstyle.alignment = TextAnchor.MiddleCenter;
			labelstyle.normal.textColor = Color.white;
			labelstyle.fontSize = Mathf.FloorToInt(Util.getFontSize(Util.FontSizeMode.Bigger)*1.2f);
			
			// Five rows by four columns match itemsPerPage. For example, page 2, i=1, j=3 gives
			// 3+4+20=27, plus LevelChapterOffset.
			for(int i = 0; i < 5; i++) {
				for(int j = 1; j <= 4; j++) {
					int LevelId = j + i * 4 + (pageNumber-1) * itemsPerPage;
					LevelId += LevelChapterOffset;
					
					// Columns start at 0.11, 0.31, 0.51 and 0.71 of the width, shifted by
					// xPosition. Row 0 sits one cell above marginTop.
					Rect buttonRect = new Rect(xPosition + j * screenWidth * 0.2f - screenWidth * 0.09f, (i-1) * menuHeight + marginTop, menuWidth, menuHeight);
					if(LevelFactory.UnlockEffectLevel == LevelId) {
						// Subtracting LevelEffectScale from the size and adding half of it to the
						// position keeps the animated button centred.
						buttonRect = new Rect(buttonRect.x + (LevelEffectScale.x/2), buttonRect.y + (LevelEffectScale.y/2), buttonRect.width - LevelEffectScale.x, buttonRect.height - LevelEffectScale.y);
					}
					
					if(LevelId <= LevelFactory.MaxLevels) {
						// Levels beyond getLastLockedLevel() draw as locked, except the chapter's
						// first level, which always shows open.
						if(LevelId > LevelFactory.getLastLockedLevel() && LevelId - LevelChapterOffset != 1) {
							GUI.DrawTexture(buttonRect, Locked, ScaleMode.ScaleToFit, true);
						}
						else {
							if(LevelFactory.UnlockEffectLevel == LevelId && UnlockEffectPhase == "hide") {
								GUI.DrawTexture(buttonRect, Locked, ScaleMode.ScaleToFit, true);
							}
							else {
								LevelResult resultLevel = LevelFactory.GetLevelResult(LevelId);
								Texture starsTexture = Level0Star;
								if(resultLevel.stars == 1) {
									starsTexture = Level1Star;
								}
								if(resultLevel.stars == 2) {
									starsTexture = Level2Star;
								}
								if(resultLevel.stars == 3) {
									starsTexture = Level3Star;
								}
								GUI.DrawTexture(buttonRect, starsTexture, ScaleMode.ScaleToFit, true);
								
								// The number is drawn in black at offsets of 1 and 2 pixels under
								// the white text as a shadow. It stays hidden on the animated
								// level until SlideIn clears UnlockEffectLevel.
								if(LevelFactory.UnlockEffectLevel != LevelId) {
									labelstyle.normal.textColor = Color.black;
									GUI.Label(new Rect(buttonRect.x + 1, buttonRect.y + 1, buttonRect.width, buttonRect.height), LevelId.ToString(), labelstyle);
									GUI.Label(new Rect(buttonRect.x + 2, buttonRect.y + 2, buttonRect.width, buttonRect.height), LevelId.ToString(), labelstyle);
									labelstyle.normal.textColor = Color.white;
									GUI.Label(buttonRect, LevelId.ToString(), labelstyle);
								}
								
								if(GUI.Button(buttonRect, " ", noBackground) && LockedPage == false) {
									StartCoroutine(LoadLevel(LevelId));
								}
							}
						}
					}
				}
			}
		}
		
		float elemetSpace = screenHeight * 0.06f;
		
		// In chapter 3 Next also shows on the last page, leading to the coming-soon page.
		// Requiring xPosition == 0 hides it during slides.
		if((totalPages > pageNumber || (LevelFactory.CurrentChapter == 2 && totalPages > pageNumber || LevelFactory.CurrentChapter == 3 && totalPages >= pageNumber)) && xPosition == 0) {
			
			// frameCounter moves Next left and Previous right, so both pulse toward the centre.
			Rect NextButton = new Rect(screenWidth * 0.75f - frameCounter, Screen.height - Screen.height * 0.18f, screenWidth * 0.2f, elemetSpace);
		
			GUI.DrawTexture(NextButton, Next, ScaleMode.ScaleToFit, true);
			if(GUI.Button(NextButton, " ", noBackground) && LockedPage == false) {
				PlaySound(PopSound);
				StartCoroutine(NextPage());
			}
		}
		
		if(pageNumber > 1 && xPosition == 0) {
			
			Rect PreviousButton = new Rect(screenWidth * 0.05f + frameCounter, Screen.height - Screen.height * 0.18f, screenWidth * 0.2f, elemetSpace);
		
			GUI.DrawTexture(PreviousButton, Previous, ScaleMode.ScaleToFit, true);
			if(GUI.Button(PreviousButton, " ", noBackground) && LockedPage == false) {
				PlaySound(PopSound);
				StartCoroutine(PrevioustPage());
			}
		}
		
		if(LockedPage) {
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GrayBackground, ScaleMode.StretchToFill, true);

			float UnlockWidth = Screen.width * 0.9f;
			// The window is 90% of the screen width, keeps the texture's aspect ratio and is
			// centred. The close and purchase areas are placed as fractions of it.
			float UnlockHeigth = UnlockGhostTown.height * UnlockWidth / UnlockGhostTown.width;

			Rect windowRect = new Rect((Screen.width - UnlockWidth)/2, (Screen.height - UnlockHeigth)/2, UnlockWidth, UnlockHeigth);
			 
			GUI.DrawTexture(windowRect, UnlockGhostTown, ScaleMode.StretchToFill, true);
			
			if(GUI.Button(new Rect(windowRect.x + windowRect.width * 0.85f, windowRect.y, windowRect.width * 0.15f, windowRect.width * 0.15f), string.Empty, noBackground)) {
				StartCoroutine(ExitToMenu());	
			}
			
			if(GUI.Button(new Rect(windowRect.x + windowRect.width * 0.48f, windowRect.y + windowRect.height * 0.71f, windowRect.width * 0.43f, windowRect.width * 0.2f), string.Empty, noBackground)) {
				UnlockChapter();
			}
		}
	}
	
	/// <summary>
	/// Waits until Update brings the page from the right edge, then snaps it to exactly 0.
	/// </summary>
	IEnumerator SlideIn() {
		slideDirection = -1;
		while(xPosition > 0) {
			yield return null;
		}
		slideDirection = 0;
		xPosition = 0;
		if(LevelFactory.UnlockEffectLevel > -1) {
			PlaySound(LevelUnlockSound);
			UnlockEffectPhase = "hide";
			// Ten steps of 10 ms shrink the locked button: the scale rises from 0 to 0.9 of
			// menuWidth.
			for(int i = 0; i < 10; i++)  {
				float newScale = i*(menuWidth/10);
				if(newScale > menuWidth) {
					newScale = menuWidth;	
				}
				LevelEffectScale = new Vector2(newScale, newScale);
				yield return new WaitForSeconds(0.01f);
			}
			
			UnlockEffectPhase = "show";
			// Sixteen steps take the scale from menuWidth back to 0, so the star button grows from
			// nothing to full size.
			for(int i = 15; i >= 0; i--)  {
				float newScale = i*(menuWidth/15);
				if(newScale < 0) {
					newScale = 0;	
				}
				LevelEffectScale = new Vector2(newScale, newScale);
				yield return new WaitForSeconds(0.01f);
			}
			UnlockEffectPhase = "";
			// Clearing the id shows the number again and stops the effect from replaying.
			LevelFactory.UnlockEffectLevel = -1;
		}
		yield return null;
	}
	
	/// <summary>
	/// Slides the page off to the right, decrements pageNumber (not below 1), then slides the new
	/// page in from -Screen.width.
	/// </summary>
	IEnumerator PrevioustPage() {
		slideDirection = 1;
		while(xPosition < Screen.width) {
			yield return null;
		}
		slideDirection = 0;
		
		pageNumber--;
		
		if(pageNumber <= 1) {
			pageNumber = 1;
		}
		
		xPosition = -Screen.width;
		slideDirection = 1;
		while(xPosition < 0) {
			if(xPosition > 0) {
				xPosition = 0;
			}
			yield return null;
		}
		slideDirection = 0;
		xPosition = 0;
		
		yield return null;
	}
	
	/// <summary>
	/// Slides the page off to the left, moves it to the right edge, advances pageNumber, then
	/// slides it in to 0.
	/// </summary>
	IEnumerator NextPage() {
		slideDirection = -1;
		while(xPosition > -Screen.width) {
			yield return null;
		}
		xPosition = Screen.width;
		
		pageNumber++;
		// Allows the single coming-soon page past totalPages and falls back to totalPages beyond
		// that.
		if(pageNumber > totalPages + 1) {
			pageNumber = totalPages;
		}
		
		slideDirection = -1;
		while(xPosition > 0) {
			if(xPosition < 0) {
				xPosition = 0;
			}
			yield return null;
		}
		slideDirection = 0;
		xPosition = 0;
		
		yield return null;
	}
	
	/// <summary>
	/// Waits half a second so the click sound plays, then sets LevelFactory.CurrentLevel before the
	/// game scene loads.
	/// </summary>
	IEnumerator LoadLevel(int LevelNumber) {
		if(isLevelLoading) {
			yield break;	
		}
		if(Loading.getInstance() != null) {
			Loading.getInstance().Show();
		}
		
		isLevelLoading = true;
		
		PlaySound(ClickSound);
		
		yield return new WaitForSeconds(0.5f);
		
		LevelFactory.CurrentLevel = LevelNumber;
		
		Application.LoadLevelAsync("LevelGame");
	}
	
	/// <summary>
	/// Requests the unlock item for chapter 2 or 3; other chapters do nothing.
	/// </summary>
	void UnlockChapter() {
		if(isLevelLoading) {
			return;	
		}
		PlaySound(ClickSound);
		if(LevelFactory.CurrentChapter == 2) {
			Store.getInstance().Purchase("com.fruitbump.ghostunlock");
		}
		if(LevelFactory.CurrentChapter == 3) {
			Store.getInstance().Purchase("com.fruitbump.oceanunlock");
		}
	}
	
	IEnumerator ExitToMenu() {
		if(isLevelLoading) {
			yield break;	
		}
		
		isLevelLoading = true;
		
		PlaySound(ClickSound);
		
		yield return new WaitForSeconds(0.5f);
		
		Application.LoadLevel("Chapters");
	}
	
	public void OnPurchase() {
		PlaySound(PurchaseSound);
	}
	
	/// <summary>
	/// Plays a one-shot clip here, with LevelFactory.SoundVolume divided by 100 as its volume.
	/// </summary>
	void PlaySound(AudioClip sound) {
		 AudioSource.PlayClipAtPoint(sound, transform.position, LevelFactory.SoundVolume / 100f);
	}
}
