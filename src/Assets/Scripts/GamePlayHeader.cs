/*
 * Lays out the in-game header bar across the top of the camera view and keeps its score, ruby,
 * moves and timer texts current. Awake publishes the instance for getInstance, and Start spawns
 * the text and icon objects hidden. Show must run after Start, because it sizes and places those
 * objects relative to the camera; Hide turns them all off again. Update polls the level and
 * LevelFactory each frame and rewrites a text only when its value changed. SetScore animates the
 * score upward through a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GamePlayHeader : MonoBehaviour {
	/// <summary>
	/// Set by the most recent Awake and returned by getInstance.
	/// </summary>
	private static GamePlayHeader instance;
	private GameManager manager;
	public GameObject ScoreTextPrefab;
	public GameObject RubyTextPrefab;
	public GameObject MovesPrefab;
	public GameObject ClockPrefab;
	private TextMesh ScoreText;
	private TextMesh RubyText;
	private GameObject MovesIcon;
	private TextMesh MovesText;
	private GameObject ClockIcon;
	private TextMesh TimerText;
	/// <summary>
	/// The value currently shown, which trails score while the count-up coroutine runs.
	/// </summary>
	private int displayScore = 0;
	private int score = 0;
	private int displayRubyCount = 0;
	private int displayMoves = 0;
	private float displayTime = 0;
	/// <summary>
	/// Width-to-height ratio of the header bar, used by Show to derive its height from the screen
	/// width.
	/// </summary>
	private float ratio = 3.4835f;
	
	private void Awake() {
		GamePlayHeader.instance = this;
		this.manager = GameManager.getInstance();
	}
	
	// Use this for initialization
	void Start () {
		// The bar and all its children stay hidden until Show runs.
		this.renderer.enabled = false;
		var scoreText = (GameObject)Instantiate(this.ScoreTextPrefab, new Vector3(10,4,0.3f), Quaternion.identity);
		this.ScoreText = scoreText.GetComponent<TextMesh>();
		var rubyText = (GameObject)Instantiate(this.RubyTextPrefab, new Vector3(10,4,0.3f), Quaternion.identity);
		this.RubyText = rubyText.GetComponent<TextMesh>();
		this.MovesIcon = (GameObject)Instantiate(this.MovesPrefab, new Vector3(10,4,0.3f), Quaternion.identity);
		// The moves and timer texts reuse the score text prefab.
		var moveText = (GameObject)Instantiate(this.ScoreTextPrefab, new Vector3(10,4,0.3f), Quaternion.identity);

		this.MovesText = moveText.GetComponent<TextMesh>();

		this.ClockIcon = (GameObject)Instantiate(this.ClockPrefab, new Vector3(10,4,0.3f), Quaternion.identity);
		var clockText = (GameObject)Instantiate(this.ScoreTextPrefab, new Vector3(10,4,0.3f), Quaternion.identity);
		this.TimerText = clockText.GetComponent<TextMesh>();

		this.ScoreText.renderer.enabled = false;
		this.RubyText.renderer.enabled = false;
		this.MovesIcon.renderer.enabled = false;
		this.MovesText.renderer.enabled = false;
		this.ClockIcon.renderer.enabled = false;
		this.TimerText.renderer.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(LevelFactory.RubyCount != this.displayRubyCount) {
			this.displayRubyCount = LevelFactory.RubyCount;
			this.RubyText.text = this.displayRubyCount.ToString();
		}

		// Moves are tracked only when the level has a move limit, and a negative count is shown as
		// 0.
		if(this.manager.getLevel().getMaxMoves() > 0 && this.displayMoves != this.manager.getLevel().getMoves()){
			this.displayMoves = this.manager.getLevel().getMoves();

			if(this.displayMoves < 0) {
				this.displayMoves = 0;
			}
			this.MovesText.text = this.displayMoves.ToString();
		}

		// The timer updates only when the level has a maximum time limit, and negative remaining
		// time shows as FormatTime(0).
		if(this.manager.getLevel().getMaxTimeLimit() > 0 && this.displayTime != this.manager.getLevel().getTimeLimit()){
			this.displayTime = this.manager.getLevel().getTimeLimit();

			if(this.displayTime < 0) {
				this.TimerText.text = LevelFactory.FormatTime(0);
			} else {
				this.TimerText.text = LevelFactory.FormatTime(this.displayTime);
			}
		}
	}

	public void Show() {
		this.renderer.enabled = true;
		// Viewport points (0,1) and (1,1) are the top-left and top-right corners, so the width is
		// the full visible width at the top edge.
		Vector3 bounds_min = (Camera.main.ViewportToWorldPoint (new Vector3 (0, 1, 0)));
		Vector3 bounds_max = (Camera.main.ViewportToWorldPoint (new Vector3 (1, 1, 0)));
		float width = bounds_max.x - bounds_min.x;
		// For example, a visible width of 10 gives a height of about 2.87.
		float height = width/this.ratio;
		this.transform.localScale = new Vector3(width,height,1f);
		// Centers the bar on the camera horizontally and shifts it down by half its height, so its
		// top edge sits on the top of the view.
		this.transform.position = new Vector3(Camera.main.transform.position.x, bounds_min.y - height / 2, 0.33f);

		// Child positions and scales are fractions of the bar's size, so the whole layout scales
		// with the screen width.
		this.ScoreText.transform.position = new Vector3(this.transform.position.x, this.transform.position.y - (height * 0.225f), 0.3f);
		this.ScoreText.renderer.enabled = true;
		this.ScoreText.transform.localScale = new Vector3(this.transform.localScale.y/18f, this.transform.localScale.y/18f,1);

		this.RubyText.transform.position = new Vector3(this.transform.position.x + (width * 0.04f), this.transform.position.y + (height * 0.18f), 0.3f);
		this.RubyText.renderer.enabled = true;
		this.RubyText.transform.localScale = new Vector3(this.transform.localScale.y/19f, this.transform.localScale.y/19f,1);

		this.MovesIcon.transform.position = new Vector3(this.transform.position.x - (width/2.6f), this.transform.position.y - (height/7f), 0.3f);
		// Keeps the icon's current aspect ratio while setting its width to half the bar's height.
		float ratio = this.MovesIcon.transform.localScale.x/this.MovesIcon.transform.localScale.y;
		this.MovesIcon.transform.localScale = new Vector3(this.transform.localScale.y/2f, this.transform.localScale.y/(2f*ratio) ,1);

		this.MovesText.transform.position = new Vector3(this.transform.position.x - (width/3.7f), this.transform.position.y - (height/6f), 0.3f);
		this.MovesText.transform.localScale = new Vector3(this.transform.localScale.y/18f, this.transform.localScale.y/18f,1);
		// Shows the moves icon and text only for levels with a move limit.
		if(this.manager.getLevel().getMaxMoves() > 0) {
			this.MovesText.renderer.enabled = true;
			this.MovesText.text = this.manager.getLevel().getMoves().ToString();
			this.MovesIcon.renderer.enabled = true;
		} else {
			this.MovesText.renderer.enabled = false;
			this.MovesIcon.renderer.enabled = false;
		}

		this.ClockIcon.transform.position = new Vector3(this.transform.position.x - (width/2.36f), this.transform.position.y + (height/4f), 0.3f);
		this.ClockIcon.transform.localScale = new Vector3(this.transform.localScale.y/3f, this.transform.localScale.y/3f,1);

		this.TimerText.transform.position = new Vector3(this.transform.position.x - (width/3.3f), this.transform.position.y + (height/4.0f), 0.3f);
		this.TimerText.transform.localScale = new Vector3(this.transform.localScale.y/18f, this.transform.localScale.y/18f,1);
		// Timer visibility here depends on the current time limit being above zero.
		if(this.manager.getLevel().getTimeLimit() > 0) {
			this.TimerText.renderer.enabled = true;
			this.ClockIcon.renderer.enabled = true;
			this.TimerText.text = LevelFactory.FormatTime(this.manager.getLevel().getTimeLimit());
		} else {
			this.TimerText.renderer.enabled = false;
			this.ClockIcon.renderer.enabled = false;
		}
	}
	
	public void Hide() {
		this.renderer.enabled = false;
		this.ScoreText.renderer.enabled = false;
		this.RubyText.renderer.enabled = false;
		this.MovesIcon.renderer.enabled = false;
		this.MovesText.renderer.enabled = false;
		this.ClockIcon.renderer.enabled = false;
		this.TimerText.renderer.enabled = false;
	}
	
	public void SetScore(int newScore) {
		this.score = newScore;
		// Each call starts its own count-up coroutine toward the new score.
		StartCoroutine(this.showScoreEffect());
	}
	
	public void SetMoves(int moves) {
		this.MovesText.text = moves.ToString();
	}
	
	public void SetTime(string time) {
		this.TimerText.text = time;
	}
	
	private IEnumerator showScoreEffect() {
		// Each frame adds the floored twentieth of the remaining gap plus one, so large jumps
		// close quickly and the +1 guarantees progress. For example, counting from 0 to 100, the
		// first frame shows 6.
		while(displayScore < score) {
			float difference = score - this.displayScore;
			this.displayScore += Mathf.FloorToInt(difference / 20f);
			this.displayScore ++;

			this.ScoreText.text = this.displayScore.ToString();
			yield return null;
		}

		// Keeps the shown value from ending above the target score.
		if(this.displayScore > this.score) {
			this.displayScore = this.score;
		}
		this.ScoreText.text = this.displayScore.ToString();
		yield return null;
	}
	
	/// <summary>
	/// Returns null until some header's Awake has run.
	/// </summary>
	public static GamePlayHeader getInstance() {
		return GamePlayHeader.instance;
	}
}
