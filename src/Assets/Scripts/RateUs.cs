/*
 * Shows a full-screen rating prompt over GrayBackground, sized from a texture loaded in Start,
 * with rate and close buttons; the back key also closes it. Rating saves "no" under RateSaveKey
 * and opens Util.GetRateLink before the object is destroyed.
 */
using UnityEngine;

public class RateUs : MonoBehaviour {

	public Texture GrayBackground;
	private Texture RateUsTexture;
	
	public AudioClip ClickSound;
	
	/// <summary>
	/// PlayerPrefs key under which the rate button saves "no".
	/// </summary>
	public static string RateSaveKey = "RateUs-1194";
	
	void Start() {
		RateUsTexture = Resources.Load("GamePlay/rate-us") as Texture;
	}
	
	// Update is called once per frame
	void Update () {
		if(Application.platform == RuntimePlatform.Android ||
			Application.platform == RuntimePlatform.WP8Player ) {
			if(Input.GetKeyDown(KeyCode.Escape)) {
				CloseThis();	
			}
		}
	}
	
	void OnGUI() {
		// Depth 0 draws in front of the menu, which uses 1000.
		GUI.depth = 0;
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GrayBackground, ScaleMode.StretchToFill, true);

		float RateWidth = Screen.width * 0.8f;
		// The window is 80% of the screen width, centred, with its height taken from the texture's
		// aspect ratio.
		float RateHeigth = RateUsTexture.height * RateWidth / RateUsTexture.width;
		
		Rect RateWindowRect = new Rect(Screen.width * 0.1f, (Screen.height - RateHeigth)/2, RateWidth, RateHeigth);
		
		GUI.DrawTexture(RateWindowRect, RateUsTexture, ScaleMode.ScaleToFit, true);
		
		GUIStyle noBackground = new GUIStyle();
		
		// The rate area is in the lower right of the window; the close area is in its top-right
		// corner.
		if(GUI.Button(new Rect(RateWindowRect.x + RateWindowRect.width * 0.45f, RateWindowRect.y + RateWindowRect.height * 0.7f, RateWindowRect.width * 0.45f, RateWindowRect.height * 0.2f), string.Empty, noBackground)) {
			PlaySound(ClickSound);
			PlayerPrefs.SetString(RateSaveKey, "no");
			Application.OpenURL(Util.GetRateLink());
			Destroy(gameObject);
		}
		if(GUI.Button(new Rect(RateWindowRect.x + RateWindowRect.width * 0.85f, RateWindowRect.y, RateWindowRect.width * 0.15f, RateWindowRect.height * 0.15f), string.Empty, noBackground)) {
			CloseThis();
		}
	}
	
	/// <summary>
	/// Unloads the window texture, unused assets and garbage before destroying the object, which
	/// also ends the wait in MenuGui.ShowRate.
	/// </summary>
	void CloseThis() {
		PlaySound(ClickSound);
		Resources.UnloadAsset(RateUsTexture);
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		Destroy(gameObject);
	}
	
	void PlaySound(AudioClip sound) {
		 AudioSource.PlayClipAtPoint(sound, transform.position, LevelFactory.SoundVolume / 100f);
	}
}
