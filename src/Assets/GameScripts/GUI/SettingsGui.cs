/*
 * Draws a settings panel over a gray full-screen overlay, with step buttons for sound and music
 * volume, a login or logout button, and a close button. Volume changes go straight into
 * LevelFactory and are saved on every press. A logout press first opens a confirm dialog, and
 * while the dialog is open OnGUI draws and handles only that dialog. Closing re-enables the parent
 * menu if one is assigned, then destroys this object. Escape on Android and Windows Phone also
 * closes it.
 */
using UnityEngine;

public class GuiSettings : MonoBehaviour
{
	public Texture Background;
	public Texture GrayBackground;
	public Texture FacebookConnect;
	public Texture FacebookLogout;
	public Texture ConfirmLogout;
	/// <summary>
	/// While true, OnGUI returns after the confirm dialog, so the panel's own buttons don't react.
	/// </summary>
	private bool showConfirmLogout = false;
	/// <summary>
	/// Indexed by volume / 20. For volumes from 0 to 100 that is 0 to 5, so six textures are
	/// needed.
	/// </summary>
	public Texture[] VolumeBars;
	public Texture MuteIcon;

	public AudioClip ClickSound;
	/// <summary>
	/// Optional. If assigned, it is set active again when the panel closes.
	/// </summary>
	public MenuGui parentMenu;
	
	// Update is called once per frame
	void Update ()
	{
		// check for escape key
		if ( (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player) && Input.GetKeyDown(KeyCode.Escape) )
			CloseSettings();
	}
	
	void OnGUI()
	{
		// set the depth
		GUI.depth = 0;
		GUI.DrawTexture (new Rect( 0, 0 , Screen.width , Screen.height ) , GrayBackground, ScaleMode.StretchToFill , true);
		// screen width
		float width = Screen.width * 0.9f;
		// The height keeps the background's aspect ratio. A 600×800 texture on a 1000 px wide
		// screen gives a 900×1200 panel, centered both ways.
		float height = width * Background.height / Background.width;
		Rect mainRect = new Rect ( (Screen.width - width) / 2 , (Screen.height - height) / 2 , width, height );

		// draw the background
		GUI.DrawTexture (mainRect , Background, ScaleMode.ScaleToFit , true);

		GUIStyle style = new GUIStyle();
		// sound volume bar
		GUI.DrawTexture (new Rect (mainRect.x + mainRect.width * 0.46f, mainRect.y + mainRect.height * 0.22f, mainRect.width * 0.3f, mainRect.width * 0.1f), VolumeBars[ Mathf.FloorToInt(LevelFactory.SoundVolume / 20) ] , ScaleMode.StretchToFill , true);
		// music volume bar
		GUI.DrawTexture (new Rect (mainRect.x + mainRect.width * 0.46f, mainRect.y + mainRect.height * 0.38f , mainRect.width * 0.3f, mainRect.width * 0.1f ), VolumeBars[ Mathf.FloorToInt(LevelFactory.MusicVolume / 20) ] , ScaleMode.StretchToFill , true);
		
		// draw mute image
		if ( LevelFactory.SoundVolume == 0 )
			GUI.DrawTexture (new Rect (mainRect.x + mainRect.width * 0.10f, mainRect.y + mainRect.height * 0.20f, mainRect.width * 0.14f, mainRect.width * 0.14f ), MuteIcon , ScaleMode.ScaleToFit , true);
		// The mute icon covers the row's left side only when that volume is exactly 0.
		if ( LevelFactory.MusicVolume == 0 )
			GUI.DrawTexture (new Rect (mainRect.x + mainRect.width * 0.10f, mainRect.y + mainRect.height * 0.36f, mainRect.width * 0.14f, mainRect.width * 0.14f ), MuteIcon , ScaleMode.ScaleToFit , true);

		// confirm logout
		if ( showConfirmLogout )
		{
			// draw the confirm gray bg
			GUI.DrawTexture (new Rect( 0, 0 , Screen.width , Screen.height ) , GrayBackground, ScaleMode.StretchToFill , true);
			// draw confirm dialog
			float width1 = Screen.width * 0.7f;
			float height1 = width1 * ConfirmLogout.height / ConfirmLogout.width;
			// The dialog is centered, then pushed down by 5% of the screen height.
			Rect mainRect1 = new Rect ( (Screen.width - width1) / 2 , (Screen.height - height1) / 2 + Screen.height * 0.05f, width1, height1 );
			GUI.DrawTexture ( mainRect1 , ConfirmLogout , ScaleMode.StretchToFill , true );
			// NO
			if ( GUI.Button ( new Rect ( mainRect1.x + mainRect1.width * 0.25f, mainRect1.y + mainRect1.height * 0.65f , mainRect1.width * 0.2f , mainRect1.width * 0.2f ) , string.Empty , style ) )
			{
				// Hides the dialog, so the panel's buttons work again from the next frame.
				showConfirmLogout = false;
				// sound effect
				PlaySound(ClickSound);
			}
			// YES
			if ( GUI.Button ( new Rect ( mainRect1.x + mainRect1.width * 0.54f, mainRect1.y + mainRect1.height * 0.65f , mainRect1.width * 0.2f , mainRect1.width * 0.2f ) , string.Empty , style ) )
			{
				// sound effect
				PlaySound(ClickSound);
				// log out
				SocialConnect.getInstance().Logout();
				showConfirmLogout = false;
				// A confirmed logout also closes the whole settings panel.
				CloseSettings();
			}
			// This early return skips the close, login and volume buttons below.
			return;
		}

		// close button
		if ( GUI.Button (new Rect ( mainRect.x + mainRect.width * 0.32f, mainRect.y + mainRect.height * 0.76f, mainRect.width * 0.37f, mainRect.height * 0.17f ) , string.Empty , style ) )
		{
			CloseSettings();
		}
		// facebook login button
		Rect fbButton = new Rect ( mainRect.x + mainRect.width * 0.25f, mainRect.y + mainRect.height * 0.55f, mainRect.width * 0.5f, mainRect.width * 0.14f );
		// The login state is checked every frame, so the button's image and action follow it
		// without any stored state.
		if ( SocialConnect.getInstance().IsLoggedIn() )
		{
			GUI.DrawTexture (fbButton, FacebookLogout, ScaleMode.StretchToFill , true);
			// logout
			if ( GUI.Button ( fbButton , string.Empty , style ) )
			{
				// let's ask the gamer first
				showConfirmLogout = true;
				// sound effect
				PlaySound(ClickSound);
			}
		}
		else
		{
			GUI.DrawTexture (fbButton, FacebookConnect, ScaleMode.StretchToFill , true);
			// login
			if ( GUI.Button ( fbButton , string.Empty , style ) )
			{
				// sound effect
				PlaySound(ClickSound);
				// Connect with FaceBook
				SocialConnect.getInstance().FBConnect();
			}
		}
		// sound buttons
		// - volume
		if ( GUI.Button(new Rect (mainRect.x + mainRect.width * 0.30f, mainRect.y + mainRect.height * 0.19f , mainRect.width * 0.16f , mainRect.width * 0.16f ), string.Empty , style ) )
		{
			// Each press moves the volume by 20 and clamps it to 0–100, so from 20 a press gives
			// 0. It is saved at once. The click plays after the change, so it uses the new level.
			LevelFactory.SoundVolume -= 20;
			if ( LevelFactory.SoundVolume < 0 )
				LevelFactory.SoundVolume = 0;
			// save data
			PlaySound(ClickSound);
			LevelFactory.SaveData ();
		}
		// + volume
		if ( GUI.Button(new Rect (mainRect.x + mainRect.width * 0.78f, mainRect.y + mainRect.height * 0.19f , mainRect.width * 0.16f , mainRect.width * 0.16f), string.Empty , style ) )
		{
			LevelFactory.SoundVolume += 20;
			if ( LevelFactory.SoundVolume > 100 )
				LevelFactory.SoundVolume = 100;
			// save data
			PlaySound(ClickSound);
			LevelFactory.SaveData ();
		}
		// music buttons
		// - volume
		if ( GUI.Button(new Rect (mainRect.x + mainRect.width * 0.30f, mainRect.y + mainRect.height * 0.36f , mainRect.width * 0.16f , mainRect.width * 0.16f), string.Empty , style ) )
		{
			// Same step and clamp for music; only SoundVolume affects how loud the click is.
			LevelFactory.MusicVolume -= 20;
			if ( LevelFactory.MusicVolume < 0 )
				LevelFactory.MusicVolume = 0;
			PlaySound(ClickSound);
			LevelFactory.SaveData ();
		}
		// + volume
		if ( GUI.Button(new Rect (mainRect.x + mainRect.width * 0.78f, mainRect.y + mainRect.height * 0.36f , mainRect.width * 0.16f , mainRect.width * 0.16f), string.Empty , style ) )
		{
			LevelFactory.MusicVolume += 20;
			if ( LevelFactory.MusicVolume > 100 )
				LevelFactory.MusicVolume = 100;
			PlaySound(ClickSound);
			LevelFactory.SaveData ();
		}
	}

	/// <summary>
	/// Also used for Escape and the logout YES, so every way of closing re-enables the parent menu.
	/// </summary>
	private void CloseSettings()
	{
		// play click sound
		PlaySound(ClickSound);
		// update the menu
		if ( parentMenu )
			parentMenu.IsActive = true;
		// suicide
		Destroy ( gameObject );
	}

	/// <summary>
	/// Maps the 0–100 setting onto AudioSource's 0–1 volume, e.g. 60 gives 0.6. The division by
	/// 100.0f keeps the result fractional.
	/// </summary>
	private void PlaySound(AudioClip sound)
	{
		// play sound
		AudioSource.PlayClipAtPoint( sound, transform.position , LevelFactory.SoundVolume / 100.0f );
	}
}
