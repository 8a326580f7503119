/*
 * Shows the level-complete screen. A board drops in from above, then a coroutine counts the score
 * up, adds time and move bonuses, awards one to three stars, and saves and submits the result. It
 * may then show a rate or remove-ads prompt before a continue sign slides out below the board.
 * Start sizes the layout and starts dropDown, which chains into countScores, and OnGUI only draws
 * from the fields those coroutines update. The continue button and the Escape key both lead to
 * LoadLevelMap, and the shared continueClicked flag keeps it from starting twice.
 */
using UnityEngine;
using System.Collections;
using AssemblyCSharp;
using Elreno.Adrotator;

public class GuiLevelComplete : MonoBehaviour
{
    public Texture Background;
    /// <summary>
    /// Loaded from Resources in Start and unloaded in LoadLevelMap; OnGUI draws nothing while it is
    /// unset.
    /// </summary>
    private Texture Board;
    public GameObject RateUsPrefab;
    public GameObject RemoveAdsPrefab;
    public Texture Continue;
    public Texture Clock;
    public Texture Moves;
    public Texture Star;
    public Texture StarGray;
    /// <summary>
    /// Screen offset of the board's top edge: it starts at -Screen.height and reaches exactly 0 in
    /// dropDown, and the star rects are built from it after that.
    /// </summary>
    float yPosition;
    /// <summary>
    /// Offset of the continue sign from the board's bottom edge. It runs from -continueHeight,
    /// where the sign is tucked under the board drawn over it, up to 0, where its buttons become
    /// clickable.
    /// </summary>
    float yPositionContinue;
    float dropSpeed = 100;
    /// <summary>
    /// Kept as float so fractional bonus steps accumulate; its floor is what gets shown, saved and
    /// submitted.
    /// </summary>
    float displayScore;
    bool displayClock = false;
    float displayClockSeconds;
    bool displayMoves = false;
    int displayMovesCount;
    bool displayStars = false;
    /// <summary>
    /// countScores raises this one star at a time, and OnGUI draws stars up to this count.
    /// </summary>
    int starCount = 0;
    /// <summary>
    /// Each star rect is rebuilt at every step of its shrink animation and keeps its last, smallest
    /// size.
    /// </summary>
    Rect star1Rect;
    Rect star2Rect;
    Rect star3Rect;

    float boardWidth;
    float boardHeight;
    float boardLeft;

    float continueWidth;
    float continueHeight;

    public Font font;
    GameManager manager;

    public AudioClip ClickSound;
    public AudioClip SignDropSound;
    public AudioClip StarSound;

    private void Awake()
    {
        manager = GameManager.getInstance();
    }

    private void Start()
    {
        Board = Resources.Load("GamePlay/LevelCompletedBoard") as Texture;
        // Height is 65% of the screen height times the texture's width-to-height ratio, and width
        // then keeps the texture's aspect. For a 600x800 texture on a 1000-pixel-high screen:
        // height 600*650/800 = 487.5, width 600*487.5/800 ≈ 365.6.
        boardHeight = Board.width * (Screen.height*0.65f) / Board.height;
        boardWidth = Board.width * boardHeight / Board.height;
        boardLeft = (Screen.width - boardWidth) / 2;
        // Pixels per second, so the drop from -Screen.height takes about Screen.height /
        // (3*boardHeight) seconds.
        dropSpeed = boardHeight * 3;

        yPosition = -Screen.height;

        continueWidth = boardWidth * 0.6f;
        // The sign is 60% of the board's width, with its height taken from the Continue texture's
        // aspect.
        continueHeight = continueWidth * Continue.height / Continue.width;

        yPositionContinue = -continueHeight;
        StartCoroutine(dropDown());
    }

    void Update()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player)
        {
            // Escape works at any point of the sequence; continueClicked is shared with the
            // continue button so LoadLevelMap is started only once.
            if (Input.GetKeyDown(KeyCode.Escape) && !continueClicked)
            {
                continueClicked = true;
                StartCoroutine(LoadLevelMap());
            }
        }
    }

    bool continueClicked = false;
    private IEnumerator dropDown()
    {
        while (yPosition < 0)
        {
            yPosition += dropSpeed * Time.deltaTime;
            yield return new WaitForSeconds(0.01f);
        }
        // Clamps the overshoot so the board sits at exactly 0, which the star positions rely on.
        yPosition = 0;
        // The scoring sequence starts only after the board has landed.
        StartCoroutine(countScores());

        yield return null;
    }

    private IEnumerator countScores()
    {
        bool ShowRateWindow = false;
        // Rate prompt candidates are every 15th level from 15 on, plus level 115. They qualify
        // only if no "no" answer is stored under RateUs.RateSaveKey and a rate link exists. Level
        // 30 qualifies; level 31 does not.
        if ((manager.getLevel().getLevel() % 15 == 0 && manager.getLevel().getLevel() >= 15) || manager.getLevel().getLevel() == 115)
        {
            if (PlayerPrefs.GetString(RateUs.RateSaveKey, string.Empty) != "no" && Util.GetRateLink() != string.Empty)
            {
                ShowRateWindow = true;
            }
        }
        
        bool ShowInterstitial = false;
        // Interstitials apply from level 5 on, only when no rate prompt will appear. The ad is
        // requested now so it can load during the count; it is shown at the very end.
        if (manager.getLevel().getLevel() >= 5 && !ShowRateWindow)
        {
            ShowInterstitial = true;
            MyAdRotator.current.RequestInterstitials();
        }
        
        int totalScore = manager.getLevel().getScore();
        float secondsLeft = manager.getLevel().getTimeLimit();
        int movesLeft = manager.getLevel().getMoves();
        // The per-second bonus is 0.5% of the score goal, or 1% when the level has no move limit
        // (-1). A goal of 10000 gives 50 or 100 per second.
        float secondScore = Mathf.FloorToInt(manager.getLevel().getScoreGoal() * 0.005f);
        
        if (manager.getLevel().getMaxMoves() == -1)
        {
            secondScore = Mathf.FloorToInt(manager.getLevel().getScoreGoal() * 0.01f);
        }
        
        // Per-move bonus is goal*2/(maxMoves+2), using 3 instead of 2 when there is no time limit.
        // A goal of 10000 with 18 max moves gives 1000 per move, or 1500.
        float moveScore = manager.getLevel().getScoreGoal() * 2 / (manager.getLevel().getMaxMoves() + 2);
        
        if (manager.getLevel().getMaxTimeLimit() == -1)
        {
            moveScore = manager.getLevel().getScoreGoal() * 3 / (manager.getLevel().getMaxMoves() + 2);
        }
        int targetScore = manager.getLevel().getScoreGoal();

        // The attached AudioSource plays for the whole counting phase, with the music volume
        // (0–100) scaled to 0–1.
        audio.volume = LevelFactory.MusicVolume / 100f;
        
        audio.Play();

        // The count-up eases in: each step adds a fifth of the remaining gap plus 1, clamped to
        // the total. Going from 0 to 1000: 201, then 361.8, then about 490.4. The +1 makes sure it
        // ends.
        while (displayScore < totalScore)
        {
            float difference = totalScore - displayScore;
            displayScore += (difference / 5);
            displayScore++;
            if (displayScore > totalScore)
            {
                displayScore = totalScore;
            }
            yield return new WaitForSeconds(0.01f);
        }
        
        // The time bonus applies only to timed levels with time left. Each tick removes one second
        // and adds secondScore in eight equal parts.
        if (secondsLeft > 0 && manager.getLevel().getMaxTimeLimit() > 0)
        {
            displayClock = true;
            while (secondsLeft > 0)
            {
                secondsLeft -= 1;
                if (secondsLeft < 0)
                {
                    secondsLeft = 0;
                }
                displayClockSeconds = secondsLeft;
                for (int i = 0; i < 8; i++)
                {
                    displayScore += secondScore / 8;
                }
                yield return new WaitForSeconds(0.01f);
            }
        }
        displayClock = false;
        
        // The moves icon shows even with 0 moves left, but the bonus loop runs only for remaining
        // moves. Each move adds moveScore in two halves over two frames.
        if (movesLeft >= 0)
        {
            displayMoves = true;
            while (movesLeft > 0)
            {
                movesLeft -= 1;
                displayMovesCount = movesLeft;
                for (int i = 0; i < 2; i++)
                {
                    displayScore += moveScore / 2;
                    yield return null;
                }
                yield return new WaitForSeconds(0.01f);
            }
        }
        
        audio.Stop();

        displayMoves = false;
        // Stars are judged on the score including both bonuses.
        totalScore = Mathf.FloorToInt(displayScore);

        yield return new WaitForSeconds(0.4f);

        // The first star is always awarded.
        starCount++;

        displayStars = true;

        manager.PlaySound(StarSound, 0.5f);

        // Pop-in effect: the star shrinks from 15*0.2 = 3 board widths down to 0.2 over 15 steps
        // of 0.03 s. It is centered at 60% of the board's height, and at 32%, 52% or 72% of its
        // width for stars one to three.
        for (int i = 15; i > 0; i--)
        {
            float starSize = i * boardWidth * 0.2f;
            star1Rect = new Rect(boardLeft + boardWidth * 0.32f - starSize / 2, yPosition + boardHeight * 0.6f - starSize / 2, starSize, starSize);
            yield return new WaitForSeconds(0.03f);
        }

        // The second star needs more than 135% of the goal and the third more than 188%. With a
        // goal of 1000, a score of 1400 earns two stars and 1900 earns three.
        if (totalScore > targetScore * 1.35f)
        {
            starCount++;
            manager.PlaySound(StarSound, 0.5f);

            for (int i = 15; i > 0; i--)
            {
                float starSize = i * boardWidth * 0.2f;
                star2Rect = new Rect(boardLeft + boardWidth * 0.52f - starSize / 2, yPosition + boardHeight * 0.6f - starSize / 2, starSize, starSize);
                yield return new WaitForSeconds(0.03f);
            }
        }

        if (totalScore > targetScore * 1.88f)
        {
            starCount++;
            manager.PlaySound(StarSound, 0.5f);
            for (int i = 15; i > 0; i--)
            {
                float starSize = i * boardWidth * 0.2f;
                star3Rect = new Rect(boardLeft + boardWidth * 0.72f - starSize / 2, yPosition + boardHeight * 0.6f - starSize / 2, starSize, starSize);
                yield return new WaitForSeconds(0.03f);
            }
        }
        // Stores the best result first, then reports this run's stats with the floored final
        // score.
        saveResults();
        SocialConnect.getInstance().SubmitStats(manager.getLevel().getLevel(), Mathf.FloorToInt(displayScore), starCount, true, Mathf.FloorToInt(manager.getLevel().getTimeLimit()), manager.getLevel().getMoves());

        // Every fifth level from 5 posts a completion action. "last-level-activity" remembers the
        // last level posted, so replaying that level does not post again.
        if (manager.getLevel().getLevel() % 5 == 0 && manager.getLevel().getLevel() >= 5 && PlayerPrefs.GetInt("last-level-activity", 0) != manager.getLevel().getLevel())
        {
            PlayerPrefs.SetInt("last-level-activity", manager.getLevel().getLevel());
            SocialConnect.getInstance().LevelCompleteAction(manager.getLevel().getLevel());
        }

        if (ShowRateWindow)
        {
            // Waits until the prompt's object is destroyed, since a destroyed GameObject tests
            // false.
            GameObject rateObj = (GameObject)Instantiate(RateUsPrefab, transform.position, Quaternion.identity);

            while (rateObj)
            {
                yield return new WaitForSeconds(0.5f);
            }

        }
        else if (LevelFactory.lastUnlockedLevel % 20 == 0 && manager.getLevel().getLevel() >= 1 
            && LevelFactory.TotalPurchases == 0 && LevelFactory.AllowRemoveAds)
        {
            // The remove-ads offer appears when the last unlocked level is a multiple of 20,
            // nothing has been bought and the offer is allowed. It waits for the prompt to close,
            // then for any open shop to close.
            GameObject removeAdsObj = (GameObject)Instantiate(RemoveAdsPrefab, transform.position, Quaternion.identity);
            while (removeAdsObj)
            {
                yield return new WaitForSeconds(0.5f);
            }
            yield return new WaitForSeconds(0.5f);
            while (Shop.IsShopActive)
            {
                yield return null;
            }
        }

        
        manager.PlaySound(SignDropSound, 1f);

        // The sign slides out at a third of the board's drop speed; OnGUI enables its buttons once
        // it reaches 0.
        while (yPositionContinue < 0)
        {
            yPositionContinue += (dropSpeed / 3)*Time.deltaTime;
            yield return new WaitForSeconds(0.01f);
        }
        yPositionContinue = 0;

        // The interstitial requested earlier is shown only after the sign has landed.
        if (ShowInterstitial)
        {
            MyAdRotator.current.ShowInterstitials(false);
        }

        yield return null;
    }

    void saveResults()
    {
        // A stored result with the same levelNumber means the level was completed before. It is
        // replaced only by more stars, or by equal stars with a higher score: 3 stars and 4000
        // points is kept over 2 stars and 5000. A first completion is saved and marks the next
        // level for the unlock effect. Achievements and the leaderboard score are submitted in
        // every case.
        LevelResult result;
        result = new LevelResult();
        result.levelNumber = manager.getLevel().getLevel();
        result.score = Mathf.FloorToInt(displayScore);
        result.seconds = Mathf.FloorToInt(manager.getLevel().getTimeLimit());
        result.stars = starCount;

        LevelResult prevResult = LevelFactory.GetLevelResult(manager.getLevel().getLevel());
        if (prevResult.levelNumber == result.levelNumber)
        {
            if (prevResult.stars < result.stars || (prevResult.stars == result.stars && prevResult.score < result.score))
            {
                LevelFactory.SaveLevelResult(result, true);
            }
        }
        else
        {
            LevelFactory.SaveLevelResult(result, true);
            LevelFactory.UnlockEffectLevel = result.levelNumber + 1;
        }
        Achievements.getInstance().OnLevelCompleted(manager.getLevel().getLevel(), Mathf.FloorToInt(displayScore), starCount, manager.getLevel().getMoves(), Mathf.FloorToInt(manager.getLevel().getTimeLimit()));
        SocialConnect.getInstance().SubmitScore(Mathf.FloorToInt(displayScore), starCount, manager.getLevel().getLevel());

    }

    private void OnGUI()
    {
        if (!Board)
            return;
        // Draw background
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Background, ScaleMode.StretchToFill, true);
        // The sign is drawn before the board so the board hides it while tucked under, and its
        // position follows the board's bottom edge.
        Rect buttonRect = new Rect(boardLeft + (boardWidth - continueWidth)/2, yPosition + boardHeight + yPositionContinue, continueWidth, continueHeight);

        GUI.DrawTexture(buttonRect, Continue, ScaleMode.ScaleToFit, true);

        if (yPositionContinue == 0)
        {
            GUIStyle noStyle = new GUIStyle();
            // Two invisible hit areas lie over the sign. The band from 20% to 60% of its height
            // continues to the map; the band from 70% to the bottom shares the result unless
            // continuing has already begun.
            if (GUI.Button(new Rect(buttonRect.x, buttonRect.y + buttonRect.height * 0.2f, buttonRect.width, buttonRect.height * 0.4f), "  ", noStyle))
            {
                if (!continueClicked)
                {
                    continueClicked = true;
                    StartCoroutine(LoadLevelMap());
                }
            }
            if (GUI.Button(new Rect(buttonRect.x, buttonRect.y + buttonRect.height * 0.7f, buttonRect.width, buttonRect.height * 0.3f), "  ", noStyle))
            {
                if (!continueClicked)
                {
                    manager.PlaySound(ClickSound, 1f);
                    SocialConnect.getInstance().LevelCompleteShare(manager.getLevel().getLevel(), starCount, Mathf.FloorToInt(displayScore));
                }
            }
        }

        GUI.DrawTexture(new Rect(boardLeft, yPosition, boardWidth, boardHeight), Board, ScaleMode.StretchToFill, true);

        GUIStyle scoreStyle = new GUIStyle();
        scoreStyle.normal.textColor = Color.black;
        scoreStyle.font = font;
        scoreStyle.alignment = TextAnchor.MiddleLeft;
        // The font size scales with the board, at a twentieth of its height.
        scoreStyle.fontSize = Mathf.FloorToInt(boardHeight / 20);
        Rect scoreRect = new Rect(boardLeft+boardWidth*0.15f, yPosition + boardHeight*0.72f, boardWidth*0.75f, boardHeight*0.16f);
        GUI.Label(scoreRect, "Score: " + Mathf.FloorToInt(displayScore), scoreStyle);

        if (displayClock)
        {
            // The clock and moves panels share one spot; countScores turns off the clock before it
            // shows the moves.
            Rect clockRect = new Rect(boardLeft + boardWidth * 0.3f, yPosition + boardHeight * 0.5f, boardWidth * 0.2f, boardHeight * 0.2f);
            GUI.DrawTexture(clockRect, Clock, ScaleMode.ScaleToFit, true);
            // The label sits 30% of the board width to the right of its icon, in a box the same
            // size.
            clockRect.x += boardWidth * 0.3f;
            GUI.Label(clockRect, LevelFactory.FormatTime(displayClockSeconds), scoreStyle);
        }

        if (displayMoves)
        {
            Rect movesRect = new Rect(boardLeft + boardWidth * 0.3f, yPosition + boardHeight * 0.5f, boardWidth * 0.2f, boardHeight * 0.2f);
            GUI.DrawTexture(movesRect, Moves, ScaleMode.ScaleToFit, true);
            movesRect.x += boardWidth * 0.3f;
            GUI.Label(movesRect, "x " + displayMovesCount, scoreStyle);
        }

        if (displayStars)
        {
            if (starCount >= 1)
            {
                GUI.DrawTexture(star1Rect, Star, ScaleMode.ScaleToFit, true);
            }
            if (starCount >= 2)
            {
                GUI.DrawTexture(star2Rect, Star, ScaleMode.ScaleToFit, true);
            }
            if (starCount >= 3)
            {
                GUI.DrawTexture(star3Rect, Star, ScaleMode.ScaleToFit, true);
            }

        }

    }

    IEnumerator LoadLevelMap()
    {
        // Unloads the board texture and unused assets and forces a collection before the
        // half-second wait. It then loads Chapters after the last level of chapter one or of
        // chapter two, and LevelMap otherwise, ending the game manager first in both cases.
        manager.PlaySound(ClickSound, 1f);

        Resources.UnloadAsset(Board);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        
        yield return new WaitForSeconds(0.5f);

        if (manager.getLevel().getLevel() == LevelFactory.Ch1Levels || manager.getLevel().getLevel() == LevelFactory.Ch1Levels + LevelFactory.Ch2Levels)
        {
            manager.Kill();
            Application.LoadLevel("Chapters");
        }
        else
        {
            manager.Kill();
            Application.LoadLevel("LevelMap");
        }
    }
}
