/*
 * Animates a board fan and, on a repeating timer, freezes one neighbouring fruit. Awake reads the
 * level difficulty once to fix the timer interval. Update steps a six-frame texture strip, and
 * Freeze only acts while the GameManager reports a ready, idle board. Active, set through
 * SetActive, gates both the animation and the freezing.
 */
using UnityEngine;
using System.Collections.Generic;

public class Fan : MonoBehaviour {

    private GameManager manager;

    public bool Active = true;
    public bool Angry;
	public int column;
    public int row;

    private int frame;

	// Use this for initialization
	void Awake () {
	 manager = GameManager.getInstance();
        // Lower difficulty means a longer wait: difficulty 5 gives 4 seconds and difficulty 1
        // gives 8. Angry fans wait one second more.
        int dif = 4 + (5 - manager.getLevel().getDifficulty());
        if (Angry) dif = 5 + (5 - manager.getLevel().getDifficulty());
        InvokeRepeating("Freeze", dif, dif);
        
    }
	
	// Update is called once per frame
	void Update () {
	    if (Active)
        {
            frame++;
            float n = 1.0f / 6.0f;
            // frame % 6 cycles 0 to 5, so the offset moves one sixth of the texture each frame.
            int posX = Mathf.FloorToInt(frame % (6));

            Vector2 offset = new Vector2(posX * n, 0);
            GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
        }
	
	}


    void Freeze()
    {
        if (manager.GameStatus != GameManager.GameStatusList.Ready || !manager.allowMove || manager.isSwapping) return;

        //get neighbor of fan.. 
        //freeze it
        if (Active)
        {
            List<Fruit> fruits = GameManager.getInstance().getLevel().getNeighborFruits(column, row, false);

            for (int i=0; i< fruits.Count; i++)
            {
                Fruit f = fruits[i];
                // Only the first neighbour that is landed, not a bomb, not locked, not destroyed
                // and on a map cell valued 1 to 5 is frozen, because the break ends the search
                // there.
                if (!f.isBomb() && !f.isLocked() && !f.isDestroyed() && f.isLanded && manager.getLevel().getLevelMapItemAtLocation(f.column, f.row) >= 1 && manager.getLevel().getLevelMapItemAtLocation(f.column, f.row) <= 5)
                {
                    f.Freeze(Angry);
                    break;
                }
                
            }

        }
    }

    public void SetActive(bool active)
    {
        Active = active;
    }
}
