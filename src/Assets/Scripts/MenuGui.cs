/*
 * Runs the main menu. On a MenuGui's first Awake it copies store flags into LevelFactory, loads
 * saved data, starts the music and initialises achievements and social login. Update handles the
 * back key, follows LevelFactory.MusicVolume and advances a counter that makes the play button and
 * icon pulse. OnGUI draws buttons for settings, leaderboards, social pages and the chapter scene.
 * Every button except the store icon is ignored while IsActive is false, which this class sets
 * when it opens a settings, leaderboard or rating window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Elreno.Adrotator;

public class MenuGui : MonoBehaviour {

	/// <summary>
	/// Overwritten in every Awake, so getInstance returns the newest menu.
	/// </summary>
	private static MenuGui instance;
	
	/// <summary>
	/// Per-instance flag, so the setup block runs once for each MenuGui object.
	/// </summary>
	private bool MenuInit = false;
	
	public Texture Background;
	public Texture[] Fruits;

	
	public Texture PlayButton;
	public Texture ConnectButton;
	
	public Texture HighScoresButton;
	public Texture RateButton;
	
	public GameObject RateUsPrefab;
	
	public Texture JewelMashImage;
	
	public Texture SettingsTexture;
	
	public Texture AchievementsTexture;
	
	public Texture GooglePlusTexture;
	public Texture FacebookTexture;
	public Texture TwitterTexture;
	
	public Texture LeaderboardsTexture;
	
	public Font font;
	
	public AudioClip ClickSound;
	
	/// <summary>
	/// Makes frameCounter swing between 0 and about 25; OnGUI turns it into a pixel size.
	/// </summary>
	private float direction = 1;
	private float frameCounter = 0;
	public bool IsForSamsung = false;

	public bool IsForAmazon = false;
	
	public bool IsForNokia = false;

	public bool IsActive = true;
	
	/// <summary>
	/// Last music volume applied, compared on every frame with LevelFactory.MusicVolume.
	/// </summary>
	private float MusicVolume = 100;
	
	/// <summary>
	/// Lets the exit interstitial show at most once, so a later back press quits.
	/// </summary>
	private bool ExitAdsShown = false;
	
	void Awake() {
		// -1 is SleepTimeout.NeverSleep, which keeps the screen on.
		Screen.sleepTimeout = -1;
		if(!MenuInit) {
			MenuInit = true;
			// Store flags are set on LevelFactory before LoadGameData runs.
			LevelFactory.IsForAmazon = IsForAmazon;
			LevelFactory.IsForSamsung = IsForSamsung;
			LevelFactory.IsForNokia = IsForNokia;

			if(Application.platform == RuntimePlatform.IPhonePlayer) {
				Application.targetFrameRate = 60;
			}

			LevelFactory.LoadGameData();
			MusicVolume = LevelFactory.MusicVolume;
			audio.volume = MusicVolume / 100;
			
			if(!audio.isPlaying) {
				audio.Play();
			}

			// Achievements and social login start only after saved data has loaded.
			Achievements.getInstance().Initialize();	
			
			SocialConnect.getInstance().OnGameDataLoaded();
		}
		instance = this;		
	}

	/// <summary>
	/// Blocks menu input while the rating window exists. A destroyed Unity object tests false,
	/// which ends the half-second polling loop.
	/// </summary>
	IEnumerator ShowRate() {
		GameObject rateObj = (GameObject)Instantiate(RateUsPrefab, transform.position, Quaternion.identity);
		IsActive = false;
		
		while(rateObj) {
            yield return new WaitForSeconds(0.5f);
        } 
		IsActive = true;
		 
		yield return null;
	}
	
	void Update () {
		if(Application.platform == RuntimePlatform.Android ||
			Application.platform == RuntimePlatform.WP8Player) {
			if(IsActive) {
				if(Input.GetKeyDown(KeyCode.Escape)) {
					// The first back press shows an interstitial if one is loaded and exit ads are
					// allowed. Otherwise, or on any later press, the app quits.
					if(!ExitAdsShown && MyAdRotator.current.IsInterstitialsLoaded() && MyAdRotator.current.AllowExitAds) {
						ExitAdsShown = true;
						MyAdRotator.current.ShowInterstitials(true);
					}
					else {
						Application.Quit();
					}
				}
			}
		}
		
		if(MusicVolume != LevelFactory.MusicVolume) {
			MusicVolume = LevelFactory.MusicVolume;
			audio.volume = MusicVolume / 100;	
		}

		// The counter moves 50 units per second, so it takes half a second each way and about one
		// second per pulse.
		frameCounter += direction * 50 * Time.deltaTime;
		if(frameCounter > 25) {
			direction = -1;
		}
		
		if(frameCounter < 0) {
			direction = 1;
		}
	}
	
	void OnGUI() {
		GUI.depth = 1000;
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		
		// Scales the pulse with screen height: at height 1600, frameCounter 25 gives 50 pixels.
		float frameScale = frameCounter*(Screen.height/800f);
		
		// Subtracting half of frameScale from x and y while adding it to the size grows the rect
		// around its centre.
		Rect LogoRectGlow = new Rect(screenWidth * 0.516f - frameScale/2, screenHeight * 0.42f - frameScale/2, screenWidth * 0.4f + frameScale, screenHeight * 0.18f + frameScale);
		Rect HighScoresRectGlow = new Rect(screenWidth * 0.46f - frameScale/2, screenHeight * 0.64f - frameScale/2, screenWidth * 0.45f + frameScale, screenHeight * 0.1f + frameScale);
		
		Rect GooglePlusRect = new Rect(screenWidth * 0.57f, screenHeight * 0.01f, screenWidth * 0.12f, screenWidth * 0.12f);
		Rect FacebookRect = new Rect(screenWidth * 0.85f, screenHeight * 0.01f, screenWidth * 0.12f, screenWidth * 0.12f);
		Rect TwitterRect = new Rect(screenWidth * 0.71f, screenHeight * 0.01f, screenWidth * 0.12f, screenWidth * 0.12f);
		
		Rect AchievementsButton = new Rect(screenWidth * 0.15f, screenHeight * 0.01f, screenWidth * 0.12f, screenWidth * 0.12f);
		Rect LeaderboardsButton = new Rect(screenWidth * 0.29f, screenHeight * 0.01f, screenWidth * 0.12f, screenWidth * 0.12f);
		
		Rect SettingsRect = new Rect(screenWidth * 0.01f, screenHeight * 0.01f, screenWidth * 0.12f, screenWidth * 0.12f);
		
		GUI.DrawTexture(new Rect(0, 0, screenWidth, screenHeight), Background, ScaleMode.StretchToFill, true);
		GUI.DrawTexture(LogoRectGlow, PlayButton, ScaleMode.ScaleToFit, true);
		GUI.DrawTexture(SettingsRect, SettingsTexture, ScaleMode.ScaleToFit, true);

		GUIStyle noBackground = new GUIStyle();
		
		if(Elreno.Adrotator.AdRotatorConfig.current.ShowJewelMashIcon) {
			// Grows by frameScale/2 and shifts by frameScale/4, so it pulses at half amplitude and
			// stays centred.
			Rect JewelMashButton = new Rect(screenWidth * 0.1f - frameScale/4, screenHeight * 0.4f - frameScale/4, screenWidth * 0.22f + frameScale/2, screenWidth * 0.28f + frameScale/2);
			GUI.DrawTexture(JewelMashButton, JewelMashImage, ScaleMode.ScaleToFit, true);
			if(GUI.Button(JewelMashButton, string.Empty, noBackground)) {
				if(IsForAmazon) {
					Application.OpenURL("amzn://apps/android?p=com.elreno.jewelmash");
				}
				else {
					Application.OpenURL("market://details?id=com.elreno.jewelmash");
				}			
			}
		}
		
		if(GUI.Button(LogoRectGlow, "   ", noBackground) && IsActive) {
			StartCoroutine(OnPlayClick());
		}	
		if(GUI.Button(SettingsRect, "   ", noBackground) && IsActive) {
			// Input is turned off before the settings window is created and handed this menu as
			// parentMenu.
			IsActive = false;
			PlaySound(ClickSound);
			GameObject settings = (GameObject)Instantiate((Resources.Load("Prefabs/Settings") as GameObject), transform.position, Quaternion.identity);
			GuiSettings settingsComponent = settings.GetComponent<GuiSettings>();
			settingsComponent.parentMenu = this;
		}		
		
		if(SocialConnect.getInstance().IsLoggedIn()) {
			GUI.DrawTexture(HighScoresRectGlow, HighScoresButton, ScaleMode.ScaleToFit, true, HighScoresButton.height/HighScoresButton.width);
		} else {
			GUI.DrawTexture(HighScoresRectGlow, ConnectButton, ScaleMode.ScaleToFit, true, ConnectButton.height/ConnectButton.width);
		}
		if(GUI.Button(HighScoresRectGlow, "   ", noBackground) && IsActive) {
			PlaySound(ClickSound);
			if(SocialConnect.getInstance().IsLoggedIn()) {
				ShowLeaderboard();
			} else {
				// When not logged in, the flag has SocialConnect show high scores after login, and
				// login starts at once.
				SocialConnect.getInstance().ShowHighScoresAfterLogin = true;
				SocialConnect.getInstance().FBConnect();
			}
		}
		// These two hit areas have no texture of their own: one invites friends and the other
		// opens a web page.
		if(GUI.Button(new Rect(Screen.width * 0.06f, Screen.height * 0.69f, Screen.width * 0.3f, Screen.height * 0.08f), "", noBackground) && IsActive) {
			PlaySound(ClickSound);
			SocialConnect.getInstance().InviteFriends();
		}
		
		if(GUI.Button(new Rect(Screen.width * 0.07f, Screen.height * 0.57f, Screen.width * 0.26f, Screen.height * 0.085f), "", noBackground) && IsActive) {
			PlaySound(ClickSound);
			Application.OpenURL("https://www.facebook.com/FruitBump");
		}
		
		GUI.DrawTexture(GooglePlusRect, GooglePlusTexture, ScaleMode.ScaleToFit, true);
		if(GUI.Button(GooglePlusRect, string.Empty, noBackground) && IsActive) {
			PlaySound(ClickSound);
			Application.OpenURL("https://plus.google.com/117468886293581532405");	
		}
		GUI.DrawTexture(FacebookRect, FacebookTexture, ScaleMode.ScaleToFit, true);
		if(GUI.Button(FacebookRect, string.Empty, noBackground) && IsActive) {
			PlaySound(ClickSound);
			Application.OpenURL("https://www.facebook.com/FruitBump");	
		}
		
		GUI.DrawTexture(TwitterRect, TwitterTexture, ScaleMode.ScaleToFit, true);
		if(GUI.Button(TwitterRect, string.Empty, noBackground) && IsActive) {
			PlaySound(ClickSound);
			Application.OpenURL("https://twitter.com/fruitbump");	
		}
		
		if(Achievements.getInstance().IsActive()) {
			GUI.DrawTexture(AchievementsButton, AchievementsTexture, ScaleMode.ScaleToFit, true);
			if(GUI.Button(AchievementsButton, string.Empty, noBackground) && IsActive) {
				PlaySound(ClickSound);
				Achievements.getInstance().ShowAchivements(this);	
			}
		}
		
		// With EnableGameCircle the achievements service shows leaderboards. Otherwise the in-game
		// leaderboard is used, logging in first if needed.
		if(Achievements.getInstance().IsActive()) {
			GUI.DrawTexture(LeaderboardsButton, LeaderboardsTexture, ScaleMode.ScaleToFit, true);
			if(GUI.Button(LeaderboardsButton, string.Empty, noBackground) && IsActive) {
				PlaySound(ClickSound);
				if(Achievements.getInstance().EnableGameCircle) {
					Achievements.getInstance().ShowLeaderboards();																												
				} else {
					if(SocialConnect.getInstance().IsLoggedIn()) {
						ShowLeaderboard();
					} else {
						SocialConnect.getInstance().ShowHighScoresAfterLogin = true;
						SocialConnect.getInstance().FBConnect();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Creates the leaderboard window, passes it this menu and turns off menu input.
	/// </summary>
	public void ShowLeaderboard() {
		GameObject leaderboardObj = (GameObject)Instantiate((Resources.Load("Prefabs/Leaderboard") as GameObject), transform.position, Quaternion.identity);
		Leaderboard leaderboard = leaderboardObj.GetComponent<Leaderboard>();
		leaderboard.parentMenu = this;
		IsActive = false;
	}
	
	/// <summary>
	/// Requests an interstitial early, then waits half a second so the click sound plays before
	/// loading the chapter scene.
	/// </summary>
	IEnumerator OnPlayClick() {
		MyAdRotator.current.RequestInterstitials();
		
		PlaySound(ClickSound);
		
		yield return new WaitForSeconds(0.5f);
		
		Application.LoadLevel("Chapters");
	}
	
	void PlaySound(AudioClip sound) {
		 AudioSource.PlayClipAtPoint(sound, transform.position, LevelFactory.SoundVolume / 100f);
	}
	
	public static MenuGui getInstance() {
		return instance;
	}
}
