// The host's prefabs: in Unity these are prefab assets made in the editor, which the source does not
// include, so the host builds them in code (scripts, tags, renderers, colliders, the
// prefab fields), registers those the code loads by path for Resources.Load (`Prefabs/...`, `Sprites/...`)
// and keeps the others for the scene builder (Scenes.cs) to wire into fields. Art fields get blank
// placeholders (Art, below).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Prefabs
{
	// The fruit tags, in the order PoolManager, Bomb and the coloured boxes use them.
	public static readonly string[] Colours = { "blue", "green", "red", "orange", "white", "yellow" };

	/// <summary>
	/// made holds every prefab by key; effects caches the shared effect prefabs by name, so each
	/// effect name is built only once.
	/// </summary>
	static readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
	static readonly Dictionary<string, GameObject> effects = new Dictionary<string, GameObject>();

	// A prefab by its path (`Sprites/IceCube`) or, for those only wired into fields, its name (`cellBackground`).
	public static GameObject Get(string key) { return made[key]; }

	/// <summary>
	/// Both arrays follow Colours, so index i of Fruits and of PopEffects is the same colour. Each
	/// read builds a new array.
	/// </summary>
	public static GameObject[] Fruits { get { return Array.ConvertAll(Colours, c => Get("Fruit-" + c)); } }
	public static GameObject[] PopEffects { get { return Array.ConvertAll(Colours, c => Get("PopEffect-" + c)); } }

	public static void Register()
	{
		// Clearing both tables lets a second Register build fresh prefabs. Without it, Effect
		// would hand back the effect prefabs from the earlier run.
		made.Clear();
		effects.Clear();

		// Things wired into fields that other prefabs need first.
		Done(Make("cellBackground", "cellBackground"));
		Done(Make("TimeBonus", "Untagged")).transform.localScale = new Vector3(0.4f, 0.4f, 1f);
		Done(Make("WebNest", "Untagged"));
		foreach (string c in Colours)
		{
			// Built with Make, not Effect, so these stay out of the effects cache. They must exist
			// before the fruits, because Fruit looks them up as "PopEffect-" plus the tag.
			GameObject pop = Make("PopEffect-" + c, "Effect", typeof(UVAnimation));
			pop.GetComponent<UVAnimation>().loop = false;
			Done(pop);
		}
		Done(Make("ScoreText", "Untagged", typeof(ScoreText)));
		Done(Make("Pumpkin", "brick", typeof(Pumpkin)));
		Done(Make("Web", "glass", typeof(Web)));
		Done(Make("RateUs", "Untagged", false, typeof(RateUs)));
		Done(Make("RemoveAds", "Untagged", false, typeof(RemoveAds)));

		// Screens loaded by path.
		Done(Make("Prefabs/Objectives", "Objectives", false, typeof(GuiObjectives)));
		Done(Make("Prefabs/Hints", "Objectives", false, typeof(GuiHints)));
		Done(Make("Prefabs/Shop", "shop", false, typeof(Shop)));
		Done(Make("Prefabs/MissionFailed", "Untagged", false, typeof(GuiMissionFailed)));
		Done(Make("Prefabs/Pause", "Untagged", false, typeof(GuiPause)));
		Done(Make("Prefabs/Settings", "Settings", false, typeof(GuiSettings)));
		Done(Make("Prefabs/Leaderboard", "Untagged", false, typeof(Leaderboard)));
		Done(Make("Prefabs/Achivements", "Untagged", false, typeof(GuiAchivements)));
		// Get throws for a key not yet made, so RateUs and RemoveAds must be registered above
		// this.
		GameObject complete = Make("Prefabs/LevelComplete", "Untagged", false, typeof(GuiLevelComplete));
		Audio(complete, "LevelCompleteMusic");
		complete.GetComponent<GuiLevelComplete>().RateUsPrefab = Get("RateUs");
		complete.GetComponent<GuiLevelComplete>().RemoveAdsPrefab = Get("RemoveAds");
		Done(complete);

		// Board pieces loaded by path (GameManager sets their column and row). A BrickHelper lets a match
		// next to the piece hit it (GameManager.onFruitHit): given to the blockers whose hit needs no juice or jug.
		Done(Make("Sprites/IceCube", "ice", typeof(IceCube), typeof(BrickHelper)));
		Done(Make("Sprites/Coral", "brick", typeof(Coral), typeof(BrickHelper)));
		Done(Make("Sprites/Clam", "brick", typeof(Clam)));
		Done(Make("Sprites/MysteryCrate", "brick", typeof(MysteryCrate), typeof(BrickHelper)));
		Done(Make("Sprites/Crab", "Untagged", typeof(Crab)));
		for (int i = 1; i <= 3; i++) Done(Make("Sprites/Fish" + i, "fish", typeof(Fish)));
		Done(Make("Sprites/Fan", "fan", typeof(Fan)));
		Done(Make("Sprites/FanSwitch", "fanSwitch", typeof(FanSwitch), typeof(BrickHelper)));
		Done(Make("Sprites/AngryWall", "brick", typeof(AngryWall), typeof(BrickHelper)));
		Done(Make("Sprites/AngryStone", "brick", typeof(AngryStone), typeof(BrickHelper)));
		Done(Make("Sprites/SeaShell", "brick", typeof(SeaShell), typeof(BrickHelper)));
		Done(Make("Sprites/Glass", "glass", typeof(Glass)));
		Done(Make("Sprites/Puzzle", "puzzle", typeof(Puzzle), typeof(BrickHelper)));
		foreach (string name in new[] { "Crate", "Wall", "ChainedWall", "LockedWall" })
			Done(Make("Sprites/" + name, "brick", typeof(Brick), typeof(BrickHelper)));
		foreach (string c in Colours)
		{
			// "blue" gives "Sprites/BlueBox"; the Brick's color keeps the lowercase tag.
			GameObject box = Make("Sprites/" + char.ToUpper(c[0]) + c.Substring(1) + "Box", "brick", typeof(Brick), typeof(BrickHelper));
			box.GetComponent<Brick>().color = c;
			Done(box);
		}

		// Needs Sprites/Coral already made.
		GameObject star = Make("Sprites/StarFish", "brick", typeof(StarFish));
		star.GetComponent<StarFish>().CoralPrefab = Get("Sprites/Coral");
		Done(star);
		GameObject horse = Make("Sprites/SeaHorse", "Untagged", typeof(SeaHorse));
		horse.GetComponent<SeaHorse>().Bubble = Effect("BubbleEffect");
		// The prefab points at itself, so this is set after Make and before Done.
		horse.GetComponent<SeaHorse>().SeaHorsePrefab = horse;
		Done(horse);
		Done(Make("Sprites/PuffFish", "Untagged", typeof(PuffFish)));

		Done(Make("Sprites/Ghost", "Untagged", typeof(Ghost)));
		GameObject blackGhost = Make("Sprites/BlackGhost", "Untagged", typeof(BlackGhost));
		blackGhost.GetComponent<BlackGhost>().PumpkinPrefab = Get("Pumpkin");
		blackGhost.GetComponent<BlackGhost>().GhostPrefab = Get("Sprites/Ghost");
		Done(blackGhost);
		GameObject witch = Make("Sprites/Witch", "Untagged", typeof(Witch));
		witch.GetComponent<Witch>().AngryWallPrefab = Get("Sprites/AngryWall");
		witch.GetComponent<Witch>().AngryStoneWallPrefab = Get("Sprites/AngryStone");
		Done(witch);
		foreach (string name in new[] { "Spider", "RedSpider" })
		{
			GameObject spider = Make("Sprites/" + name, "brick", typeof(Spider));
			spider.GetComponent<Spider>().WebNestPrefab = Get("WebNest");
			spider.GetComponent<Spider>().WebPrefab = Get("Web");
			Done(spider);
		}
		GameObject tarantula = Make("Sprites/Tarantula", "brick", typeof(Tarantula));
		// Takes the plain Spider from the first loop pass, not RedSpider.
		tarantula.GetComponent<Tarantula>().SpiderPrefab = Get("Sprites/Spider");
		tarantula.GetComponent<Tarantula>().WebPrefab = Get("Web");
		Done(tarantula);

		// Fruits: the six colours (wired into GameManager and PoolManager), and those loaded by path.
		foreach (string c in Colours) Done(Fruit("Fruit-" + c, c));
		Done(Fruit("Sprites/Cherries", "Cherries"));
		// Done returns its argument, so IsVegetable is set on the registered prefab, after
		// Art.Fill.
		Done(Fruit("Sprites/Pepper", "vegetable")).GetComponent<Fruit>().IsVegetable = true;
		GameObject bomb = Fruit("Sprites/Bomb", "Untagged", typeof(Bomb));
		bomb.GetComponent<Fruit>().bombRef = bomb.GetComponent<Bomb>();
		Done(bomb);

		// The main menu's falling fruit and clouds, chapter 3's bubbles, the game header's pieces.
		Done(Make("MenuFruit", "Untagged", typeof(MenuFruit)));
		Done(Make("MenuCloud", "Untagged", typeof(MenuCloud)));
		Done(Make("Bubble", "Untagged", typeof(Bubble)));
		Done(Make("HeaderText", "Untagged", typeof(TextMesh)));
		Done(Make("RubyText", "Untagged", typeof(TextMesh)));
		Done(Make("MovesIcon", "Untagged"));
		Done(Make("ClockIcon", "Untagged"));
	}

	// A fruit: Fruit, a collider (Physics.Raycast finds it under the mouse), a renderer, its tag; its
	// effects (hit, select, lightening), pop effect, time bonus and what it turns into (ice, coral).
	static GameObject Fruit(string key, string tag, params Type[] more)
	{
		GameObject go = Make(key, tag, typeof(Fruit));
		go.AddComponent<BoxCollider>();
		foreach (Type t in more) go.AddComponent(t);
		go.transform.localScale = new Vector3(1.05f, 1.05f, 1.05f);
		Fruit fruit = go.GetComponent<Fruit>();
		// Only the selection effect loops; effects with the same name are shared by every fruit.
		fruit.effects = new[] { Effect("HitEffect"), Effect("SelectEffect", true), Effect("LighteningEffect") };
		// Colour tags get their own colour's pop effect. Cherries, vegetable and Untagged all
		// share one "PopEffect".
		fruit.popEffect = Array.IndexOf(Colours, tag) >= 0 ? Get("PopEffect-" + tag) : Effect("PopEffect");
		fruit.timeBonusPrefab = Get("TimeBonus");
		fruit.IceCubePrefab = Get("Sprites/IceCube");
		fruit.CoralPrefab = Get("Sprites/Coral");
		return go;
	}

	// A one-shot animated effect (UVAnimation), tagged Effect, shared by every field of that name;
	// looping ones (the selection mark) last until the code destroys them.
	public static GameObject Effect(string name, bool loop = false, params Type[] more)
	{
		GameObject go;
		// The first call for a name decides loop and the extra scripts; later calls with other
		// arguments get that cached prefab unchanged.
		if (effects.TryGetValue(name, out go)) return go;
		go = Asset(name, "Effect", true);
		UVAnimation anim = go.AddComponent<UVAnimation>();
		anim.loop = loop;
		if (loop) anim.lifeSeconds = 0;
		foreach (Type t in more) go.AddComponent(t);
		Done(go);
		effects[name] = go;
		return go;
	}

	// A prefab root: an asset from the start (never in a scene, its scripts not awoken), with a renderer
	// unless it is a screen drawn by OnGUI only, and its scripts; registered under its path if it has one.
	static GameObject Make(string key, string tag, params Type[] scripts) { return Make(key, tag, true, scripts); }
	static GameObject Make(string key, string tag, bool rendered, params Type[] scripts)
	{
		// The object is named after the last path segment: "Sprites/IceCube" gives "IceCube". With
		// no '/', LastIndexOf is -1 and the whole key is used.
		GameObject go = Asset(key.Substring(key.LastIndexOf('/') + 1), tag, rendered);
		foreach (Type t in scripts) go.AddComponent(t);
		// A repeated key replaces the earlier prefab. Keys without '/' are reachable only through
		// Get.
		made[key] = go;
		if (key.Contains("/")) EngineHost.RegisterPrefab(key, go);
		return go;
	}

	static GameObject Asset(string name, string tag, bool rendered)
	{
		GameObject go = new GameObject(name);
		// It becomes an asset before any script is added, which is what keeps the scripts from
		// being awoken.
		EngineHost.MakeAsset(go);
		go.tag = tag;
		// The material takes the object's name, so Art.Texture's size rules apply to it. For
		// example, cellBackground contains "Background" and gets a screen-sized texture.
		if (rendered) go.AddComponent<MeshRenderer>().material = Art.Material(name);
		return go;
	}

	// An AudioSource with a placeholder clip.
	public static AudioSource Audio(GameObject go, string clip)
	{
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = Art.Clip(clip);
		return source;
	}

	// Once the prefab and object fields are set by hand: the art and effect fields still empty get placeholders.
	public static GameObject Done(GameObject go)
	{
		// Runs on every component, Transform and renderer included; only public instance fields
		// are touched.
		foreach (Component c in go.GetComponents<Component>()) Art.Fill(c);
		return go;
	}
}

// Blank placeholder art: Unity fills these fields from the editor with textures, fonts, sounds and
// materials; here every one is a blank asset named after its field.
public static class Art
{
	// Arrays the code indexes by a fixed number; others get DefaultCount entries.
	static readonly Dictionary<string, int> counts = new Dictionary<string, int> {
		{ "ComboSounds", 7 }, { "materials", 6 }, { "VolumeBars", 6 }, { "ClassicBoards", 3 },
		{ "HeaderTextures", 3 }, { "Awards", 3 }, { "Clouds", 2 },
	};
	const int DefaultCount = 4;

	// Textures whose shape the code reads for its layout; the rest are 256 x 256.
	public static Texture2D Texture(string name)
	{
		int w = 256, h = 256;
		// Read at call time, so the size is the screen size when the prefab or field is filled.
		if (name.Contains("Background")) { w = Screen.width; h = Screen.height; }
		else if (name == "GamePlayHeaderTexture") { w = 480; h = 138; }
		else if (name.StartsWith("Header")) { w = 480; h = 120; }
		else if (name == "UserScoreBG" || name == "YourScoreBG") { w = 512; h = 80; }   // a leaderboard row
		return new Texture2D(w, h) { name = name };
	}

	public static Material Material(string name)
	{
		return new Material(Shader.Find("Diffuse")) { name = name, mainTexture = Texture(name) };
	}

	public static AudioClip Clip(string name) { return new AudioClip { name = name, length = 1f }; }

	static object Make(Type type, string name)
	{
		// Any Texture subtype gets a Texture2D. IsArt, though, only lets Texture and Texture2D
		// reach this point.
		if (typeof(Texture).IsAssignableFrom(type)) return Texture(name);
		if (type == typeof(Material)) return Material(name);
		if (type == typeof(Font)) return new Font(name);
		if (type == typeof(AudioClip)) return Clip(name);
		return null;
	}

	static bool IsArt(Type t)
	{
		return t == typeof(Texture) || t == typeof(Texture2D) || t == typeof(Material) || t == typeof(Font) || t == typeof(AudioClip);
	}

	// Fills every empty public art field of a component (and arrays of them), and every empty
	// GameObject field named like an effect with a one-shot effect prefab.
	public static void Fill(Component c)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type t = f.FieldType;
			// The "effect" match ignores case, so DestroyEffect and NestDestroyEffect each get the
			// shared effect prefab of their own name.
			object v = f.GetValue(c);
			// Only arrays of art types are filled; GameObject arrays such as a fruit's effects are
			// left as they were set.
			if (t.IsArray && IsArt(t.GetElementType()))
			{
				Array a = v as Array;
				if (a == null || a.Length == 0)
				{
					int n;
					// Sized by field name: ComboSounds gets 7 entries, while an unlisted field
					// such as Bubble's mats gets 4.
					a = Array.CreateInstance(t.GetElementType(), counts.TryGetValue(f.Name, out n) ? n : DefaultCount);
				}
				for (int i = 0; i < a.Length; i++)
					if (a.GetValue(i) == null) a.SetValue(Make(t.GetElementType(), f.Name + i), i);
				f.SetValue(c, a);
			}
			else if (IsArt(t) && v == null) f.SetValue(c, Make(t, f.Name));
			else if (t == typeof(GameObject) && v == null && f.Name.IndexOf("effect", StringComparison.OrdinalIgnoreCase) >= 0)
				f.SetValue(c, Prefabs.Effect(f.Name));
		}
	}
}
