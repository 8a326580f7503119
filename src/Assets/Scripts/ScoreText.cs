/*
 * Shows pooled floating sprites on the board. ShowMessage picks a cell from a 4x5 message sheet
 * and centers it over the level grid; ShowScore picks one of ten score cells at a given point.
 * Each picks its cell through the material's texture offset and scale, then runs a coroutine that
 * grows or drifts the quad, fades it, and returns it through PoolManager.CacheScoreText.
 */
using UnityEngine;
using System.Collections;

public class ScoreText : MonoBehaviour {
    private GameManager manager;

    public Material MessagesMaterial;
    public Material ScoresMaterial;

    /// <summary>
    /// Width-to-height ratio that ShowMessageEffect uses to derive the y scale from the x scale.
    /// </summary>
    private float Ratio = 1.0f;

    private void Awake()
    {
        manager = GameManager.getInstance();
    }

    public void ShowMessage(int messageId)
    {
        transform.localScale = new Vector3(1f, 1f, 1f);
        GetComponent<Renderer>().material = MessagesMaterial;

        // Resets alpha, which a previous fade left near zero.
        Color c = GetComponent<Renderer>().material.color; c.a = 1f; GetComponent<Renderer>().material.color = c;

        Ratio = 2.878f;

        int perline = 4;
        int lineCount = 5;

        Vector2 size = new Vector2(1.0f / perline, 1.0f / lineCount);

        // Finds the cell on a 4-column, 5-row sheet counted from the top. Id 6 gives column 2, row
        // 1, offset (0.5, 0.6).
        int column = Mathf.FloorToInt(Mathf.FloorToInt(messageId) % perline);
        int row = Mathf.FloorToInt(Mathf.FloorToInt(messageId) / perline);

        Vector2 offset = new Vector2(column * size.x, 1.0f - size.y - (row * size.y));

        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
        GetComponent<Renderer>().material.SetTextureScale("_MainTex", size);

        float z = 0.32f;

        if (messageId == 7) z = 0.3f;
        if (messageId == 8) z = 0.3f;

        // Centers the message on the board grid; 9 columns and 9 rows give (4, 4).
        transform.position = new Vector3((manager.getLevel().GetColumns() - 1) / 2.0f, (manager.getLevel().GetRows() - 1) / 2.0f, z);

        StartCoroutine(ShowMessageEffect(messageId));
    }

    public void ShowScore(int newScore, float x, float y)
    {

        transform.localScale = new Vector3(1f, 1f, 1f);

        GetComponent<Renderer>().material = ScoresMaterial;

        Color c = GetComponent<Renderer>().material.color; c.a = 1f; GetComponent<Renderer>().material.color = c;

        int perline = 10;
        int lineCount = 1;

        // Maps a score to a cell in steps of 10 points. For example, 50 gives (50-10)/10 = 4,
        // anything under 20 gives 0, and 100 or more clamps to 9.
        int index = Mathf.FloorToInt((newScore - 10) / 10);

        if (index < 0)
            index = 0;

        if (index > 9)
            index = 9;

        Vector2 size = new Vector2(1.0f / perline, 1.0f / lineCount);

        int column = Mathf.FloorToInt(Mathf.FloorToInt(index) % perline);
        int row = Mathf.FloorToInt(Mathf.FloorToInt(index) / perline);

        Vector2 offset = new Vector2(column * size.x, 1.0f - size.y - (row * size.y));

        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
        GetComponent<Renderer>().material.SetTextureScale("_MainTex", size);

        transform.position = new Vector3(x, y, 0.35f);

        StartCoroutine(FadeEffect());
    }

    IEnumerator FadeEffect()
    {

        // Over 40 frames the sprite rises 0.4 units. From frame 21 alpha drops 0.05 per frame, 19
        // times, ending near 0.05.
        for (int i = 0; i < 40; i++)
        {

            transform.position = new Vector3(transform.position.x, transform.position.y + 0.01f, transform.position.z);

            Color c = GetComponent<Renderer>().material.color;
            if (i > 20)
                c.a -= 0.05f;

            GetComponent<Renderer>().material.color = c;
            yield return null;
        }

        // Returns the object to the pool only after the fade ends.
        PoolManager.getInstance().CacheScoreText(this);

        yield return null;
    }

    IEnumerator ShowMessageEffect(int messageId)
    {

        float MaxWidth = manager.getLevel().GetColumns() / 2f;

        if (messageId >= 7)
        {
            MaxWidth += 1;
        }

        
        // Starting from scale 1, widens by MaxWidth/15 per frame for 15 frames, keeping height =
        // width / Ratio. With 8 columns MaxWidth is 4, ending about 5 wide and 1.74 high.
        for( int i=0; i< 15; i++ )
        {
        	transform.localScale += new Vector3(MaxWidth/15,0,0);
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.x / Ratio, transform.localScale.z);
            yield return null;
        }

        // Messages 7 and 8 hold for 0.7 s and ids above 8 for 1.5 s; lower ids start fading at
        // once.
        if (messageId == 7 || messageId == 8)
        {
            yield return new WaitForSeconds(0.7f);
        }


        if (messageId > 8)
        {
            yield return new WaitForSeconds(1.5f);
        }

        // Same 40-frame fade as FadeEffect, but it drifts only 0.08 units.
        for (int i = 0; i < 40; i++)
        {

            transform.position = new Vector3(transform.position.x, transform.position.y + 0.002f, transform.position.z);

            Color c = GetComponent<Renderer>().material.color;
            if (i > 20)
                c.a -= 0.05f;

            GetComponent<Renderer>().material.color = c;
            
            yield return null;
        }

        PoolManager.getInstance().CacheScoreText(this);

        yield return null;
    }
}
