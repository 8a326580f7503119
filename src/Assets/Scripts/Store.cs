/*
 * Handles in-app purchases through Unibill as a persistent singleton. Load must be called before
 * buying: it subscribes the result handlers and starts Unibiller, after which onBillerReady sets
 * the static IsReady. Purchase starts a transaction only when IsReady and IsActive are both true.
 * onPurchased grants rubies or unlocks an island, adds a price to TotalPurchases, saves, may
 * remove ads, refreshes any open shop and logs the purchase through SocialConnect.
 */
using UnityEngine;
public class Store : MonoBehaviour {
	

	#region Singleton code
	
	private static Store instance;
	
	#endregion


	//use this bool to know if plugin is ready
	public static bool IsReady;
	//if load is called then first time OnBillerReady or some other function will be called
	public bool IsInitCalled = false;
	

	public bool IsActive = true;

	#region Init Singleton
	void Awake(){
		
		if(instance == null){
			instance = this;
			DontDestroyOnLoad(this);
		}
	}
	#endregion
	public void Load(){
		if(IsInitCalled == false){
			// Without the inventory resource, the object is disabled and IsInitCalled stays false,
			// so a later Load repeats this check.
			if(Resources.Load("unibillInventory.json") == null){
				Debug.LogError("You must define your purchasable inventory within the inventory editor!");
				this.gameObject.SetActive(false);
				return;
			}
			Unibiller.onBillerReady += onBillerReady;
			Unibiller.onTransactionsRestored += onTransactionsRestored;
			Unibiller.onPurchaseCancelled += onCancelled;
			Unibiller.onPurchaseFailed += onFailed;
			Unibiller.onPurchaseComplete += onPurchased;
			
			// go go go!
			Unibiller.Initialise();	
			IsInitCalled = true;
		}
	}
	
	private void onBillerReady(UnibillState state)
	{
		Debug.Log("Unibill: " + state);
		// Any state other than SUCCESS leaves purchases blocked.
		if(state == UnibillState.SUCCESS){
			IsReady = true;
		}
		else {
			IsReady = false;
		}
	}
	
	public void Purchase(string itemId)
	{
		//rubies
		if(IsReady){
			if(IsActive){
			Unibiller.initiatePurchase(itemId, string.Empty);
			}

		}
	}
	private void onTransactionsRestored(bool success)
	{
		Debug.Log("Transactions restored.");
	}
	
	private void onPurchased(PurchasableItem item){
		//you can award the player here or do whatever you want
		
		float amount = 0.99f;
		// The starting amount of 0.99 covers the 10-ruby item and any id not raised below,
		// including both island unlocks.
		if(item.Id=="com.fruitbump.10rubyitem"){
			LevelFactory.RubyCount+=10;
		}
		if(item.Id=="com.fruitbump.30rubyitem"){
			LevelFactory.RubyCount+=30;
			amount = 1.99f;
		}
		if(item.Id=="com.fruitbump.50rubyitem"){
			LevelFactory.RubyCount+=50;
			amount = 2.99f;
		}
		if(item.Id=="com.fruitbump.100rubyitem"){
			// Example: the 100-ruby item adds 100 rubies and adds 4.99 to TotalPurchases.
			LevelFactory.RubyCount+=100;
			amount = 4.99f;
		}
		if(item.Id=="com.fruitbump.250rubyitem"){
			LevelFactory.RubyCount+=250;
			amount = 9.99f;
		}
		if(item.Id=="com.fruitbump.500rubyitem"){
			LevelFactory.RubyCount+=500;
			amount = 14.99f;
		}
		//ghost island unlock 
		if(item.Id=="com.fruitbump.ghostunlock") {
			LevelFactory.IsGhostTownLocked = false;         
			// Expects the level map GUI object to be in the scene, so its locks can refresh.
			GameObject.Find("levelMapGUIManager").GetComponent<LevelMapGui>().OnPurchase();
		}
		//com.fruitbump.oceanunlock
		if(item.Id=="com.fruitbump.oceanunlock") {
			LevelFactory.IsBlueOceanLocked = false;
			GameObject.Find("levelMapGUIManager").GetComponent<LevelMapGui>().OnPurchase();
		}
		LevelFactory.TotalPurchases+=amount;
		LevelFactory.SaveData();
		#region Ad Updates
		// When this flag is on, any completed purchase removes ads, saved as RemoveAds so it lasts
		// past a restart.
		if(LevelFactory.AllowRemoveAds){
			
			PlayerPrefs.SetString("RemoveAds","yes");
			PlayerPrefs.Save();
			if(Elreno.Adrotator.MyAdRotator.current!=null){
				Elreno.Adrotator.MyAdRotator.current.RemoveAds();
			}
		}
		#endregion
		
		GameObject shopOb = GameObject.FindGameObjectWithTag("shop");
		// The shop is refreshed only if an object tagged shop with a Shop component is present.
		if(shopOb) {
			Shop shop = shopOb.GetComponent<Shop>();
			
			if(shop) {
				shop.OnPurchaseComplete();
			}
		}	
		SocialConnect.getInstance().OnPurchase(amount,item.name);
	}
	private void onCancelled(PurchasableItem item){
		Debug.Log("Purchase cancelled: " + item.Id);
		
		
	}
	
	private void onFailed(PurchasableItem item){
		Debug.Log("Purchase failed: " + item.Id);
	}
	
	public static Store getInstance() {
		if(instance ==null){
			instance = new Store();
		}
		return instance;
	}
}
