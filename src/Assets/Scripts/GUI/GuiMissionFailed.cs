/*
 * Shows the failure screen after a level is lost. Start picks a board texture and sounds from the
 * game status, sizes the board and reports the failure, and dropDown lowers the board and then
 * slides the button panel out beneath it. OnGUI offers retry and exit, plus skip-level when this
 * is the furthest unlocked level, with a confirmation overlay switched by isSkipActive. Every exit
 * goes through onExitClick, which raises the board off-screen and loads the level map;
 * isExitClicked keeps that from running twice.
 */
using UnityEngine;
using System.Collections;
using Elreno.Adrotator;

public class GuiMissionFailed : MonoBehaviour
{
    public Texture GrayBackground;
    public Texture TimeUpTexture;
    public Texture OutOfMovesTexture;
    public Texture MissionFailedTexture;
    public Texture SkipButtonsTexture;
    public Texture RetryButtonsTexture;
    public Texture SkipLevelConfirm;
    private Texture Board;

    private Rect BoardRect = new Rect(0, 0, 0, 0);

    private GameManager manager;
    
    public AudioClip TimeUpSound;
    public AudioClip OutOfMovesSound;
    public AudioClip ClickSound;
    public AudioClip HumanTimeUpSound;
    public AudioClip HumanOutOfMovesSound;
    public AudioClip HumanMissionFailedSound;
    public AudioClip BoardDropSound;

    private void Awake()
    {
        manager = GameManager.getInstance();
    }

    /// <summary>
    /// Pixels moved per step while the board lifts away on exit; Start replaces it with 10% of the
    /// screen height.
    /// </summary>
    float dropSpeed = 20;

    /// <summary>
    /// Offset of the button panel's top below the board's top. It starts at 30% of the board
    /// texture's pixel height and grows to 95% of the drawn board height.
    /// </summary>
    float ButtonsPositionY;

    private void Start()
    {
        // TimeUp and OutOfMoves each get their own board and sounds; any other status gets the
        // general board with the out-of-moves music.
        if (manager.GameStatus == GameManager.GameStatusList.TimeUp)
        {
            manager.PlaySound(HumanTimeUpSound, 0.3f);
            manager.PlayMusic(TimeUpSound);
            Board = TimeUpTexture;
        }
        else if (manager.GameStatus == GameManager.GameStatusList.OutOfMoves)
        {
            manager.PlaySound(HumanOutOfMovesSound, 0.4f);
            manager.PlayMusic(OutOfMovesSound);
            Board = OutOfMovesTexture;
        }
        else
        {
            manager.PlaySound(HumanMissionFailedSound, 0.4f);
            manager.PlayMusic(OutOfMovesSound);
            Board = MissionFailedTexture;
        }

        dropSpeed = Screen.height *0.1f;

        // The board takes 90% of the screen width at the texture's aspect, capped at 45% of the
        // screen height with the width recomputed. An 800x400 texture on a 1920x1080 screen would
        // be 864 tall, so it becomes 486x972.
        float width = Screen.width * 0.9f;
        float height = width * Board.height / Board.width;

        if (height > Screen.height * 0.45f)
        {
            height = Screen.height * 0.45f;
            width = height * Board.width / Board.height;
        }
        
        BoardRect = new Rect((Screen.width-width)/2, 0, width, height);

        // Starts just above the top edge so dropDown can lower it into view.
        BoardRect.y = -BoardRect.height;

        ButtonsPositionY = Board.height * 0.3f;
        StartCoroutine(dropDown());
        // Reports this failure once, with score and stars of 0.
        SocialConnect.getInstance().SubmitStats(manager.getLevel().getLevel(), 0, 0, false, Mathf.FloorToInt(manager.getLevel().getTimeLimit()), manager.getLevel().getMoves());
        Achievements.getInstance().OnLevelFailed(manager.getLevel().getLevel());
    }

    void Update()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player)
        {
            // onExitClick ignores repeats itself, so pressing Escape many times still exits once.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                StartCoroutine(onExitClick());
            }
        }
    }

    bool isSkipActive = false;
    bool isSkipClicked = false;

    private void OnGUI()
    {
        bool CanSkipLevel = false;

        // Skip is offered only while some levels are still locked and this level is the furthest
        // unlocked. Failing level 12 with 12 unlocked allows it; replaying level 10 does not.
        if (LevelFactory.lastUnlockedLevel < LevelFactory.MaxLevels)
        {
            if (LevelFactory.lastUnlockedLevel < manager.getLevel().getLevel() + 1)
            {
                CanSkipLevel = true;
            }
        }

        // While any object tagged "shop" exists, nothing here is drawn and no button responds.
        if (GameObject.FindGameObjectsWithTag("shop").Length > 0)
        {
            return;
        }
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GrayBackground, ScaleMode.StretchToFill, true);
        if (Board)
        {
            // The panel is drawn before the board so the board covers its top. It is taller when
            // skip is offered: 80% of the board height against 55%.
            if (BoardRect.y == 0)
            {
                if (CanSkipLevel)
                {
                    GUI.DrawTexture(new Rect(BoardRect.x + BoardRect.width * 0.25f, BoardRect.y + ButtonsPositionY, BoardRect.width * 0.5f, BoardRect.height * 0.8f), SkipButtonsTexture, ScaleMode.StretchToFill, true);
                }
                else
                {
                    GUI.DrawTexture(new Rect(BoardRect.x + BoardRect.width * 0.25f, BoardRect.y + ButtonsPositionY, BoardRect.width * 0.5f, BoardRect.height * 0.55f), RetryButtonsTexture, ScaleMode.StretchToFill, true);
                }
            }

            GUI.DrawTexture(BoardRect, Board, ScaleMode.StretchToFill, true, (float)Board.width/Board.height);
        }

        GUIStyle noStyle = new GUIStyle();
        // Buttons respond only after the board lands and while the confirmation is closed. Rows at
        // 9%, 35% and 60% of the board height below the panel offset are retry, skip and exit;
        // without skip, exit moves up to 35%.
        if (!isSkipActive)
        {
            if (BoardRect.y == 0)
            {
                if (GUI.Button(new Rect(BoardRect.x + BoardRect.width * 0.27f, BoardRect.y + BoardRect.height * 0.09f + ButtonsPositionY, BoardRect.width * 0.48f, BoardRect.height * 0.2f), " ", noStyle))
                {
                    manager.PlaySound(ClickSound, 1f);

                    manager.Retry();
                    // Retry hands control to the game manager and removes only this screen, with
                    // no scene load.
                    Destroy(gameObject);
                }

                if (CanSkipLevel)
                {
                    if (GUI.Button(new Rect(BoardRect.x + BoardRect.width * 0.27f, BoardRect.y + BoardRect.height * 0.35f + ButtonsPositionY, BoardRect.width * 0.44f, BoardRect.height * 0.2f), string.Empty, noStyle))
                    {
                        manager.PlaySound(ClickSound, 1f);
                        if (LevelFactory.lastUnlockedLevel < LevelFactory.MaxLevels && !isSkipActive)
                        {
                            // Only opens the confirmation; nothing changes until it is confirmed.
                            isSkipActive = true;
                        }
                    }

                    if (GUI.Button(new Rect(BoardRect.x + BoardRect.width * 0.27f, BoardRect.y + BoardRect.height * 0.6f + ButtonsPositionY, BoardRect.width * 0.44f, BoardRect.height * 0.2f), string.Empty, noStyle))
                    {
                        if (!isExitClicked)
                        {
                            StartCoroutine(onExitClick());
                        }
                    }
                }
                else
                {
                    if (GUI.Button(new Rect(BoardRect.x + BoardRect.width * 0.27f, BoardRect.y + BoardRect.height * 0.35f + ButtonsPositionY, BoardRect.width * 0.44f, BoardRect.height * 0.2f), string.Empty, noStyle))
                    {
                        if (!isExitClicked)
                        {
                            StartCoroutine(onExitClick());
                        }
                    }
                }

            }
        }
        else
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GrayBackground, ScaleMode.StretchToFill, true);
            // The dialog is 80% of the screen width, with its height from the texture's aspect and
            // centered vertically, replacing the starting y and height.
            Rect confirmRect = new Rect(Screen.width*0.1f, Screen.height*0.2f, Screen.width*0.8f, Screen.height*0.5f);
            confirmRect.height = confirmRect.width * SkipLevelConfirm.height / SkipLevelConfirm.width;
            confirmRect.y = (Screen.height - confirmRect.height)/2;

            GUI.DrawTexture(confirmRect, SkipLevelConfirm, ScaleMode.StretchToFill, true);

            // The top-right 15% corner closes the dialog.
            if (GUI.Button(new Rect(confirmRect.x + confirmRect.width * 0.85f, confirmRect.y, confirmRect.width * 0.15f, confirmRect.height * 0.15f), string.Empty, noStyle))
            {
                manager.PlaySound(ClickSound, 1f);
                isSkipActive = false;
            }
            if (GUI.Button(new Rect(confirmRect.x + confirmRect.width * 0.24f, confirmRect.y + confirmRect.height * 0.52f, confirmRect.width * 0.55f, confirmRect.height * 0.38f), string.Empty, noStyle))
            {
                if (LevelFactory.RubyCount != -8888888)
                {
                    // isSkipClicked stops a repeated click in later frames from applying the skip
                    // twice. The new unlocked level and ruby count are written with
                    // PlayerPrefs.Save before leaving.
                    if (!isSkipClicked)
                    {
                        isSkipClicked = true;
                        LevelFactory.RubyCount += 10;
                        LevelFactory.lastUnlockedLevel++;
                        PlayerPrefs.SetInt("levels", LevelFactory.lastUnlockedLevel);
                        PlayerPrefs.SetInt("ruby", LevelFactory.RubyCount);
                        PlayerPrefs.Save();
                        StartCoroutine(this.onExitClick());

                    }
                }
                else
                {
                    manager.PlaySound(ClickSound, 1f);
                    // The other branch opens the shop, which then hides this screen through the
                    // shop tag check.
                    Instantiate(Resources.Load("Prefabs/Shop") as GameObject, transform.position, Quaternion.identity);
                }
            } 

        }
    }

    private IEnumerator dropDown()
    {
        while (BoardRect.y < 0)
        {
            // Lowers the board at a fixed 1500 pixels per second of frame time rather than
            // dropSpeed. It is then clamped to exactly 0, which OnGUI's equality checks need.
            BoardRect.y += Time.deltaTime * 1500;
            yield return new WaitForSeconds(0.01f);
        }
        BoardRect.y = 0;
        manager.PlaySound(BoardDropSound, 1f);

        // The panel then slides out; if it is already past 95%, the loop is skipped and the value
        // is set.
        while (ButtonsPositionY < BoardRect.height * 0.95f)
        {
            ButtonsPositionY += Time.deltaTime * 1500;
            yield return new WaitForSeconds(0.01f);
        }
        ButtonsPositionY = BoardRect.height * 0.95f;


        // An interstitial is shown after level 5, only if the ad rotator exists.
        if (manager.getLevel().getLevel() > 5 && MyAdRotator.current != null)
        {
            MyAdRotator.current.ShowInterstitials(false);
        }

        yield return null;
    }

    bool isExitClicked = false;

    private IEnumerator onExitClick()
    {
        if (isExitClicked)
        {
            yield break;
        }
        // Set before anything else so Escape and the exit buttons cannot start a second exit.
        isExitClicked = true;
        manager.PlaySound(ClickSound, 1f);
        
        Resources.UnloadAsset(Board);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        // Raises the board by dropSpeed per step until it is fully above the screen, then leaves
        // for the level map.
        while (BoardRect.y > -BoardRect.height)
        {
            BoardRect.y -= dropSpeed;
            yield return new WaitForSeconds(0.01f);
        }

        manager.Kill();
        Application.LoadLevel("LevelMap");
    }
}
