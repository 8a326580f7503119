// The host's scenes: Unity loads LevelMenu, Chapters, LevelMap and LevelGame from scene files, which the
// source does not include, so the host builds them in code. The engine stand-in calls
// Build from Application.LoadLevel; as when Unity loads a scene file, the scripts' fields are set here and
// their Awake runs once the whole scene is built.
using System;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// An unknown name builds nothing and only prints the load-failure message.
	/// </summary>
	public static void Build(string name)
	{
		EngineHost.Print("scene " + name);
		switch (name)
		{
			case "LevelMenu": LevelMenu(); break;
			case "Chapters": Chapters(); break;
			case "LevelMap": LevelMap(); break;
			case "LevelGame": LevelGame(); break;
			default: EngineHost.Print("log Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings."); break;
		}
	}

	static void LevelMenu()
	{
		// Framed for MainMenuAnimation: fruit falls from y 18 to -20, clouds cross from x -15 to 20.
		MainCamera(new Vector3(0f, 0f, -10f), 16f);

		// The kept singletons (DontDestroyOnLoad in their Awake), made before MenuGui, whose Awake uses them.
		Prefabs.Done(Object("Loading", typeof(Loading)));
		Prefabs.Done(Object("Achievements", typeof(Achievements)));
		Prefabs.Done(Object("SocialConnect", typeof(SocialConnect)));
		Prefabs.Done(Object("Store", typeof(Store)));

		GameObject menu = Object("MenuGui");
		Prefabs.Audio(menu, "MenuMusic");
		// Awake runs only after the whole scene is built, so fields set after AddComponent are in
		// place before it.
		menu.AddComponent<MenuGui>().RateUsPrefab = Prefabs.Get("RateUs");
		Prefabs.Done(menu);

		MainMenuAnimation anim = Object("MainMenuAnimation").AddComponent<MainMenuAnimation>();
		anim.FruitPrefab = Prefabs.Get("MenuFruit");
		anim.CloudPrefab = Prefabs.Get("MenuCloud");
	}

	static void Chapters()
	{
		MainCamera(new Vector3(0f, 0f, -10f), 5f);
		GameObject chapters = Object("Chapters");
		Prefabs.Audio(chapters, "ChaptersMusic");
		chapters.AddComponent<Chapters>();
		Prefabs.Done(chapters);
	}

	static void LevelMap()
	{
		// LevelMapMove moves the main camera through its CharacterController (arrow keys, drags). Both it
		// and LevelMapGui leave on the back key; the camera is made first, so LevelMapGui's later LoadLevel
		// (Chapters) is the one that counts. The camera is above the map: a drag step is scaled by its height.
		GameObject camera = MainCamera(new Vector3(0f, 10f, 0f), 5f);
		camera.AddComponent<CharacterController>();
		camera.AddComponent<LevelMapMove>();
		Prefabs.Done(camera);

		// Store finds the level map by this name after a chapter is bought.
		GameObject map = Object("levelMapGUIManager");
		Prefabs.Audio(map, "LevelMapMusic");
		map.AddComponent<LevelMapGui>();
		Prefabs.Done(map);
	}

	static void LevelGame()
	{
		MainCamera(new Vector3(4f, 4f, 0f), 7f);   // GameManager fits it to the board

		GameObject background = Object("Background");
		background.AddComponent<GUITexture>();
		Prefabs.Done(background);

		// GameManager with its three AudioSources ([0] music, [1] heartbeat, [2] fan) and the PoolManager.
		GameObject controller = Object("GameManager", "GameController");
		// Each Audio call adds one AudioSource. Keep these three in this order so the indices stay
		// music, heartbeat, fan.
		Prefabs.Audio(controller, "GameMusic");
		Prefabs.Audio(controller, "HeartBeat").loop = true;
		Prefabs.Audio(controller, "FanNoise").loop = true;
		GameManager manager = controller.AddComponent<GameManager>();
		manager.Background = background;
		manager.cellBackground = Prefabs.Get("cellBackground");
		manager.fruits = Prefabs.Fruits;
		manager.pumpkinPrefab = Prefabs.Get("Pumpkin");
		manager.WebPrefab = Prefabs.Get("Web");
		PoolManager pool = controller.AddComponent<PoolManager>();
		pool.FruitPrefabs = Prefabs.Fruits;
		pool.PopEffectsPrefab = Prefabs.PopEffects;
		// Effect is cached by name, so FruitTagMaterial is added only the first time each of these
		// names is built.
		pool.GlassExplosionEffectPrefab = Prefabs.Effect("GlassExplosionEffect", false, typeof(FruitTagMaterial));
		pool.JugExplosionEffectPrefab = Prefabs.Effect("JugExplosionEffect", false, typeof(FruitTagMaterial));
		pool.ScoreTextPrefab = Prefabs.Get("ScoreText");
		Prefabs.Done(controller);

		// BackgroundAnimations only uses the bubble prefab in chapter 3.
		Object("BackgroundAnimations").AddComponent<BackgroundAnimations>().BubblePrefab = Prefabs.Get("Bubble");

		GameObject headerObject = Object("GamePlayHeader");
		// "GamePlayHeader" matches none of Art.Texture's rules and gets 256 x 256. The 480 x 138
		// size is only for a field named GamePlayHeaderTexture.
		headerObject.AddComponent<MeshRenderer>().material = Art.Material("GamePlayHeader");
		GamePlayHeader header = headerObject.AddComponent<GamePlayHeader>();
		header.ScoreTextPrefab = Prefabs.Get("HeaderText");
		header.RubyTextPrefab = Prefabs.Get("RubyText");
		header.MovesPrefab = Prefabs.Get("MovesIcon");
		header.ClockPrefab = Prefabs.Get("ClockIcon");
	}

	// An orthographic camera tagged MainCamera, looking along +z.
	static GameObject MainCamera(Vector3 position, float size)
	{
		// Tagged MainCamera so Camera.main finds it.
		GameObject go = Object("Main Camera", "MainCamera");
		Camera camera = go.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = size;
		go.transform.position = position;
		return go;
	}

	static GameObject Object(string name, params Type[] scripts) { return Object(name, "Untagged", scripts); }
	static GameObject Object(string name, string tag, params Type[] scripts)
	{
		GameObject go = new GameObject(name) { tag = tag };
		foreach (Type t in scripts) go.AddComponent(t);
		return go;
	}
}
