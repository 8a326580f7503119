/*
 * Shows a paged, scrollable online leaderboard with four range tabs, and closes back to a parent
 * menu. Start sizes the layout from the background and row textures and starts ShowLeaderBoard.
 * That coroutine posts a request, parses the JSON "me" node and "list" array through ParseNode,
 * appends rows to Scores and starts one LoadPicture coroutine per row. Update turns drags, release
 * momentum and arrow keys into a clamped yPosition, and asks for the next page at the bottom while
 * the server reports more players than are loaded. OnGUI draws the tabs and visible rows through
 * GUIDisplay; a tab change or resume clears state, stops all coroutines and reloads, with
 * isLoading shared to block overlapping page requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MyMiniJSON;

public class Leaderboard : MonoBehaviour {
    /// <summary>
    /// One leaderboard row plus its picture download state; being a struct, Scores[index] yields a
    /// copy, so any change must be written back into the list.
    /// </summary>
    private struct LBScore {
        public string userId;
        public string name;
        public string pictureUrl;
        /// <summary>
        /// Download request held while LoadPicture waits on it.
        /// </summary>
        public WWW picture;
        public int rank;
        public int score;
        public int stars;
        public int level;
        /// <summary>
        /// Player count for the current range, shown under the user's score and compared with
        /// Scores.Count to decide whether another page exists.
        /// </summary>
        public int total;
        public int achievements;
        public Texture texture;
        /// <summary>
        /// Set once a picture attempt has finished, whether or not it succeeded.
        /// </summary>
        public bool loaded;
        /// <summary>
        /// Marks a download in flight so a second LoadPicture on the same row does nothing.
        /// </summary>
        public bool isLoading;
    }

    public Texture gray;
    public Font nameFont, font;
    public Texture background;
    public Texture YourScoreBG;
    public Texture UserScoreBG;
    public Texture Tab1Texture;
    public Texture Tab2Texture;
    public Texture Tab3Texture;
    public Texture Tab4Texture;
    public Texture LoadingTexture;
    /// <summary>
    /// Tab strip texture drawn as highlighted; starts as Tab2Texture to match the initial "today"
    /// range.
    /// </summary>
    Texture ActiveTab;
    public Texture InviteTexture;
    public Texture[] Awards;
    public MenuGui parentMenu;
    public AudioClip ClickSound;
    private int leaderboardId = 1;
    /// <summary>
    /// True while ShowLeaderBoard has a request pending; Update skips scrolling and paging and
    /// OnGUI shows LoadingTexture.
    /// </summary>
    private bool isLoading = false;

    private float boardWidth, boardHeight;
    private Rect backgroundRect;
    /// <summary>
    /// Vertical scroll offset of the list: 0 at the top, growing negative as the user scrolls
    /// toward later rows.
    /// </summary>
    private float yPosition;
    private float itemWidth, itemHeight;

    /// <summary>
    /// One-based page sent to the server, incremented each time the bottom is reached and more
    /// players exist.
    /// </summary>
    private int page = 1;
    private string range = "today"; //friends, today, week, always
	private string leaderboardURL = "https://leaderboard.example/fruitbump/server/leaderboards2.php";

    private List<LBScore> Scores = new List<LBScore>();
    /// <summary>
    /// Multiplier on drag deltas and the per-frame arrow-key step; replaced on Android and iPhone
    /// with a share of screen height, e.g. 1280 px tall gives 128 on Android.
    /// </summary>
    private float ScrollSpeed = 200.0f;
    /// <summary>
    /// Last drag offset in pixels, reused as momentum after the finger lifts.
    /// </summary>
    private float LastPush = 0.0f;
    /// <summary>
    /// Rank of the current user when they appear in a loaded page; 0 means not found yet.
    /// </summary>
    private int MyRank = 0;
    private bool Paused = false;
    /// <summary>
    /// Current user's row from the "me" node, replaced on every page fetched.
    /// </summary>
    private LBScore myScore;

    /// <summary>
    /// Layout example: Screen.width 800 gives boardWidth 760; a 1000x1200 background gives
    /// boardHeight 912; itemWidth is 608, and a 500x100 row texture gives 121.6, then 133.76 after
    /// the 10% spacing.
    /// </summary>
    void Start () {
        if (Application.platform == RuntimePlatform.Android) {
            ScrollSpeed = Screen.height / 10.0f;
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            ScrollSpeed = Screen.height / 20.0f;
        }
        boardWidth = Screen.width * 0.95f;
        boardHeight = background.height * boardWidth / background.width;
        backgroundRect = new Rect((Screen.width - boardWidth) / 2.0f, (Screen.height - boardHeight) / 2.0f, boardWidth, boardHeight);
        itemWidth = backgroundRect.width * 0.8f;
        itemHeight = itemWidth * UserScoreBG.height / UserScoreBG.width;
        itemHeight = itemHeight * 1.1f;
        ActiveTab = Tab2Texture;
        StartCoroutine(ShowLeaderBoard());
    }
    /// <summary>
    /// Pausing drops the loaded rows and hides the GUI; resuming restarts from page 1 of the
    /// current range.
    /// </summary>
    void OnApplicationPause( bool pauseStatus ) {
        if ( pauseStatus ) {
            Scores = new List<LBScore>();
            Paused = true;
        }
        else {
            yPosition = 0;
            page = 1;
            // Stopping a pending ShowLeaderBoard leaves isLoading true, so it is cleared before
            // restarting or the new call would return at once.
            StopAllCoroutines();
            isLoading = false;
            StartCoroutine(ShowLeaderBoard());
            MyRank = 0;
            Paused = false;
        }
    }

    void Update () {
        // Back key on Android and Windows Phone closes the board.
        if ( Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player ) {
            if ( Input.GetKeyDown (KeyCode.Escape)) {
                CloseThis();
            }
        }
        if ( isLoading || Paused ) {
            return;
        }
        // Lowest allowed yPosition; e.g. 20 rows of height 100 give -(20 - 1.7) * 100 = -1830.
        float limitScroll = -(Scores.Count - 1.7f) * itemHeight;
        if ( Input.touchCount == 1 ) {
            if ( Input.GetTouch(0).phase == TouchPhase.Moved ) {
                if ( Input.GetTouch(0).phase == TouchPhase.Moved ) {
                    Touch theTouch = Input.GetTouch(0);
                    // Finger moving up has a positive delta, giving a negative offset that scrolls
                    // toward later rows; Time.deltaTime keeps it frame-rate independent.
                    float offsetY = - theTouch.deltaPosition.y * ScrollSpeed * Time.deltaTime;
                    LastPush = offsetY;
                    float newY = yPosition + offsetY;
                    if ( newY > 0 ) {
                        newY = 0;
                    }
                    // At the bottom, the next page is requested only when myScore.total exceeds
                    // the loaded rows; rows are appended, so limitScroll moves down next frame.
                    if ( newY < limitScroll ) {
                        newY = limitScroll;
                        if ( !isLoading ) {
                            if ( myScore.total > Scores.Count ) {
                                page ++;
                                StartCoroutine(ShowLeaderBoard());
                            }
                        }
                    }
                    yPosition = newY;
                }
            }
        }

        // After release, each frame moves by LastPush and then decays it by a fifteenth, e.g. 30,
        // 28, 26.13 and so on, until below 1 it snaps to 0.
        if ( Input.touchCount == 0 && Mathf.Abs(LastPush) > 0 ) {
            float offsetY =  LastPush;
            LastPush -= LastPush / 15.0f;
            if ( Mathf.Abs(LastPush) < 1 ) {
                LastPush = 0;
            }
            float newY = yPosition + offsetY;
            if ( newY > 0 ) {
                newY = 0;
            }
            if ( newY < limitScroll ) {
                newY = limitScroll;
                if ( !isLoading ) {
                    if ( myScore.total > Scores.Count ) {
                        page ++;
                        StartCoroutine(ShowLeaderBoard());
                    }
                }
            }
            yPosition = newY;
        }

        // Arrow keys step half of ScrollSpeed per frame, not scaled by time; up clamps only at the
        // top, down only at the bottom, where it can also request a page.
        if ( Input.GetKey (KeyCode.UpArrow)) {
            float newY = yPosition + 0.5f * ScrollSpeed;
            if ( newY > 0 ) {
                newY = 0;
            }
            yPosition = newY;
        }
        if ( Input.GetKey (KeyCode.DownArrow)) {
            float newY = yPosition - 0.5f * ScrollSpeed;
            if ( newY < limitScroll ) {
                newY = limitScroll;
                if ( !isLoading ) {
                    if ( myScore.total > Scores.Count ) {
                        page ++;
                        StartCoroutine(ShowLeaderBoard());
                    }
                }
            }
            yPosition = newY;
        }
    }

    /// <summary>
    /// Page, range, board id and user id go in the query string; the access token is sent as a POST
    /// form field.
    /// </summary>
    IEnumerator ShowLeaderBoard() {
        if ( !isLoading ) {
            isLoading = true;
            string url = leaderboardURL + "?ac=list" + "&lb=" + leaderboardId + "&page=" + page + "&range=" + range;
            WWWForm form = new WWWForm();
            url += "&uid=" + SocialConnect.getInstance().getUserId();
            form.AddField ("token", SocialConnect.getInstance().GetAccessToken());
            
            WWW www = new WWW(url, form);
            yield return www;
            // On a request error nothing is added, but isLoading is still cleared so later
            // scrolling can retry.
            if (string.IsNullOrEmpty (www.error)) {
                Dictionary<string, object> Data = (Dictionary<string, object>)MyMiniJSON.Json.Deserialize(www.text);
                Dictionary<string, object> MyDetails = (Dictionary<string, object>)Data["me"];
                // ParseNode returns loaded false, so the block below fetches the user's picture
                // again on every page.
                myScore = this.ParseNode(MyDetails);
                if ( !myScore.loaded ) {
                    // An empty picture URL skips the download but still marks the row loaded, so
                    // no avatar is drawn.
                    if ( myScore.pictureUrl != string.Empty ) {
                        WWW myPic = new WWW(myScore.pictureUrl);
                        while ( !myPic.isDone ) {
                            yield return myPic;
                        }
                        myScore.texture = myPic.texture;
                    }
                    myScore.loaded = true;
                }
                // Rows are appended in server order; each new index goes to its own LoadPicture so
                // pictures arrive while rows already display.
                IList result = (IList)Data["list"];
                for ( int i=0; i<result.Count; i++ ) {
                    LBScore itemScore = this.ParseNode((Dictionary<string, object>)result[i]);
                    if ( itemScore.userId == myScore.userId ) {
                        MyRank = itemScore.rank;
                    }
                    Scores.Add( itemScore );
                    StartCoroutine(LoadPicture(Scores.Count-1));
                }
            }

            isLoading = false;
        }
        yield return null;
    }

    /// <summary>
    /// Immediate-mode GUI that may run several times per frame: overlay, board, close button, tabs,
    /// then the clipped list.
    /// </summary>
    void OnGUI() {
        if ( Paused ) {
            return;
        }
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), gray, ScaleMode.StretchToFill, true);
        GUI.DrawTexture(backgroundRect, background, ScaleMode.ScaleToFit, true);
        GUIStyle buttonStyle = new GUIStyle();
        buttonStyle.font = nameFont;
        buttonStyle.normal.textColor = Color.white;
        buttonStyle.alignment = TextAnchor.MiddleLeft;
        buttonStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Bigger);
        // Empty content and a blank style make this an invisible hit area over the board's close
        // graphic.
        if ( GUI.Button(new Rect(backgroundRect.x + backgroundRect.width * 0.83f, backgroundRect.y + backgroundRect.height * 0.02f, backgroundRect.width * 0.15f, backgroundRect.height * 0.12f), "", buttonStyle ) ) {
            CloseThis();
        }
        Rect tabRect = new Rect(backgroundRect.x + backgroundRect.width * 0.055f, 
            backgroundRect.y + backgroundRect.height * 0.148f,
            backgroundRect.width * 0.89f,
            backgroundRect.height * 0.09f);
        GUI.DrawTexture(tabRect, ActiveTab, ScaleMode.ScaleToFit, true);
        // Set only when a different tab is pressed, so tapping the active tab does not reload.
        bool changeTab = false;
        if ( GUI.Button(new Rect(tabRect.x, tabRect.y, tabRect.width * 0.25f, tabRect.height), "", buttonStyle ) ) {
            if ( range != "friends" ) {
                ActiveTab = Tab1Texture;
                range = "friends";
                changeTab = true;
            }
        }
        if ( GUI.Button(new Rect(tabRect.x + tabRect.width * 0.25f, tabRect.y, tabRect.width * 0.25f, tabRect.height), "", buttonStyle ) ) {
            if ( range != "today" ) {
                ActiveTab = Tab2Texture;
                range = "today";
                changeTab = true;
            }
        }
        if ( GUI.Button(new Rect(tabRect.x + tabRect.width * 0.5f, tabRect.y, tabRect.width * 0.25f, tabRect.height), "", buttonStyle ) ) {
            if ( range != "week" ) {
                ActiveTab = Tab3Texture;
                range = "week";
                changeTab = true;
            }
        }
        if ( GUI.Button(new Rect(tabRect.x + tabRect.width * 0.75f, tabRect.y, tabRect.width * 0.25f, tabRect.height), "", buttonStyle ) ) {
            if ( range != "always" ) {
                ActiveTab = Tab4Texture;
                range = "always";
                changeTab = true;
            }
        }
        // Same reset as resume, plus clearing Scores so the new range starts empty.
        if ( changeTab ) {
            yPosition = 0;
            isLoading = false;
            Scores = new List<LBScore>();
            page = 1;
            StopAllCoroutines();
            StartCoroutine(ShowLeaderBoard());
            MyRank = 0;
        }

        // Clips the rows to the list area; positions inside are relative to this group.
        GUI.BeginGroup(new Rect(backgroundRect.x + backgroundRect.width * 0.08f,
            backgroundRect.y + backgroundRect.height * 0.3f,
            backgroundRect.width * 0.9f,
            backgroundRect.height * 0.54f));
        buttonStyle.font = font;
        buttonStyle.normal.textColor = Color.black;
        buttonStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Bigger);
        buttonStyle.alignment = TextAnchor.UpperCenter;
        // The header appears only after data arrives; the friends range shows an invite button in
        // place of the user's own score.
        if ( Scores.Count > 0 ) {
            if ( range == "friends" ) {
                GUI.DrawTexture(new Rect(itemWidth * 0.2f, yPosition + itemHeight * 0.3f, itemWidth * 0.6f, itemHeight), 
                    InviteTexture, ScaleMode.ScaleToFit, true);
                if ( GUI.Button(new Rect(itemWidth * 0.2f, yPosition + itemHeight * 0.3f, itemWidth * 0.6f, itemHeight), "", buttonStyle ) ) {
                    SocialConnect.getInstance().InviteFriends();
                }
            }
            else {
                GUI.Label (new Rect(0, itemHeight * 0.1f + yPosition, itemWidth, itemHeight), "Your High Score", buttonStyle); 
                this.GUIDisplay ( 0, myScore );
                string totalPlayers = "Total Players";
                if ( range == "today" ) {
                    totalPlayers = "Today Players";
                }
                if ( range == "week" ) {
                    totalPlayers = "Weekly Players";
                }
                if ( range == "frineds" ) {
                    totalPlayers = "Friends";
                }
                GUI.Label (new Rect(0, itemHeight * 1.7f + yPosition, itemWidth, itemHeight), totalPlayers + ": " + myScore.total, buttonStyle);
            }
        }
        // Draws at most eight rows starting two above the first visible one; e.g. yPosition -500
        // with itemHeight 100 gives firstIndex 3 and indices 3 to 10, clamped to the list.
        int firstIndex = Mathf.FloorToInt(-yPosition/itemHeight) - 2;
        for ( int i = Mathf.Clamp(firstIndex, 0, Scores.Count); i < Mathf.Clamp(Scores.Count, 0, 8 + firstIndex); i++ ) {
            this.GUIDisplay ( Scores[i].rank, Scores[i] );
        }
        GUI.EndGroup();
        // Loading image is drawn outside the group, centred on the screen.
        if ( isLoading ) {
            Rect rect = new Rect( Screen.width * 0.25f, Screen.height * 0.4f, Screen.width * 0.5f, Screen.height * 0.2f );
            GUI.DrawTexture(rect, LoadingTexture, ScaleMode.ScaleToFit, true);
        }
    }
    /// <summary>
    /// Rows are placed by rank, not list index: with itemHeight 100 and yPosition 0, the own row
    /// (rank 0) sits at y 45, and rank 1 at 100 + 45 + 60 = 205, leaving room under the header.
    /// </summary>
    void GUIDisplay( int rank, LBScore scoreItem ) {
        Rect picRect = new Rect(itemWidth * 0.04f, rank * itemHeight + yPosition + itemHeight * 0.45f, itemWidth, itemHeight);
        if ( rank > 0 ) {
            picRect.y = picRect.y + itemHeight * 0.6f;
        }
        if ( scoreItem.userId == myScore.userId ) {
            GUI.DrawTexture(picRect, YourScoreBG, ScaleMode.ScaleToFit, true);
        }
        else {
            GUI.DrawTexture(picRect, UserScoreBG, ScaleMode.ScaleToFit, true); 
        }
        // Avatar drawn only after a download produced a texture.
        if ( scoreItem.loaded && scoreItem.texture ) {
            GUI.DrawTexture(new Rect(picRect.x + picRect.width * 0.22f, picRect.y + picRect.height * 0.14f, picRect.height * 0.6f, picRect.height * 0.6f), scoreItem.texture, ScaleMode.ScaleToFit, false); 
        }

        GUIStyle nameStyle = new GUIStyle();
        nameStyle.font = nameFont;
        nameStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Small);
        nameStyle.alignment = TextAnchor.MiddleLeft;
        nameStyle.normal.textColor = Color.black;

        string displayName = scoreItem.name;
        // Names over 10 characters become 8 characters plus "...", e.g. 12 characters shown as 11.
        if ( displayName.Length > 10 ) {
            displayName = displayName.Substring(0, 8) + "...";
        }
        nameStyle.normal.textColor = Color.black;
        GUI.Label(new Rect(picRect.x + picRect.width*0.38f, picRect.y, picRect.width*0.4f, picRect.height*0.7f), displayName, nameStyle );
        nameStyle.normal.textColor = Color.gray;
        nameStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Tiny);
        GUI.Label(new Rect(picRect.x + picRect.width*0.38f, picRect.y + picRect.height * 0.5f, picRect.width*0.4f, picRect.height*0.2f), "Level " + scoreItem.level, nameStyle );

        nameStyle.font = font;

        nameStyle.alignment = TextAnchor.MiddleCenter;
        nameStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Big);
        nameStyle.normal.textColor = Color.black;
        GUI.Label(new Rect(picRect.x + picRect.width*0.81f, picRect.y + picRect.height*0.03f, picRect.width*0.12f, picRect.height), scoreItem.stars.ToString(), nameStyle );
        GUI.Label(new Rect(picRect.x + picRect.width*0.665f, picRect.y + picRect.height*0.03f, picRect.width*0.12f, picRect.height), scoreItem.achievements.ToString(), nameStyle );
        
        // For the user's own row, MyRank found in the list overrides the reported rank; in the
        // friends range with no MyRank, no rank is shown.
        int rankValue = scoreItem.rank;
        if ( scoreItem.userId == myScore.userId ) {
            if ( MyRank > 0 ) {
                rankValue = MyRank;
            }
            else {
                if ( range == "friends" ) {
                    rankValue = 0;
                }
            }
        }
        // Ranks of three or more digits get the smaller font to fit.
        if ( rankValue < 100) {
            nameStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Medium);
        }
        else {
            nameStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Small);
        }
        // Ranks above 3 show as "#n"; ranks 1 to 3 use Awards[rank - 1], so Awards needs at least
        // three textures; 0 shows nothing.
        if ( rankValue > 0 && rankValue > 3 ) {
            GUI.Label(new Rect(picRect.x + picRect.width*0.032f, picRect.y, picRect.width*0.18f, picRect.height*0.9f), "#" + rankValue, nameStyle );
        }
        if ( rankValue > 0 && rankValue <= 3 ) {
            GUI.DrawTexture(new Rect(picRect.x + picRect.width*0.05f, picRect.y + picRect.height * 0.13f, picRect.height * 0.7f, picRect.height * 0.7f), Awards[rankValue - 1], ScaleMode.ScaleToFit, true);
        }
    }
    /// <summary>
    /// Draws shadow copies offset by (1,1), (2,2) and (-1,-1), then the text in its own colour on
    /// top.
    /// </summary>
    void DrawTextWithShadow ( Rect rect, string text, Font myFont, int fontSize, Color color, Color shadow ) {
        GUIStyle style = new GUIStyle();
        style.font = myFont;
        style.fontSize = fontSize;
        style.normal.textColor = shadow;
        GUI.Label(new Rect(rect.x + 1, rect.y + 1, rect.width, rect.height), text, style );
        GUI.Label(new Rect(rect.x + 2, rect.y + 2, rect.width, rect.height), text, style );
        GUI.Label(new Rect(rect.x - 1, rect.y - 1, rect.width, rect.height), text, style );
        style.normal.textColor = color;
        GUI.Label(rect, text, style );
    }

    /// <summary>
    /// The row copy is marked loading and written back before the download, then texture and loaded
    /// are written back at the same index; tab changes and resume call StopAllCoroutines before
    /// replacing Scores.
    /// </summary>
    IEnumerator LoadPicture( int index ) {
        if ( Scores.Count > index - 1 ) {
            LBScore itemScore = Scores[index];
            if ( !itemScore.loaded && !itemScore.isLoading ) {
                itemScore.isLoading = true;
                Scores[index] = itemScore;
                itemScore.picture = new WWW(itemScore.pictureUrl);
                while (!itemScore.picture.isDone && itemScore.picture.progress != 1) {
                    yield return itemScore.picture;
                }
                // On error the texture stays null yet the row is marked loaded, so it is not
                // retried and shows no avatar.
                if (string.IsNullOrEmpty (itemScore.picture.error)) {
                    itemScore.texture = itemScore.picture.texture;
                }
                itemScore.loaded = true;
                itemScore.isLoading = false;
                Scores[index] = itemScore;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Every value goes through ToString, so numbers may arrive as JSON numbers or strings; a
    /// missing key or non-integer text throws.
    /// </summary>
    private LBScore ParseNode ( Dictionary<string, object> node ) {
        LBScore result = new LBScore();
        result.userId = node["userId"].ToString();
        result.name = node["name"].ToString();
        result.pictureUrl = node["picture"].ToString();
        result.stars = int.Parse(node["stars"].ToString());
        result.score = int.Parse(node["score"].ToString());
        result.level = int.Parse(node["level"].ToString());
        result.rank = int.Parse(node["rank"].ToString());
        result.total = int.Parse(node["total"].ToString());
        result.achievements = int.Parse(node["achievements"].ToString());
        result.loaded = false;
        return result;
    }

    /// <summary>
    /// Reactivates the parent menu if one is assigned, plays the click, then destroys this object.
    /// </summary>
    private void CloseThis () {
        if ( parentMenu ) {
            parentMenu.IsActive = true;
        }
        PlaySound(ClickSound);
        Destroy(gameObject);
    }
    private void PlaySound (AudioClip sound) {
        // SoundVolume is read as 0 to 100 and scaled to 0 to 1; PlayClipAtPoint uses its own
        // temporary source, so the click outlives this object.
        AudioSource.PlayClipAtPoint(sound, transform.position, LevelFactory.SoundVolume / 100f);
    }
}
