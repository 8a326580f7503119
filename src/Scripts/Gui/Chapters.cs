/*
 * Runs the chapter-select screen: a chapter board slides down from above the screen while clouds
 * drift across a stretched background, and invisible hotspots on the board open a chapter or
 * return to the menu. Awake puts the board one screen height above the top, and Start picks cloud
 * heights and starts SlideIn. SlideIn then moves yPosition each frame, and OnGUI reads it to place
 * the board and every hotspot and label drawn relative to it. The board art and how many chapter
 * buttons appear both follow LevelFactory.getLastUnlockedChapter(). LoadChapters and ExitToMenu
 * share isLevelLoading, so only the first click or Back press changes scene.
 */
using UnityEngine;
using System.Collections;

public class Chapters : MonoBehaviour {
	
	public Texture Background;
	public Texture Header;
	public Texture[] ClassicBoards;
	public Texture[] Clouds;
	public AudioClip ClickSound;
	public AudioClip SlideSound;
	public Font font;
	
	/// <summary>
	/// Set by whichever of LoadChapters or ExitToMenu runs first; later calls return at once, so a
	/// double tap cannot queue two scene loads.
	/// </summary>
	bool isLevelLoading = false;
	/// <summary>
	/// Top edge of the board in screen pixels, read by OnGUI every pass and driven from
	/// -Screen.height to 5% of the screen height by SlideIn.
	/// </summary>
	float yPosition;
	float xPositionCloud1;
	/// <summary>
	/// Clouds 2 and 3 start left of cloud 1, which starts at 0, so the three do not begin stacked
	/// on one another.
	/// </summary>
	float xPositionCloud2 = -100.0f; 
	float xPositionCloud3 = -50.0f; 
	float yPositionClould1;
	float yPositionClould2;
	float yPositionClould3;
	
	
	// Use this for initialization
	void Awake (){
		// Starting a full screen height above the top keeps the board out of view until SlideIn
		// brings it down.
		yPosition = -Screen.height;
		// LevelFactory volumes are percentages, so 80 becomes 0.8 in the 0 to 1 range of
		// AudioSource.volume.
		audio.volume = LevelFactory.MusicVolume / 100.0f;
	}
	void Start () {
		
		// Cloud heights fall in the band from 8% to 30% of the screen height; on an 800 px screen
		// that is 64 to 240 px.
		yPositionClould1 = UnityEngine.Random.Range(Screen.height * 0.08f, Screen.height * 0.3f);
		yPositionClould2 = UnityEngine.Random.Range(Screen.height * 0.08f, Screen.height * 0.3f);
		yPositionClould3 = UnityEngine.Random.Range(Screen.height * 0.08f, Screen.height * 0.3f);
		
		StartCoroutine(SlideIn());
	}
	
	// Update is called once per frame
	void Update () {
		// On Android and WP8 the hardware Back button arrives as KeyCode.Escape.
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player){
			if (Input.GetKeyDown(KeyCode.Escape)){
				StartCoroutine(ExitToMenu());
			}
		}
	}
	
	void OnGUI() {
		
		// A higher GUI.depth is drawn behind OnGUI scripts with a lower depth, so this screen
		// stays behind other overlays.
		GUI.depth = 1000;
		
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Background, ScaleMode.StretchToFill, true );
		
		xPositionCloud1 += 10.0f * Time.smoothDeltaTime;
		xPositionCloud2 += 29.0f * Time.smoothDeltaTime;
		xPositionCloud3 += 8.0f * Time.smoothDeltaTime;
		
		// Once a cloud passes the right edge it restarts a full screen width to the left, with a
		// new height, and drifts back into view; at 1280 px wide, cloud 1 at 10 px/s needs 128 s
		// to reappear.
		if (xPositionCloud1 > Screen.width) {
			xPositionCloud1 = -Screen.width;
			yPositionClould1 = UnityEngine.Random.Range(Screen.height * 0.08f, Screen.height * 0.3f);
		}
		
		if (xPositionCloud2 > Screen.width) {
			xPositionCloud2 = -Screen.width;
			yPositionClould2 = UnityEngine.Random.Range(Screen.height * 0.08f, Screen.height * 0.3f);
		}
		if (xPositionCloud3 > Screen.width) {
			xPositionCloud3 = -Screen.width;
			yPositionClould3 = UnityEngine.Random.Range(Screen.height * 0.08f, Screen.height * 0.3f);
		}
		
		GUI.DrawTexture(new Rect(xPositionCloud1, yPositionClould1, Screen.width *.2f, Screen.height * 0.1f), Clouds[1], ScaleMode.ScaleToFit, true);
		GUI.DrawTexture(new Rect(xPositionCloud2, yPositionClould2, Screen.width *.3f, Screen.height * 0.2f), Clouds[0], ScaleMode.ScaleToFit, true);
		GUI.DrawTexture(new Rect(xPositionCloud3, yPositionClould3, Screen.width *.1f, Screen.height * 0.1f), Clouds[0], ScaleMode.ScaleToFit, true);
		
		GUIStyle style = new GUIStyle();
		// An empty GUIStyle draws nothing, so this is a transparent hotspot over the top-left 20%
		// × 12% of the screen that acts as Back.
		if (GUI.Button(new Rect(0, 0, Screen.width * 0.2f, Screen.height * 0.12f), string.Empty, style)){
			StartCoroutine(ExitToMenu());
		}
		
		// Each later check overrides the one before: one unlocked chapter uses board 0, two use
		// board 1, and three or more use board 2.
		Texture cBoard = ClassicBoards[0];
		if (LevelFactory.getLastUnlockedChapter() > 1) {
			cBoard = ClassicBoards[1];
		}
		if (LevelFactory.getLastUnlockedChapter() > 2) {
			cBoard = ClassicBoards[2];
		}
		
		float cWidth = Screen.width * 0.7f;
		// The height keeps the texture's aspect ratio; on a 1000 px wide screen cWidth is 700, and
		// a 512×1024 board gives cHeight 1400.
		float cHeight = cWidth * cBoard.height / cBoard.width;
		
		
		Rect cRect = new Rect(Screen.width * 0.15f, yPosition, cWidth, cHeight);
		GUI.DrawTexture(cRect, cBoard, ScaleMode.ScaleToFit, true );
		
		// The hotspot fractions are relative to cRect, so buttons and labels slide with the board
		// and scale with the screen.
		if (GUI.Button(new Rect(cRect.x + cRect.width * 0.22f,  cRect.y + cRect.height * 0.23f, cRect.width * 0.6f, cRect.height * 0.1f), string.Empty, style)){
			StartCoroutine(LoadChapters(1));
		}
		GUIStyle label = new GUIStyle();
		label.font = font;		
		
		label.fontSize = Mathf.FloorToInt(Util.getFontSize(Util.FontSizeMode.Bigger));
		label.alignment = TextAnchor.MiddleLeft;
		label.normal.textColor = Color.white;
		// The count is stars earned against three per level; a 20-level chapter shows something
		// like "41/60".
		string lc = LevelFactory.getStarCount(1) + "/" + LevelFactory.getChapterLevelCount(1) * 3;
		// Each count is drawn twice in two colours, with the second copy one pixel lower and to
		// the right on top of the first, giving outlined text.
		GUI.Label(new Rect(cRect.x + cRect.width * 0.455f, cRect.y + cRect.height * 0.325f, cRect.width * 0.1f, cRect.width * 0.1f), lc, label);
		label.normal.textColor = Color.black;
		GUI.Label(new Rect(cRect.x + 1 + cRect.width * 0.455f, cRect.y + 1 + cRect.height * 0.325f, cRect.width * 0.1f, cRect.width * 0.1f), lc, label);
		
		
		// The chapter 2 button and star count appear only once chapter 2 is unlocked; the chapter
		// 3 block below follows the same rule.
		if (LevelFactory.getLastUnlockedChapter() > 1) {
			if (GUI.Button(new Rect(cRect.x + cRect.width * 0.2f,  cRect.y + cRect.height * 0.52f, cRect.width * 0.64f, 
				                    cRect.height * 0.1f), string.Empty, style)){
				StartCoroutine(LoadChapters(2));
			}
			label.normal.textColor = Color.black;
			string lc2 = LevelFactory.getStarCount(2) + "/" + LevelFactory.getChapterLevelCount(2) * 3;
			GUI.Label(new Rect(cRect.x + cRect.width * 0.44f, cRect.y + cRect.height * 0.615f, cRect.width*0.1f, cRect.width*0.1f), lc2, label);
			label.normal.textColor = Color.white;
			GUI.Label(new Rect(cRect.x + 1 + cRect.width * 0.44f, cRect.y + 1 + cRect.height * 0.615f, cRect.width*0.1f, cRect.width*0.1f), lc2, label);
			
		}
		
		if (LevelFactory.getLastUnlockedChapter() > 2) {
			if (GUI.Button(new Rect(cRect.x + cRect.width * 0.2f,  cRect.y + cRect.height * 0.82f, cRect.width * 0.64f, 
				                    cRect.height * 0.1f), string.Empty, style)){
				StartCoroutine(LoadChapters(3));
			}
			label.normal.textColor = Color.black;
			string lc3 = LevelFactory.getStarCount(3) + "/" + LevelFactory.getChapterLevelCount(3) * 3;
			GUI.Label(new Rect(cRect.x + cRect.width * 0.44f, cRect.y + cRect.height * 0.915f, cRect.width*0.1f, cRect.width*0.1f), lc3, label);
			label.normal.textColor = Color.yellow;
			GUI.Label(new Rect(cRect.x + 1 + cRect.width * 0.44f, cRect.y + 1 + cRect.height * 0.915f, cRect.width*0.1f, cRect.width*0.1f), lc3, label);
		}
		
		// The header is drawn last so the sliding board passes beneath it, and its height keeps
		// the header's aspect ratio at full screen width.
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.width * Header.height / Header.width), Header, ScaleMode.StretchToFill, true );
	}
	
	/// <summary>
	/// Each frame the step grows: Accellerator adds 0.05, plus one screen height per second of
	/// frame time. On an 800 px screen at 60 fps the first step is about 13.4 px, and the 840 px
	/// trip from -800 to 40 takes about 57 frames. The clamp stops the board exactly at 5% instead
	/// of overshooting.
	/// </summary>
	IEnumerator SlideIn() {
		
		PlaySound(SlideSound);
		float Accellerator = 0.0f;
		while (yPosition < Screen.height * 0.05f) {
			Accellerator += 0.05f;
			yPosition += Accellerator + Time.deltaTime * Screen.height;
			if (yPosition > Screen.height * 0.05f) yPosition = Screen.height * 0.05f;
			
			yield return null;
		}
		yPosition = Screen.height * 0.05f;
		
		yield return null;
	}
	
	/// <summary>
	/// Stores the chosen chapter in LevelFactory.CurrentChapter before loading LevelMap, and gives
	/// the click sound half a second to play before the scene is replaced.
	/// </summary>
	IEnumerator LoadChapters(int chapter){
		
		if (isLevelLoading) yield break;
		isLevelLoading = true;
		
		PlaySound(ClickSound);
		LevelFactory.CurrentChapter = chapter;
		
		yield return new WaitForSeconds(0.5f);
		
		Application.LoadLevel("LevelMap");
		
	}
	
	IEnumerator ExitToMenu() {
		
		if (isLevelLoading) yield break;
		isLevelLoading = true;
		
		PlaySound(ClickSound);
		
		yield return new WaitForSeconds(0.5f);
		
		Application.LoadLevel("LevelMenu");
		
	}
	/// <summary>
	/// PlayClipAtPoint plays the clip from a temporary source at this object's position, with the
	/// percentage setting scaled to 0 to 1.
	/// </summary>
	void PlaySound(AudioClip sound) {
		AudioSource.PlayClipAtPoint(sound, transform.position, LevelFactory.SoundVolume / 100.0f);
	}
}
