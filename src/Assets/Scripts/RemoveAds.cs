/*
 * Shows a modal board over a gray full-screen backdrop, with two invisible hit areas on top of it.
 * The board is 80% of the screen width, keeps its texture's aspect ratio and is centred
 * vertically. One hit area loads and spawns the Shop prefab and then closes this panel. The other,
 * like Escape on Android and WP8, only closes it.
 */
using UnityEngine;

public class RemoveAds : MonoBehaviour {

	public Texture GrayBackground;
	private Texture RemoveAdsTexture;
	public AudioClip ClickSound;

	void Start() {
		// OnGUI reads this texture's size every frame, so it has to be loaded here before the
		// first GUI pass.
		RemoveAdsTexture = Resources.Load("GamePlay/RemoveAds") as Texture;
	}

	void Update() {
		if (Application.platform == RuntimePlatform.Android || 
		    Application.platform == RuntimePlatform.WP8Player) {
			if(Input.GetKeyDown(KeyCode.Escape)) {
				CloseThis();
			}
		}
	}
	
	void OnGUI() {
		GUI.depth = 0;
		GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), GrayBackground, ScaleMode.StretchToFill, true);
		
		float width = Screen.width * 0.8f;
		// Height follows the texture's aspect ratio. For example, a 1000px-wide screen gives a
		// width of 800, and a 400x300 texture then gives a height of 600.
		float height = width * RemoveAdsTexture.height / RemoveAdsTexture.width;
		Rect boardRect = new Rect(Screen.width*0.1f, (Screen.height-height)/2, width, height);
		GUI.DrawTexture( boardRect, RemoveAdsTexture, ScaleMode.ScaleToFit, true);
		
		GUIStyle myStyle = new GUIStyle();
		if( GUI.Button(new Rect(boardRect.x + boardRect.width*0.40f, boardRect.y + boardRect.height*0.6f, boardRect.width*0.52f,
		                        boardRect.height*0.3f),string.Empty, myStyle)){
			PlaySound(ClickSound);
			GameObject ShopObj = Resources.Load("Prefabs/Shop") as GameObject;
			Instantiate (ShopObj, transform.position, Quaternion.identity);
			CloseThis();
		}
		// The close area is the top-right 15% by 15% corner of the board.
		if( GUI.Button(new Rect(boardRect.x + boardRect.width*0.85f, boardRect.y, boardRect.width*0.15f,
		                        boardRect.height*0.15f),string.Empty, myStyle)){
			CloseThis();
		}
	}
	
	/// <summary>
	/// Unloads the board texture and unused assets, and forces a collection, before destroying the
	/// panel's GameObject.
	/// </summary>
	void CloseThis () {
		PlaySound(ClickSound);
		Resources.UnloadAsset(RemoveAdsTexture);
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		Destroy(this.gameObject);
	}

	private void PlaySound(AudioClip sound){
		AudioSource.PlayClipAtPoint(sound, transform.position, LevelFactory.SoundVolume/100);
	}
}
