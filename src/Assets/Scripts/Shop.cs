/*
 * Shows a full-screen shop overlay. Start makes sure the Store is loaded and computes a centred
 * board rect, and every OnGUI position is a fraction of that rect. Each frame draws the backdrop,
 * the board, a caption, a close button, a daily ruby collect button or its countdown, a loading
 * band, and six purchase buttons once the Store is active and ready. Purchases go to Store, and
 * OnPurchaseComplete closes the shop. The static IsShopActive stays true from Awake until
 * OnDestroy.
 */
using UnityEngine;

public class Shop : MonoBehaviour {
	
	public Texture GrayBackground;
	private Texture Board;
	public Texture CollectButton;
	public Texture ClockIcon;
	public Texture LoadingTexture;
	public Texture BuyAds;
	public Texture NoAdsActive;
	public Texture RemoveAdsText;
	public Texture TimeToNextRubyText;
	public AudioClip ClickSound;
	public AudioClip PurchaseSound;
	public Font font;
	private Rect BoardRect;
	private float BoardWidth;
	private float BoardHeight;
	/// <summary>
	/// The daily ruby can be collected only while LevelFactory.RubyCountDown is strictly greater
	/// than this value. The countdown label shows this value minus RubyCountDown.
	/// </summary>
	private int CountDownSeconds = 3600;
	
	/// <summary>
	/// This flag is shared across all instances and visible to other classes. It is set in Awake
	/// and cleared in OnDestroy, so it tracks whether a shop object exists.
	/// </summary>
	public static bool IsShopActive = false;

	void Awake () {
		IsShopActive = true;
	}

	void OnDestroy () {
		IsShopActive = false;
	}

	void Start() {
		// Store.Load runs only when init has not been called yet, so reopening the shop does not
		// load it again.
		if (!Store.getInstance ().IsInitCalled) {
			Store.getInstance ().Load ();
		}

		Board = Resources.Load("GamePlay/Shop") as Texture;
		BoardWidth = Screen.width*0.98f;
		// The board is 98% of the screen width and keeps its aspect ratio. For example, a
		// 1000px-wide screen gives a width of 980, and a 500x400 texture then gives a height of
		// 784.
		BoardHeight = BoardWidth * Board.height / Board.width;
		BoardRect = new Rect((Screen.width-BoardWidth)/2, (Screen.height-BoardHeight)/2, BoardWidth, BoardHeight);
	}

	void Update() {
		if (Application.platform == RuntimePlatform.Android || 
		    Application.platform == RuntimePlatform.WP8Player) {
			if(Input.GetKeyDown(KeyCode.Escape)) {
				PlaySound(ClickSound);
				CloseShop();
			}
		}
	}

	void OnGUI() {
		// In IMGUI, lower depth draws on top, so this overlay draws above GUI drawn at depth 0,
		// such as the RemoveAds panel.
		GUI.depth = -1;
		GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), GrayBackground, ScaleMode.StretchToFill, true);
		
		if (Board != null) {
			GUI.DrawTexture (BoardRect, Board, ScaleMode.StretchToFill, true);
		}
		
		GUIStyle myStyle = new GUIStyle ();
		myStyle.font = font;
		myStyle.fontSize = Util.getFontSize (Util.FontSizeMode.Big);
		myStyle.alignment = TextAnchor.MiddleCenter;

		// The remove-ads caption shows only when there have been no purchases and removing ads is
		// allowed; otherwise the next-ruby caption takes the same rect.
		if(LevelFactory.TotalPurchases == 0 && LevelFactory.AllowRemoveAds){
			GUI.DrawTexture (new Rect (BoardRect.x + BoardRect.width * 0.15f, BoardRect.y + BoardRect.height * 0.77f, 
			                         BoardRect.width*0.7f, BoardRect.height*0.04f), 
			               RemoveAdsText, ScaleMode.StretchToFill, true);
		}else{
			GUI.DrawTexture (new Rect (BoardRect.x + BoardRect.width * 0.15f, BoardRect.y + BoardRect.height * 0.77f, 
			                         BoardRect.width*0.7f, BoardRect.height*0.04f), 
			               TimeToNextRubyText, ScaleMode.ScaleToFit, true);
		}
		
		myStyle.normal.textColor = Color.black;
		Rect btnCloseRect = new Rect (BoardRect.x + BoardRect.width * 0.87f, BoardRect.y + BoardRect.height * 0.09f, 
		                            BoardRect.width*0.12f, BoardRect.height*0.12f);
		// The button has an empty label and a bare style, so it is an invisible hit area over the
		// board's own close artwork.
		if (GUI.Button (btnCloseRect, string.Empty, myStyle)) {
			PlaySound(ClickSound);
			CloseShop ();
		}

			//============ Collect Daily ===========
		myStyle.fontSize = Util.getFontSize (Util.FontSizeMode.Medium);
		Rect collectBtnRect = new Rect (BoardRect.x + BoardRect.width * 0.35f, BoardRect.y + BoardRect.height * 0.82f, 
		                                BoardRect.width * 0.3f, BoardRect.height * 0.08f);
		bool validForDaily = false;

		// The test is strictly greater than, so at exactly 3600 the countdown is still shown,
		// reading 00:00.
		if (LevelFactory.RubyCountDown > CountDownSeconds)
						validForDaily = true;

		if (validForDaily) {
						GUI.DrawTexture (collectBtnRect, CollectButton, ScaleMode.ScaleToFit, true);

						if (GUI.Button (collectBtnRect, string.Empty, myStyle)) {
								PlaySound (ClickSound);
								// Collecting resets the counter to zero, adds one ruby and saves.
								// The next frame then shows the countdown again, starting from
								// 60:00.
								LevelFactory.RubyCountDown = 0;
								LevelFactory.RubyCount++;
								LevelFactory.SaveData ();
						}
				} else {
						
						GUI.DrawTexture (new Rect (collectBtnRect.x, BoardRect.y + BoardRect.height * 0.82f, 
			                         BoardRect.width * 0.09f, BoardRect.width * 0.09f), 
			               ClockIcon, ScaleMode.ScaleToFit, true);
						
						GUIStyle clockStyle = new GUIStyle ();
						clockStyle.font = font;
						clockStyle.normal.textColor = Color.black;
						clockStyle.fontSize = Util.getFontSize (Util.FontSizeMode.Bigger);
						clockStyle.alignment = TextAnchor.MiddleLeft;
			string countDown = string.Empty;
			// Remaining time is 3600 minus RubyCountDown. For example, 3541 leaves 59 seconds, so
			// minute is 0 and second is 59, and the padding below formats it as "00:59".
			int  minute = Mathf.FloorToInt ((CountDownSeconds - LevelFactory.RubyCountDown) / 60);
			int second = Mathf.FloorToInt ((CountDownSeconds - LevelFactory.RubyCountDown) % 60);
			// Minutes and seconds are each zero-padded to two digits.
			if (minute < 10)
				countDown += "0";
			countDown += minute + ":";
			if (second < 10)
				countDown += "0";
			countDown += second;

						GUI.Label (new Rect (collectBtnRect.x + BoardRect.width * 0.11f, 
			                     BoardRect.y + BoardRect.height * 0.82f, BoardRect.width * 0.1f, BoardRect.width * 0.1f),
			         countDown, clockStyle);
				}
		
		myStyle.fontSize = Util.getFontSize (Util.FontSizeMode.Bigger);
		
		//======= loading store ===========
		if (!Store.IsReady) {
			// While the Store is not ready, a loading texture covers a band across the vertical
			// middle of the screen.
			GUI.DrawTexture (new Rect (0, Screen.height * 0.45f, Screen.width, Screen.height * 0.1f), LoadingTexture, ScaleMode.ScaleToFit, true);
		}
		
		// ======= draw products =============
		if (Store.getInstance().IsActive && Store.IsReady) {

			// 10
			if (GUI.Button(new Rect(BoardRect.x + BoardRect.width*0.12f, BoardRect.y + BoardRect.height*0.35f, 
			                        BoardRect.width*0.25f, BoardRect.height*0.19f), string.Empty, myStyle)) {
				// The six purchase areas form a three-column, two-row grid. Columns start at 12%,
				// 38% and 64% of the board width, and rows start at 35% and 55% of its height.
				// Each area passes a product id string to Store.
				PlaySound(ClickSound);
				Purchase ("com.fruitbump.10rubyitem");
			}
			
			// 30
			if (GUI.Button(new Rect(BoardRect.x + BoardRect.width*0.38f, BoardRect.y + BoardRect.height*0.35f, 
			                        BoardRect.width*0.25f, BoardRect.height*0.19f), string.Empty, myStyle)) {
				PlaySound(ClickSound);
				Purchase ("com.fruitbump.30rubyitem");
			}
			
			// 50
			if (GUI.Button(new Rect(BoardRect.x + BoardRect.width*0.64f, BoardRect.y + BoardRect.height*0.35f, 
			                        BoardRect.width*0.25f, BoardRect.height*0.19f), string.Empty, myStyle)) {
				PlaySound(ClickSound);
				Purchase ("com.fruitbump.50rubyitem");
			}
			
			// 100
			if (GUI.Button(new Rect(BoardRect.x + BoardRect.width*0.12f, BoardRect.y + BoardRect.height*0.55f, 
			                        BoardRect.width*0.25f, BoardRect.height*0.19f), string.Empty, myStyle)) {
				PlaySound(ClickSound);
				Purchase ("com.fruitbump.100rubyitem");
			}
			
			// 250
			if (GUI.Button(new Rect(BoardRect.x + BoardRect.width*0.38f, BoardRect.y + BoardRect.height*0.55f, 
			                        BoardRect.width*0.25f, BoardRect.height*0.19f), string.Empty, myStyle)) {
				PlaySound(ClickSound);
				Purchase ("com.fruitbump.250rubyitem");
			}
			
			// 500
			if (GUI.Button(new Rect(BoardRect.x + BoardRect.width*0.64f, BoardRect.y + BoardRect.height*0.55f, 
			                        BoardRect.width*0.25f, BoardRect.height*0.19f), string.Empty, myStyle)) {
				PlaySound(ClickSound);
				Purchase ("com.fruitbump.500rubyitem");
			}
		}
	}
	
	void Purchase (string itemId) {
		// Only starts the purchase. Nothing in this class waits for the result; the public
		// OnPurchaseComplete handles the success path when it is called.
		Store.getInstance ().Purchase (itemId);
	}

	public void OnPurchaseComplete () {
		PlaySound (PurchaseSound);
		CloseShop ();
	}
	
	void CloseShop () {
		// The game status is switched back to Ready only if it is currently Shop; any other status
		// is left as it is.
		if (GameManager.getInstance ().GameStatus == GameManager.GameStatusList.Shop) {
			GameManager.getInstance ().GameStatus = GameManager.GameStatusList.Ready;
		}
		
		// Releases the board texture and unused assets, and forces a collection, before the object
		// is destroyed; OnDestroy then clears IsShopActive.
		Resources.UnloadAsset(Board);
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		Destroy(this.gameObject);
	}

	private void PlaySound(AudioClip sound){
		AudioSource.PlayClipAtPoint(sound, transform.position, LevelFactory.SoundVolume/100);
	}

	/// <summary>
	/// Draws five black copies offset 0 to 4 pixels down-right and three gray copies offset 0 to 2
	/// pixels up-left, then the white text on top. It changes the passed style's text colour and
	/// leaves it white.
	/// </summary>
	private void DrawTextWithShadow (Rect rect, string text, GUIStyle myStyle) {
		
		myStyle.normal.textColor = Color.black;
		for(int l=0; l<5; l++) {
			
			GUI.Label(new Rect(rect.x+l, rect.y+l, rect.width, rect.height), text, myStyle);
		}
		
		myStyle.normal.textColor = Color.gray;
		for(int l=0; l<3; l++) {
			GUI.Label(new Rect(rect.x-l, rect.y-l, rect.width, rect.height), text, myStyle);
		}
		
		myStyle.normal.textColor = Color.white;
		GUI.Label(rect, text, myStyle);
	}
}
