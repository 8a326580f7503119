/*
 * Shows a full-screen no-lives image whose only control, a button near the bottom, plays a click,
 * waits 0.3 seconds, ends the game manager and loads the level map.
 */
using UnityEngine;
using System.Collections;

public class GuiNoLives : MonoBehaviour {

    GameManager manager;
    public Texture Background;

    bool isExitClicked = false;

    public AudioClip ClickSound;

    private void Awake()
    {
        manager = GameManager.getInstance();
    }

    private void OnGUI()
    {
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Background, ScaleMode.StretchToFill, true);

        // The button covers 29–70% of the width and 78–94% of the height; once leaving,
        // isExitClicked ignores further presses.
        if (GUI.Button(new Rect(Screen.width * 0.29f, Screen.height * 0.78f, Screen.width * 0.41f, Screen.height * 0.16f), string.Empty))
        {
            if (!isExitClicked)
            {
                StartCoroutine(this.onExitClick());
            }
        }
    }

    private IEnumerator onExitClick()
    {
        if (isExitClicked)
        {
            yield break;
        }
        isExitClicked = true;
        manager.PlaySound(ClickSound, 1f);
        yield return new WaitForSeconds(0.3f);
        manager.Kill();
        Application.LoadLevel("LevelMap");
    }
}
