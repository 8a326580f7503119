// Playing a level: the level data, the start cards, swaps and matches, the specials, hints, reshuffle and the limits.
// Boards are painted (fruit tags set) only to give a known move; every swap is a drag and runs through the game.
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class PlayTests : Play
{
	/// <summary>
	/// Index taken mod 5 and kept non-negative, so negative i also maps to a kind.
	/// </summary>
	static string Kind(int i) { return Manager.fruits[((i % 5) + 5) % 5].tag; }

	// A board with no move and no match: kind (column + 2 row) mod 5.
	static int Base(int c, int r) { return (c + 2 * r) % 5; }

	static void Paint(int c, int r, int kind) { At(c, r).tag = Kind(kind); }

	// Paints the base board and a three-in-a-row move on row r0: (c0,r0) and (c0+1,r0+1) take the kind of (c0+2,r0).
	// Returns the fruit to drag down and the fruit it lands on.
	static Fruit[] Move3(int c0, int r0)
	{
		// Base board: row neighbours differ by 1 mod 5 and column neighbours by 2, so no three in
		// a line are alike.
		for (int c = 0; c < 8; c++) for (int r = 0; r < 9; r++) Paint(c, r, Base(c, r));
		// Move3(1, 4): kind = Base(3, 4) = 11 mod 5 = 1; (1,4) and (2,5) take kind 1, and dragging
		// (2,5) onto (2,4) lines up columns 1-3 of row 4.
		int kind = Base(c0 + 2, r0);
		Paint(c0, r0, kind);
		Paint(c0 + 1, r0 + 1, kind);
		// The painting must not make a match of its own.
		Assert.Empty(Board.findBestMatch());
		return new[] { At(c0 + 1, r0 + 1), At(c0 + 1, r0) };
	}

	static List<Fruit> Fruits(Func<Fruit, bool> which) { return Board.GetAllFruits().Where(which).ToList(); }

	// Runs frames until every fruit given was seen hit (destroyed or put back in the pool).
	static bool AllHit(List<Fruit> fruits, float seconds = 3)
	{
		var left = new HashSet<Fruit>(fruits);
		// Gives up after the given seconds' worth of frames.
		for (int i = 0; i < seconds * Game.FramesPerSecond && left.Count > 0; i++)
		{
			Game.Frames(1);
			left.RemoveWhere(f => f.isDestroyed() || !f.gameObject.activeSelf);
		}
		return left.Count == 0;
	}

	// The message ids (ScoreText sheet of 4 x 5) shown during the given time.
	static HashSet<int> Messages(float seconds)
	{
		var seen = new HashSet<int>();
		for (int i = 0; i < seconds * Game.FramesPerSecond; i++)
		{
			Game.Frames(1);
			foreach (GameObject o in EngineHost.SceneObjects().Where(o => o.activeSelf && o.GetComponent<ScoreText>() != null))
			{
				Material m = o.renderer.material;
				// Only messages from the 4 x 5 sheet, where a row is 0.2 high.
				if (Mathf.Abs(m.mainTextureScale.y - 0.2f) < 0.01f)
					seen.Add(Mathf.RoundToInt(m.mainTextureOffset.x * 4) + 4 * Mathf.RoundToInt((0.8f - m.mainTextureOffset.y) / 0.2f));
			}
		}
		return seen;
	}

	[Fact]
	public void LevelFileGivesDesignedAndDefaultLevels()
	{
		Start();
		Level three = LevelFactory.loadLevel(3);
		Assert.Equal(new object[] { 3, 8, 9, 1000, 30, -1f, true }, new object[] { three.getLevel(), three.GetColumns(), three.GetRows(), three.getScoreGoal(), three.getMaxMoves(), three.getMaxTimeLimit(), three.IsScoreObjective() });
		// rows are written top first: row 0 is the file's last line
		Assert.Equal(new[] { 2, 3, 4, 14, 15, 13, 1 }, new[] { three.getLevelMapItemAtLocation(1, 6), three.getLevelMapItemAtLocation(6, 6), three.getLevelMapItemAtLocation(3, 4), three.getLevelMapItemAtLocation(1, 2), three.getLevelMapItemAtLocation(6, 2), three.getLevelMapItemAtLocation(3, 1), three.getLevelMapItemAtLocation(0, 0) });
		Level seven = LevelFactory.loadLevel(7);
		Assert.False(seven.IsScoreObjective());
		Assert.Equal(3, seven.GetVegetables());
		Level ten = LevelFactory.loadLevel(10);
		Assert.Equal(120f, ten.getMaxTimeLimit());
		Assert.Equal(10, ten.getTimeBonusInterval());
		Level plain = LevelFactory.loadLevel(77);
		Assert.Equal(new object[] { 77, 8, 9, 2000, 50, -1f, 5, false }, new object[] { plain.getLevel(), plain.GetColumns(), plain.GetRows(), plain.getScoreGoal(), plain.getMaxMoves(), plain.getMaxTimeLimit(), plain.getFruitCount(), plain.getShowHint() });
		// A default level has a plain cell everywhere.
		for (int c = 0; c < 8; c++) for (int r = 0; r < 9; r++) Assert.Equal(1, plain.getLevelMapItemAtLocation(c, r));
	}

	[Fact]
	public void LevelStartsWithItsCardsHintAndBoard()
	{
		Start();
		LevelFactory.CurrentChapter = 1;
		LevelFactory.CurrentLevel = 4;
		Game.Start(Prefs, 1, "LevelGame");
		Game.Wait(5);
		Assert.True(Shows("Level: 4") && Shows("Target Score: 1000") && Shows("Save cherries") && Shows("Clear All Blocks"));
		Assert.NotEqual(GameManager.GameStatusList.Ready, Manager.GameStatus);
		Tap(Drawn("button")[0].Rect);
		Game.Wait(6);
		Assert.Equal(GameManager.GameStatusList.Ready, Manager.GameStatus);
		Assert.Empty(GameObject.FindGameObjectsWithTag("Objectives"));        // level 4 asks for no hint card
		Assert.True(At(1, 7).isCherry() && At(6, 7).isCherry());
		Assert.Equal(10, GameObject.FindGameObjectsWithTag("brick").Length);  // 8 bricks and 2 coloured boxes
		// An empty cell of level 4 holds no fruit.
		Assert.Null(At(0, 0));

		// level 1 asks for its hint card; the card's button starts play
		LevelFactory.CurrentLevel = 1;
		Game.Start(Prefs, 1, "LevelGame");
		Game.Wait(5);
		Tap(Drawn("button")[0].Rect);
		Game.Wait(3);
		Assert.True(Drawn("texture").Any(d => d.Text == "hint1"));
		Assert.NotEqual(GameManager.GameStatusList.Ready, Manager.GameStatus);
		Tap(Drawn("button")[0].Rect);
		Game.Wait(6);
		Assert.Equal(GameManager.GameStatusList.Ready, Manager.GameStatus);

		// level 3: specials where its cells say, glass over the 10-15 cells
		OpenLevel(3);
		Assert.Equal(new[] { 1, 2, 3 }, new[] { At(1, 6).powerUp, At(6, 6).powerUp, At(3, 4).powerUp });
		Assert.Equal("ruby", At(3, 4).tag);
		Assert.Equal(3, GameObject.FindGameObjectsWithTag("glass").Length);

		// a timed level shows its time message (2 minutes: message 10) before play
		LevelFactory.CurrentLevel = 10;
		Game.Start(Prefs, 1, "LevelGame");
		Game.Wait(5);
		Tap(Drawn("button")[0].Rect);
		Assert.Contains(10, Messages(3));

		// back on the objectives card returns to the level map
		LevelFactory.CurrentLevel = 4;
		Game.Start(Prefs, 1, "LevelGame");
		Game.Wait(3);
		Game.Key("Escape");
		Game.Wait(1);
		Assert.Equal("LevelMap", EngineHost.SceneName);
	}

	[Fact]
	public void SwapsMatchScoreAndCost()
	{
		OpenLevel(77);
		Fruit[] move = Move3(1, 4);
		Swap(move[0], move[1]);
		Game.Wait(0.5f);
		Assert.Equal(30, Board.getScore());                  // (combo 0 + 1) x 10 for each of three fruit
		Assert.Equal(49, Board.getMoves());
		Game.Wait(4);
		Assert.True(Board.AllFruitsLanded());
		Assert.Equal(72, Board.GetAllFruits().Count);         // fallen and refilled
		Assert.Equal(0, Board.getScore() % 10);

		// no match: the two swap back, nothing is spent
		Move3(1, 4);
		int score = Board.getScore();
		// Row 2 of the base board holds no move between columns 5 and 6.
		Fruit a = At(5, 2), b = At(6, 2);
		Swap(a, b);
		Game.Wait(2);
		Assert.Same(a, At(5, 2));
		Assert.Same(b, At(6, 2));
		Assert.Equal(49, Board.getMoves());
		Assert.Equal(score, Board.getScore());

		// a drag across two fruit swaps only with the neighbour, never with the far one
		Fruit far = At(7, 2);
		// Cells are 58.5 apart, with column 0 centred at x 35.5 and row 0 at y 648.5: row 2 is at
		// y 531.5, column 5 at x 328 and column 7 at x 445.
		Game.Drag(a.column * 58.5f + 35.5f, 648.5f - 58.5f * 2, far.column * 58.5f + 35.5f, 648.5f - 58.5f * 2);
		Game.Wait(2);
		Assert.Same(far, At(7, 2));
		Assert.Equal(49, Board.getMoves());
	}

	[Fact]
	public void CascadeAtComboFourShowsItsMessage()
	{
		OpenLevel(77);
		Fruit[] move = Move3(1, 4);
		// Base(3, 3) is already 4, so once the row 4 match clears, these fall onto (3,4) and (3,5)
		// and make three with it.
		Paint(3, 5, 4); Paint(3, 6, 4);                       // column 3 lines up once the match below falls away
		Assert.Empty(Board.findBestMatch());
		Swap(move[0], move[1]);
		// Waits for the first match to score before forcing the combo count.
		for (int i = 0; i < 30 && Board.getScore() < 30; i++) Game.Frames(1);
		Board.setComboHits(4);                                // as if four cascades had gone before
		Assert.Contains(1, Messages(3));
		Assert.True(Board.getScore() >= 30 + 3 * 50);         // (4 + 1) x 10 for each fruit of the cascade
	}

	[Fact]
	public void LockedFruitDoesNotSwap()
	{
		OpenLevel(2);
		Fruit above = At(3, 5), locked = At(3, 4);
		Assert.True(locked.isLocked());
		Swap(above, locked);
		Game.Wait(2);
		Assert.Same(above, At(3, 5));
		Assert.Same(locked, At(3, 4));
		Assert.Equal(30, Board.getMoves());
	}

	[Fact]
	public void FourInARowMakesAJuiceThatClearsALine()
	{
		OpenLevel(77);
		Move3(1, 4);
		// Base(2, 0) is 2, so dragging (2,1) down puts kind 0 at (2,0) and fills row 0 from column
		// 0 to 3.
		Paint(0, 0, 0); Paint(1, 0, 0); Paint(3, 0, 0); Paint(2, 1, 0);
		Assert.Empty(Board.findBestMatch());
		Swap(At(2, 1), At(2, 0));
		Game.Wait(1.5f);
		Fruit juice = At(2, 0);
		Assert.Equal(1, juice.powerUp);
		Game.Wait(3);

		// Cleared first, so the flip after the juice fires can be seen.
		GameManager.VerticalHitDirect = false;
		// Move3(0, 0) matches (0,0) to (2,0) and takes in the juice, which keeps its place while
		// the tags are repainted.
		Fruit[] move = Move3(0, 0);
		Assert.Same(juice, At(2, 0));
		List<Fruit> column = Fruits(f => f.column == 2);
		Swap(move[0], move[1]);
		Assert.True(AllHit(column));
		Assert.True(GameManager.VerticalHitDirect);           // the next juice goes the other way
	}

	[Fact]
	public void LOrTMakesAJugThatBlastsThreeByThree()
	{
		OpenLevel(77);
		Move3(1, 4);
		// (0,0) is already kind 0, so the swap fills (2,0) and makes the row (0,0)-(2,0) and the
		// column (2,0)-(2,2), an L.
		Paint(1, 0, 0); Paint(3, 0, 0); Paint(2, 1, 0); Paint(2, 2, 0);
		Assert.Empty(Board.findBestMatch());
		Swap(At(3, 0), At(2, 0));
		Game.Wait(1.5f);
		Assert.Single(Fruits(f => f.powerUp == 2));
		Game.Wait(3);

		Fruit[] move = Move3(1, 4);
		At(3, 4).powerUp = 2;
		List<Fruit> around = Fruits(f => Math.Abs(f.column - 3) <= 1 && Math.Abs(f.row - 4) <= 1 && !(f.column == 2 && f.row == 5));
		Swap(move[0], move[1]);
		Assert.True(AllHit(around));
		Assert.False(AllHit(Fruits(f => f.column == 6), 1));   // nothing beyond the blast
	}

	[Fact]
	public void FiveInARowMakesARubyThatClearsAColour()
	{
		OpenLevel(77);
		Move3(1, 4);
		// With (1,4) and (3,4) of kind 1 from Move3, row 4 has kind 1 in every column from 0 to 4
		// but 2, and the swap fills that one.
		Paint(0, 4, 1); Paint(1, 4, 1); Paint(4, 4, 1); Paint(2, 5, 1);
		Assert.Empty(Board.findBestMatch());
		Swap(At(2, 5), At(2, 4));
		Game.Wait(1.5f);
		Fruit ruby = At(2, 4);
		Assert.Equal(3, ruby.powerUp);
		Assert.Equal("ruby", ruby.tag);
		Game.Wait(3);

		Fruit other = At(2, 5);
		List<Fruit> colour = Fruits(f => f.tag == other.tag);
		Swap(ruby, other);
		Assert.True(AllHit(colour));
	}

	[Fact]
	public void TwoSpecialsSwappedTogether()
	{
		// two jugs: each blasts the 3 x 3 around it
		OpenLevel(77);
		Fruit[] move = Move3(1, 4);
		move[0].powerUp = 2; move[1].powerUp = 2;
		Swap(move[0], move[1]);
		// The jugs end at (2,4) and (2,5), so their blasts cover columns 1-3, rows 3-6.
		Assert.True(AllHit(Fruits(f => Math.Abs(f.column - 2) <= 1 && f.row >= 3 && f.row <= 6)));

		// a ruby and a jug: that jug's colour turns to jugs and every one goes off
		OpenLevel(77);
		move = Move3(1, 4);
		string colour = move[1].tag;
		List<Fruit> same = Fruits(f => f.tag == colour);
		move[1].powerUp = 2; move[0].powerUp = 3;
		Swap(move[0], move[1]);
		Assert.True(AllHit(same, 5));

		// two rubies clear the board
		OpenLevel(77);
		move = Move3(1, 4);
		move[0].powerUp = 3; move[1].powerUp = 3;
		List<Fruit> all = Board.GetAllFruits();
		Swap(move[0], move[1]);
		Assert.True(AllHit(all, 5));
	}

	[Fact]
	public void IdleHintsPulseAndNoMoveReshuffles()
	{
		OpenLevel(77);
		Game.Tap(35.5f, 648.5f);                              // a touch restarts the idle time
		// The hint is not yet shown at 7 s of idle time, and is shown by 8.5 s.
		Game.Wait(7);
		List<Fruit> hint = Board.getHint();
		Assert.False(hint[0].hintActive);
		Game.Wait(1.5f);
		Assert.Equal(4, hint.Count);                          // the fruit to move, the one it swaps with, the two it lines up with
		Assert.True(hint[0].hintActive && !hint[1].hintActive && hint[2].hintActive && hint[3].hintActive);
		Assert.NotEqual(1.05f, hint[0].transform.localScale.x, 2);

		Game.Wait(3);
		// The base board leaves no move, so the game reshuffles.
		for (int c = 0; c < 8; c++) for (int r = 0; r < 9; r++) Paint(c, r, Base(c, r));
		Assert.Empty(Board.getHint());
		List<Fruit> before = Board.GetAllFruits();
		Assert.Contains(8, Messages(9));                      // "no more moves"
		Game.Wait(4);
		Assert.Equal(GameManager.GameStatusList.Ready, Manager.GameStatus);
		Assert.Equal(72, Board.GetAllFruits().Count);
		Assert.NotEmpty(Board.getHint());
		// The reshuffle costs no move.
		Assert.Equal(50, Board.getMoves());
	}

	[Fact]
	public void OutOfMovesFailsTheMission()
	{
		OpenLevel(77);
		Board.setMoves(1);
		Fruit[] move = Move3(1, 4);
		Swap(move[0], move[1]);
		Game.Wait(5);
		Assert.Equal(GameManager.GameStatusList.OutOfMoves, Manager.GameStatus);
		Assert.True(Drawn("texture").Any(d => d.Text == "OutOfMovesTexture"));
	}

	[Fact]
	public void TimeUpFailsAndTimeBonusAddsFiveSeconds()
	{
		OpenLevel(10, 3);
		Fruit bonus = null;
		for (int i = 0; i < 20 && bonus == null; i++)
		{
			PlayHint();
			// Below row 8, so a fruit sits above it, and plain, so only the ruby set above makes
			// it go off.
			bonus = Fruits(f => f.TimeBonusInstance != null && f.row < 8 && f.powerUp == 0).FirstOrDefault();
		}
		Assert.NotNull(bonus);
		Fruit next = At(bonus.column, bonus.row + 1);
		// A ruby swapped onto the bonus fruit clears its colour, taking the bonus with it.
		next.powerUp = 3;
		float time = Board.getTimeLimit();
		Swap(next, bonus);
		Game.Wait(2);
		Assert.True(Board.getTimeLimit() > time + 2);          // 5 s added while 2 s ran

		Board.setTimeLimit(1);
		Game.Wait(3);
		Assert.Equal(GameManager.GameStatusList.TimeUp, Manager.GameStatus);
		Assert.True(Drawn("texture").Any(d => d.Text == "TimeUpTexture"));
	}
}
