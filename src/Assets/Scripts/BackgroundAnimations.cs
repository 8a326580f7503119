/*
 * Keeps a pool of sixty bubble objects, created only when the current chapter is 3, and releases
 * one every half second. Each bubble rises until it hands itself back through CacheBubble, so the
 * same objects are reused rather than new ones created.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackgroundAnimations : MonoBehaviour
{
	public static BackgroundAnimations instance;
	public GameObject BubblePrefab;
	private static List<Bubble> bubbles;

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	private void Start()
	{
		if (LevelFactory.CurrentChapter == 3)
		{
			bubbles = new List<Bubble>();
			for (int i = 0; i < 60; i++)
			{
				GameObject bubbleObject = (GameObject)Instantiate(BubblePrefab, new Vector3(0f, 0f, 1.5f), Quaternion.identity);
				CacheBubble(bubbleObject.GetComponent<Bubble>());
			}
			InvokeRepeating("CreateBubble", 0.5f, 0.5f);
		}
	}

	public void CacheBubble(Bubble bubble)
	{
		bubble.gameObject.SetActive(false);
		bubbles.Add(bubble);
	}

	private void CreateBubble()
	{
		if (bubbles.Count > 0)
		{
			Bubble bubble = bubbles[0];
			// Taking from the front reuses bubbles in the order they were returned.
			bubbles.RemoveAt(0);
			bubble.init();
			bubble.gameObject.SetActive(true);
		}
	}

	public static BackgroundAnimations getInstance()
	{
		return instance;
	}
}
