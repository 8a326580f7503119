/*
 * Keeps one loading-screen object alive across scenes. It adds one second of play time to
 * LevelFactory.RubyCountDown each second and saves LevelFactory data on quit, while Show and Hide
 * switch the OnGUI drawing of a centred logo and loading text.
 */
using UnityEngine;

public class Loading : MonoBehaviour {

	static Loading instance;

	public Texture LoadingText;
	public Texture Logo;


	private bool Active;

	private bool Started = false;

	private System.DateTime ConfigLoadTime;

	private void Awake()
	{
		// Only the first instance is kept across loads; later copies never start the timer,
		// because Start checks instance.
		if (instance == null) {
			DontDestroyOnLoad(this);
			instance = this;
		}
	}

	private void Start()
	{
		if (!Started && instance == this) {
			Started = true;
			InvokeRepeating("GameTimer", 1, 1);
		}


	}

	
	
	private void OnApplicationQuit()
	{
		LevelFactory.SaveData();
	}
	
	private void GameTimer()
	{
		LevelFactory.RubyCountDown += 1;
	}

	public void Show()
	{
		Active = true;
	}

	
	public void Hide()
	{
		Active = false;
	}


	private void OnGUI()
	{
		if (Active) {

			float width = Screen.width * 0.6f;
			// Keeps the logo's aspect ratio at 60% of the screen width.
			float height = width * Logo.height / Logo.width;

			GUI.DrawTexture(new Rect((Screen.width - width) / 2, Screen.height  * 0.15f, width, height), Logo, ScaleMode.ScaleToFit);

			Rect r = new Rect(0, height + Screen.height * 0.13f, Screen.width, Screen.height * 0.13f);

			GUI.DrawTexture(r, LoadingText, ScaleMode.ScaleToFit);

		}
	}

	public static Loading getInstance()
	{
		return instance;
	}
}
