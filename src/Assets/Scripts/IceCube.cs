/*
 * Implements an ice block that freezes neighbouring fruits on a timer and is removed when hit.
 * Start derives the freeze interval from level difficulty, applies the angry material if set, and
 * prepares two inactive, paused destroy effects. Update counts time and calls Freeze once the
 * interval has passed and no ice cube has frozen anything within that interval. Freeze acts only
 * while the game is idle and ready, freezing one eligible neighbour for normal ice or every
 * eligible neighbour for angry ice.
 */
using UnityEngine;
using System.Collections.Generic;

public class IceCube : MonoBehaviour {


    public GameObject DestroyEffectPrefab;
    public GameObject AngryIceDestroyEffect;
    public UVAnimation DestroyEffectAnim;
    public UVAnimation AngryIceDestroyEffectAnim;
    public Material AngryIceMaterial;
    public bool angry = false;
    public int column;
    public int row;
    public GameManager manager;
    /// <summary>
    /// Static, so a freeze by any ice cube delays all the others.
    /// </summary>
    static float LastFreezeTime = 0;
    float counter = 0;
    float freezeTime = 6f;
    void Awake()
    {
        manager = GameManager.getInstance();
    }
    void Start()
    {
        if (angry)
        {
            // Lower difficulty means a longer wait: difficulty 3 gives 9 seconds for angry ice and
            // 8 for normal ice.
            freezeTime = 7 + (5 - manager.getLevel().getDifficulty());
            renderer.material = AngryIceMaterial;
        }
        else
        {
            freezeTime = 6 + (5 - manager.getLevel().getDifficulty());
        }

        Vector3 p = new Vector3(transform.position.x, transform.position.y, 0.8f);
        var effectObject = Instantiate(DestroyEffectPrefab, p, Quaternion.identity) as GameObject;
        effectObject.SetActive(false);
        DestroyEffectAnim = effectObject.GetComponent<UVAnimation>();
        DestroyEffectAnim.Paused = true;

        effectObject = Instantiate(AngryIceDestroyEffect, p, Quaternion.identity) as GameObject;
        effectObject.SetActive(false);
        AngryIceDestroyEffectAnim = effectObject.GetComponent<UVAnimation>();
        AngryIceDestroyEffectAnim.Paused = true;

    }
    void Update()
    {
        counter += Time.deltaTime;
        // The counter is never reset, so after the first interval only LastFreezeTime gates
        // freezing.
        if (counter > freezeTime )
        {
            // With an 8 second interval and a last freeze at time 20, the next freeze waits until
            // fixedTime passes 28.
            if (LastFreezeTime < Time.fixedTime - freezeTime)
            {
                Freeze();
            }
        }
    }

    void Freeze()
    {
        if (manager.GameStatus != GameManager.GameStatusList.Ready || !manager.allowMove || manager.isSwapping) return;
        List<Fruit> neighbors = manager.getLevel().getNeighborFruits(column, row, false);
        for (int i = 0; i < neighbors.Count; i++)
        {
            Fruit f = neighbors[i];
            if (!f.isBomb() && !f.isLocked() && !f.isDestroyed() && f.isLanded)
            {
                // Only fruits whose map code lies between 1 and 5 can be frozen.
                if (manager.getLevel().getLevelMapItemAtLocation(f.column, f.row) >= 1 && manager.getLevel().getLevelMapItemAtLocation(f.column, f.row) <= 5)
                {
                    LastFreezeTime = Time.fixedTime;
                    f.Freeze(angry);
                    // Normal ice stops after one fruit; angry ice keeps going through the list.
                    if(!angry)    
                        break;
                }
            }
        }
    }
    public void onHit()
    {       
        if (angry)
        {
            AngryIceDestroyEffectAnim.Play();
        }
        else
        {
            DestroyEffectAnim.Play();
        }
        // The map cell is cleared before the object is destroyed so the level no longer sees ice
        // here.
        manager.getLevel().setLevelMapItemAtLocation(column, row, (int)LevelMap.MapItemsType.Nothing);
        Achievements.getInstance().OnIceCrash(angry);
        Destroy(this.gameObject);
    }
}
