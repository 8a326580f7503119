using System;
using UnityEngine;
using System.Collections;

/// <summary>
/// Pause overlay with resume, retry, settings and exit buttons.
/// </summary>
public class GuiPause : MonoBehaviour
{
	private Texture Background;
	private GameManager manager;
	public AudioClip ClickSound;
	private bool IsExisting = false;
	
	void Awake ()
	{
		manager = GameManager.getInstance();
	}
	
	// Use this for initialization
	void Start ()
	{
		Background = Resources.Load("GamePlay/PauseBackground") as Texture;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// check for escape key
		if ( (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player) && Input.GetKeyDown(KeyCode.Escape) )
			StartCoroutine( onExitClick() );
	}
	
	/// <summary>
	/// The buttons ignore clicks while any object tagged Settings exists. Resume and retry also
	/// ignore clicks once exit has begun.
	/// </summary>
	void OnGUI()
	{
		// Nothing is drawn or clickable unless the game is paused.
		if ( manager.GameStatus != GameManager.GameStatusList.Paused )
			return;
		// set the depth
		GUI.depth = 10;
		// screen width
		float width = Screen.width ;
		float height = Screen.height ;
		// buttons layout
		GUIStyle style = new GUIStyle();
		// draw the background
		if ( Background != null )
			GUI.DrawTexture (new Rect (0, 0, width , height) , Background, ScaleMode.StretchToFill , true);
		
		// resume button
		if ( GUI.Button (new Rect (width * 0.28f , height * 0.1f, width * 0.45f, height * 0.14f), string.Empty, style ) && GameObject.FindGameObjectsWithTag("Settings").Length == 0 && !IsExisting )
		{
			// play sound
			manager.PlaySound(ClickSound, 1.0f);
			// resume the game
			manager.GameStatus = GameManager.GameStatusList.Ready;
			// clean up
			CleanUp ();
			// I'm not existing anymore
			Destroy(gameObject);
		}
		// retry button
		if ( GUI.Button (new Rect (width * 0.28f , height * 0.29f, width * 0.45f, height * 0.14f), string.Empty, style ) && GameObject.FindGameObjectsWithTag("Settings").Length == 0 && !IsExisting )
		{
			// submit score
			SocialConnect.getInstance().SubmitStats( manager.getLevel().getLevel() , 0, 0, false , Mathf.FloorToInt(manager.getLevel().getTimeLimit()) , manager.getLevel().getMoves() );
			// play sound
			manager.PlaySound(ClickSound, 1.0f);
			// retry
			manager.Retry();
			// clean up
			CleanUp ();
			// I'm not existing anymore
			Destroy(gameObject);
		}
		// settings buttons
		if ( GUI.Button ( new Rect (width * 0.28f , height * 0.48f, width * 0.45f, height * 0.14f), string.Empty, style) && GameObject.FindGameObjectsWithTag("Settings").Length == 0 )
		{
			// play sound
			manager.PlaySound( ClickSound , 1.0f );
			Instantiate( Resources.Load("Prefabs/Settings") as GameObject , transform.position , Quaternion.identity);
		}
		// exit button
		if ( GUI.Button ( new Rect (width * 0.28f , height * 0.67f, width * 0.45f, height * 0.14f), string.Empty, style) && GameObject.FindGameObjectsWithTag("Settings").Length == 0 )
		{
			StartCoroutine( onExitClick() );
		}
	}

	private void CleanUp()
	{
		// Background was loaded in Start. This runs before the object is destroyed or the scene
		// changes.
		Resources.UnloadAsset( Background );
		Resources.UnloadUnusedAssets ();
		System.GC.Collect();
	}

	private IEnumerator onExitClick()
	{
		// Only the first exit request acts; later Escape or exit presses during the wait do
		// nothing.
		if ( !IsExisting )
		{
			// we are exiting
			IsExisting = true;
			// play sound
			manager.PlaySound( ClickSound , 1.0f );									// Click sound
			// Clean up
			CleanUp ();
			// The click sound gets half a second before the manager is killed and the scene
			// changes.
			yield return new WaitForSeconds(0.5f);
			// Here comes the fun part, we destroy our game manager...
			manager.Kill();
			// load the level map
			Application.LoadLevel( "LevelMap" );
		}
	}
}
