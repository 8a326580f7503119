/*
 * Draws a message box on every GUI pass: the background texture fills a rectangle, and the message
 * sits over it in white, word-wrapped text centred at the top.
 */
using UnityEngine;

public class Alert : MonoBehaviour {
	public  Texture  background;
	public  Font font;
	public string message = "You are not yet ready to play this level, you need to have 300 stars to proceed";
	public Texture Button;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	void OnGUI(){
		// The height also uses Screen.width, so the box is square. On a 1000x600 screen it starts
		// at (200,120) and is 600x600.
		Rect r = new Rect(Screen.width*0.2f,Screen.height*0.2f,Screen.width*0.6f,Screen.width*0.6f);
		GUI.DrawTexture(r,background);
		GUIStyle st =new GUIStyle();
		st.font = font;
		st.alignment = TextAnchor.UpperCenter;
		st.fontSize  = Util.getFontSize(Util.FontSizeMode.Bigger);
		st.normal.textColor = Color.white;
		st.wordWrap =true;
		st.padding = new RectOffset(Mathf.FloorToInt(Screen.width*0.1f),
		                            Mathf.FloorToInt(Screen.width*0.1f),
		                            Mathf.FloorToInt(Screen.width*0.1f),
		                            Mathf.FloorToInt(Screen.width*0.1f));
		GUI.Label(r,message,st);
		
	}
}
