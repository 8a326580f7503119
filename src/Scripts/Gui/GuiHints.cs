/*
 * Shows the hint image for the current level as a modal overlay. Awake loads "hints/hint" followed
 * by the level number and destroys this object when no such texture exists. OnGUI dims the screen,
 * draws the hint board and places an invisible button on its lower part that, like Back on Android
 * or WP8, plays a click and removes the overlay.
 */
using UnityEngine;

public class GuiHints : MonoBehaviour {
	
	public Texture background;
	Texture Board;
	
	float boardWidth;
	float boardHeight;
	float boardLeft;
	
	public AudioClip ClickSound;
	
	GameManager manager;
	
	void Awake() {
		
		manager = GameManager.getInstance();
		
		Board = Resources.Load("hints/hint" + manager.getLevel().getLevel()) as Texture2D;
		if (Board) {
			boardWidth = Screen.width * 0.6f;
			// The board is 60% of the screen width, with its height set by the image's aspect
			// ratio, and centred horizontally.
			boardHeight = Board.height * boardWidth / Board.width;
			boardLeft = (Screen.width - boardWidth) / 2;
		} else {
			Resources.UnloadAsset(Board);
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			Destroy(this.gameObject);
		}
			
	}
	
	// Update is called once per frame
	void Update () {
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player){
			if (Input.GetKeyDown(KeyCode.Escape)){
				manager.PlaySound(ClickSound, 1f);
				Destroy(this.gameObject);
			}
		}
	}
	
	void OnGUI() {
		
		// Depth 11 draws this overlay in front of OnGUI scripts with a higher depth.
		GUI.depth = 11;
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), background );

		// The board is centred vertically in the screen height minus 50 px.
		Rect backgroundRect = new Rect(boardLeft, (Screen.height - 50 - boardHeight) / 2, boardWidth, boardHeight);
		GUI.DrawTexture(backgroundRect, Board, ScaleMode.ScaleToFit, true );

		GUIStyle style = new GUIStyle();
		if (GUI.Button(new Rect(boardLeft + boardWidth * 0.29f, backgroundRect.y + boardHeight * 0.8f, boardWidth * 0.38f, Screen.height * 0.14f), string.Empty, style)){
			manager.PlaySound(ClickSound, 1f);
			Destroy(this.gameObject);
		}

	}
}
