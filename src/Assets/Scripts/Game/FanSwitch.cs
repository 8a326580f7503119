/*
 * Lets the player toggle switches that drive every fan in the scene. Changing one switch swaps its
 * material and then scans all objects tagged fanSwitch. Every fan tagged fan is then run if any
 * switch is on, so fans stop only when every switch is off. The fan sound follows the same result.
 */
using UnityEngine;

public class FanSwitch : MonoBehaviour {

	private GameManager manager;

    public bool Active = true;
    public int column;
    public int row;

    public Material OnMaterial;
    public Material OffMaterial;

	// Use this for initialization
	void Awake () {
        manager = GameManager.getInstance();	
	}

    public void OnHit()
    {
        Active = !Active;
        setActive(Active);
    }


    public void setActive(bool isActive)
    
    {
        Active = isActive;
        if (Active)
        {
            GetComponent<Renderer>().material = OnMaterial;
        }else{
            GetComponent<Renderer>().material = OffMaterial;
        }
        GameObject[] switches = GameObject.FindGameObjectsWithTag("fanSwitch");
        bool anyOn = false;
        for (int i = 0; i < switches.Length; i ++)
        {
            FanSwitch fs = switches[i].GetComponent<FanSwitch>();
            if (fs.Active)
            {
                anyOn = true;
            }
        }

        //get the fans from the scene
        GameObject[] fans = GameObject.FindGameObjectsWithTag("fan");
        // Every fan receives the same state, so no fan can stay out of step after a switch
        // changes.
        for (int i = 0; i < fans.Length; i++)
        {
            Fan f = fans[i].GetComponent<Fan>();
            f.SetActive(anyOn);
        }

        manager.PlayFanSound(anyOn);
    }
}
