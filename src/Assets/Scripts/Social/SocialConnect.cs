/*
 * Wraps the Facebook SDK as a singleton that persists across scenes, and reports progress to a
 * leaderboard server. FB.Init callbacks set IsReady, which gates IsLoggedIn and, through it, the
 * user id, token, score posts and purchase logging. Login asks for read permissions first, and
 * CheckPublishPermission then asks for publish_actions. Permission checks set _hasWriteAccess when
 * the grant is found. Scores and stats go out as WWW form posts in coroutines, each signed with an
 * MD5 of colon-joined fields and hashKey. Graph API calls post scores, Open Graph completions,
 * feeds and invites.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Facebook;
public class SocialConnect : MonoBehaviour {
	#region Singleton code

	private static SocialConnect instance;

	#endregion

	#region Facebook Token Variables
	private bool IsReady = false;
	private bool _hasWriteAccess = false;
	#endregion	
	public bool ShowHighScoresAfterLogin = false;

	string LeaderBoardURL = "https://www.fruitgame.example/fruitbump/server/leaderboards.php";

	string StatsURL = "http://www.fruitgame.example/fruitbump/server/stats.php";

	private string FeedLink = "https://www.fruitgame.example/fb/fruitbump/";
	private string FeedPicture = "https://www.fruitgame.example/fruitbump/images/icon.png";
	private string hashKey = "YOUR_HASH_KEY";
	int leaderboardId = 1;
	
	Dictionary<string, object> appEventParams = new Dictionary<string, object>();
	#region Init Singleton
	void Awake(){
		
		// Only the first instance becomes the singleton and survives scene loads.
		if(instance == null){
			DontDestroyOnLoad(this);
			instance = this;
		}
		// The platform tag sent with app events is android, unless the player is iPhone or an
		// Android build flagged IsForAmazon or IsForSamsung.
		appEventParams["platform"]="android";
		
		if(Application.platform ==RuntimePlatform.IPhonePlayer) {
			appEventParams["platform"]="iphone";
		}
		else if(Application.platform == RuntimePlatform.Android){
			if(LevelFactory.IsForAmazon){
				appEventParams["platform"]="amazon";
			}
			else if(LevelFactory.IsForSamsung) {
				appEventParams["platform"]="samsung";
			}
			
		}	
	}

	public void OnGameDataLoaded(){
		// FirstInit is read before the flag is written, so only the first call ever made sees yes.
		bool FirstInit = false;
		if( PlayerPrefs.GetString("FacebookFirstInit","yes")=="yes"){
			FirstInit = true;
		}
		PlayerPrefs.SetString("FacebookFirstInit","no");
		PlayerPrefs.Save();
		if(!FB.IsInitialized) {
			// Initialises automatically only on iPhone, on the first run, or after an earlier Init
			// completed. Other Android runs wait for FBConnect.
			if( PlayerPrefs.GetString("Facebook-Init","no")=="yes" ||
			   		Application.platform == RuntimePlatform.IPhonePlayer ||
			   		FirstInit ){
				FB.Init(delegate() {
					IsReady = true;
					CheckWriteAccess();
					CallFBPublishInstall();
					PlayerPrefs.SetString("Facebook-Init","yes");
					PlayerPrefs.Save();
				}, OnHideUnity);
			}
		}
	}
	void CheckWriteAccess(){
		if(IsReady){
			FB.API("/v2.2/me/permissions",HttpMethod.GET, delegate(FBResult result){
				if( result.Error == String.Empty) {
					// Removing the quotes turns the JSON entry for a granted publish permission
					// into publish_actions,status:granted, which the substring test finds. Nothing
					// here ever clears the flag.
					string temp =result.Text.Replace("\"",string.Empty);
					if(temp.Contains("publish_actions,status:granted")){
						_hasWriteAccess = true;
					}
				}
			});
		}
	}
	void CheckPublishPermission(FBResult result){
		if(FB.IsLoggedIn) {
			FB.API("/v2.2/me/permissions",HttpMethod.GET, delegate(FBResult permResult){
				string temp =permResult.Text.Replace("\"",string.Empty);
				if(temp.Contains("publish_actions,status:granted")){
					_hasWriteAccess = true;
				}
				else{
					// Publish permission is requested in a second login, and its result is checked
					// again by CheckWriteAccess.
					FB.Login("publish_actions",delegate(FBResult loginRes){
						CheckWriteAccess();
					});
				}
				// Runs whether or not publish permission was granted, once for each time the flag
				// is set.
				if(ShowHighScoresAfterLogin){
					ShowHighScoresAfterLogin = false;
					MenuGui.getInstance().ShowLeaderboard();
				}
			});	
		}
	}
	
	public void FBConnect() {
		
		if(FB.IsInitialized) {
			if(!FB.IsLoggedIn) {
				FB.Login("public_profile,user_friends,email",CheckPublishPermission);
			}
		}
		else {
			FB.Init(delegate() {
				IsReady = true;
				FB.Login("public_profile,user_friends,email",CheckPublishPermission);
			},OnHideUnity);
		}
	}
	public bool IsLoggedIn(){
		if(IsReady){
			return FB.IsLoggedIn;
		}
		else{
			return false;
		}
	}
	public bool HasWriteAccess(){
		return _hasWriteAccess;
	}
	public string getUserId(){
		if(IsLoggedIn()){
			return FB.UserId;
		}
		else {
			return string.Empty;
		}
	}
	public string GetAccessToken(){
		if(IsLoggedIn()){
			return FB.AccessToken;
		}
		else {
			return string.Empty;
		}
	}
	void CallFBPublishInstall() {
		if(FB.IsInitialized) {
			FB.ActivateApp();
		}
	}
	/// <summary>
	/// Stops game time while the SDK's UI hides the game, and resumes it when the game is shown
	/// again.
	/// </summary>
	void OnHideUnity(bool isGameShown) {
		if(!isGameShown ) {
			Time.timeScale = 0;
		}
		else {
			Time.timeScale = 1;
		}
	}
	public void SubmitScore(int levelScore, int levelStars, int levelNumber){
		if(IsLoggedIn()){
			StartCoroutine(PostScore(levelScore, levelStars, levelNumber));
		}
	}
	IEnumerator PostScore(int levelScore, int levelStars, int levelNumber) {
		int score = LevelFactory.getTotalScore();
		string myAccessToken= FB.AccessToken;
		// The Graph score is the total star count, posted only if publish permission is granted.
		// The server post below runs either way.
		FB.API("/v2.2/me/permissions",HttpMethod.GET, delegate(FBResult permResult){
			string temp =permResult.Text.Replace("\"",string.Empty);
			if(temp.Contains("publish_actions,status:granted")){
				Debug.Log("Facebook posting score:" + LevelFactory.getTotalStars().ToString());
				var query = new Dictionary<string, string>();
				query["score"]=LevelFactory.getTotalStars().ToString();
				FB.API("/v2.2/me/scores",HttpMethod.POST,Callback,query);
			}
		});

		// The signature input joins token, total score, leaderboard id and hashKey with colons.
		// For example, token abc, score 1200 and id 1 give abc:1200:1: followed by the key.
		string hash = Util.MD5(myAccessToken + ":" + score +  ":" + leaderboardId + ":"  + hashKey);
		 
		WWWForm form = new WWWForm();
		form.AddField("token", myAccessToken);
		form.AddField("score", score);
        form.AddField("stars", LevelFactory.getTotalStars());
        form.AddField("level", LevelFactory.lastUnlockedLevel -1);
        form.AddField("levelScore", levelScore);
        form.AddField("levelStars", levelStars);
        form.AddField("levelNumber", levelNumber);
		
		form.AddField("achievements",Achievements.getInstance().GetAchivementCount());

		form.AddField("hash", hash);
		form.AddField("random", Elreno.Adrotator.AdRotatorConfig.current.randomId);
        
		// Saves to leaderboard leaderboardId. The response is only awaited and disposed, never
		// read.
		WWW highscore =  new WWW(LeaderBoardURL + "?lb=" + leaderboardId + "&ac=save", form);
		yield return highscore;
		highscore.Dispose();
		yield return null;
	}
	public  void LevelCompleteAction(int level){
		if(IsLoggedIn()){
			FB.API("/v2.2/me/permissions",HttpMethod.GET, delegate(FBResult permResult){
				string temp =permResult.Text.Replace("\"",string.Empty);
				if(temp.Contains("publish_actions,status:granted")){
				    var query = new Dictionary<string, string>();
					query["level"]="https://www.fruitgame.example/fruitbump/opengraph/levels.php?level="+level;
					// Posts an Open Graph complete action whose level object address carries the
					// level number.
					FB.API("/v2.2/me/fruitbump:complete?",HttpMethod.POST,Callback,query);
				}
			});	
		}
	}
	public void LevelCompleteShare(int level, int stars, int score){
			string name = "I just completed Level "+ level +" in Fruit Bump!";
			string caption = "I have passed Level " + level +" with " + stars + " stars and " + score +" points.";

			string description = "Click on the post to download and play Fruit Bump with me.";
			
				Dictionary<string, string[]> properties = null;
				// When not logged in this only starts a connect, so the share must be triggered
				// again after login.
				if(!IsLoggedIn()) {
					FBConnect();
				}
				else {
				FB.Feed(
					toId: "",
					link: FeedLink,
					linkName: name,
					linkCaption: caption,
					linkDescription: description,
					picture: FeedPicture,
				    properties: properties
				);
				}
	}
	public  void InviteFriends(){
		if(IsLoggedIn()) {
			// Caps the request dialog at 5 recipients. Callers who are not logged in get FBConnect
			// instead.
			FB.AppRequest(
				message: "Come Play Fruit Bump with me!",
				maxRecipients: 5,
				title: "Invite Friends",
				callback: Callback
			);
		}
		else {
			FBConnect();
		}
	}

	
	void Callback(FBResult response){
		Debug.Log("Facebook callback: " + response.Text + ":" + response.Error);
	}
	
	public void SubmitStats(int level, int score, int stars, bool result, int seconds, int moves){
		StartCoroutine(PostStats(level, score, stars, result, seconds,moves));
	}
	IEnumerator PostStats(int level, int score, int stars, bool result, int seconds, int moves) {
		// Unlike PostScore, the hash leaves out the token, and this post does not need a login:
		// level:score:leaderboardId:hashKey.
		string hash = Util.MD5(level + ":" + score +  ":" + leaderboardId + ":"  + hashKey);
		
		WWWForm form = new WWWForm();
		form.AddField("hash", hash);
		form.AddField("lb", leaderboardId);
		form.AddField("stars", stars);
		form.AddField("level", level);
		form.AddField("score", score);
		form.AddField("seconds", seconds);
		form.AddField("moves", moves);
		form.AddField("mode","1");
		form.AddField("version", LevelFactory.version);
		form.AddField("random", Elreno.Adrotator.AdRotatorConfig.current.randomId);
		if(result)
			form.AddField("result", "1");
		else
			form.AddField("result", "0");
		
		// The platform names here differ from those in appEventParams, and anything unmatched is
		// reported as Editor.
		if(Application.platform == RuntimePlatform.IPhonePlayer) {
			form.AddField("platform", "iOS");
		}
		else if(Application.platform == RuntimePlatform.WP8Player){
			form.AddField("platform", "WP8");
		}
		else if(Application.platform == RuntimePlatform.Android) {
			if(LevelFactory.IsForAmazon){
				form.AddField("platform","Amazon");
			}
			else if(LevelFactory.IsForSamsung){
				form.AddField("platform","Samsung");
			}
			else {
				form.AddField("platform","Android");
			}
		}
		else {
			form.AddField("platform","Editor");
		}
 
		WWW highscore =  new WWW(StatsURL,form);
		yield return highscore;
		highscore.Dispose();
		yield return null;
	}
	
	void DeepLinkCallback(FBResult response){
		if(response.Text != null){
			Debug.Log(response.Text);
		}
	}
	private void GetRequests(){
		FB.GetDeepLink(DeepLinkCallback);
	}
	
	public void OnPurchase(float amount, string itemName){
		// Logs only after Init has completed, and the currency is always USD.
		if(IsReady){
			Dictionary<string, object> myEventparam = appEventParams;
			myEventparam["item"] = itemName;
			FB.AppEvents.LogPurchase (
				logPrice: amount,
				currency: "USD",
				parameters: myEventparam
			);
		}
	}
	public void Logout(){
		if(IsLoggedIn()){
			FB.Logout();
		}
	}
	public static SocialConnect getInstance(){
		// Adding the component runs Awake, which registers it as instance and keeps it across
		// scene loads.
		if(instance == null){
			instance = new GameObject("SocialConnect").AddComponent<SocialConnect>();
		}
		return instance;
	}
	#endregion
}
