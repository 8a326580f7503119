// Blockers, creatures and objectives on the board, each hit by a player's swap on a level that holds it.
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests of the game's board pieces: each test opens a level, makes a player's move and checks what
/// the board reports afterwards through map codes, tags, creature health and cell locks. Line is
/// the base move: it paints two fruit and a mover one colour, swaps the mover into place and then
/// waits through Settle. Fire builds on Line by first giving the fruit a power-up, and Blast builds
/// on Fire. Restart zeroes static timers so that timed effects count from the level's start.
/// </summary>
public class BoardTests : Play
{
	// Yellow: the sixth colour, never dropped on these five-colour levels, so a painted line is the only match it makes.
	const string Y = "yellow";

	// Paints the two fruit at a and b and the mover, then drags the mover onto `to`, lining up a, b and `to`.
	static void Line(int ac, int ar, int bc, int br, int fc, int fr, int tc, int tr, string colour = Y, float settle = 10)
	{
		// All three tags are set before the swap, so the match check already sees a, b and the
		// mover, now at `to`, as one colour; tags decide matching, so the painted line always
		// matches.
		At(ac, ar).tag = colour; At(bc, br).tag = colour; At(fc, fr).tag = colour;
		// Swap is given the mover's fruit before the move, so it is the fruit that ends up at
		// `to`.
		Swap(At(fc, fr), At(tc, tr));
		Settle(settle);
	}

	// Waits until the board stands still (every fruit landed) or the time is up.
	static void Settle(float most = 10)
	{
		// With most = 10 the waits add up to at most 1 + 18 × 0.5 = 10 seconds, and with most = 3
		// to 1 + 4 × 0.5. With most of 1 or less the loop is skipped, so settle 0 waits zero
		// seconds and leaves the waiting to the caller.
		Game.Wait(System.Math.Min(most, 1));
		// Both checks are needed: fruit can all be landed while a swap is still animating.
		for (float t = 1; t < most && most > 1 && !(Board.AllFruitsLanded() && !Manager.isSwapping); t += 0.5f) Game.Wait(0.5f);
	}

	// Makes the fruit at c,r a juice (1) or jug (2) and fires it with a row of three made by a swap from the row above (below on the top row).
	static void Fire(int c, int r, int powerUp, float settle = 10)
	{
		// The power-up is set before Line, which changes only the tag, so the fruit keeps its
		// power-up when the line matches.
		Power(c, r, powerUp);
		// s is the first column of the three, c itself when there is room to the right (columns 0
		// to 7), else c − 2. t is the column that receives the mover, and m is the mover's row.
		// For c = 1, r = 1 this gives Line(1,1, 2,1, 3,2, 3,1), and for c = 6, r = 3 it gives
		// Line(6,3, 5,3, 4,4, 4,3).
		int s = c <= 5 ? c : c - 2, t = s == c ? s + 2 : s, m = r == 8 ? r - 1 : r + 1;
		Line(c, r, s + 1, r, t, m, t, r, Y, settle);
	}

	// A jug next to the cell (above it, below on the top row), fired by a swap once the board stands still: its blast covers the cell.
	static void Blast(int c, int r) { Settle(); Fire(c, r < 8 ? r + 1 : r - 1, 2, 3); }
	// The creatures standing over fruit, found where the board keeps them.
	static T[] All<T>() where T : Component { return Enumerable.Range(0, 72).Select(i => Board.getGhostAtLocation(i % 8, i / 8)).Where(g => g && g.GetComponent<T>()).Select(g => g.GetComponent<T>()).ToArray(); }
	static int Corals() { return Enumerable.Range(0, 72).Count(i => Map(i % 8, i / 8) == 65); }
	static int Map(int c, int r) { return Board.getLevelMapItemAtLocation(c, r); }
	/// <summary>
	/// Returns null both for an empty cell and for an object without a T.
	/// </summary>
	static T Item<T>(int c, int r) where T : Component { GameObject o = Board.getGameObjectAtLocation(c, r); return o ? o.GetComponent<T>() : null; }
	/// <summary>
	/// Counts every active object with the tag in the scene, not only those on the board grid.
	/// </summary>
	static int Count(string tag) { return GameObject.FindGameObjectsWithTag(tag).Length; }
	static void Power(int c, int r, int powerUp) { At(c, r).powerUp = powerUp; }
	// The freeze and spread clocks are static and the test engine restarts time at every start.
	static void Restart(System.Type type, string field) { type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f); }

	[Fact]
	public void GlassCracksTwelveElevenTenGoneAndChainedGlassHoldsItsFruit()
	{
		// The level map keeps code 12 at the glass cell, and the board reports the cell locked.
		OpenLevel(2, 3);
		Assert.Equal(12, Map(3, 4));
		Assert.True(Board.IsCellLocked(3, 4));
		// Each pass makes a vertical three in column 3, rows 2 to 4, by swapping (3,2) with (3,3).
		// Each hit steps the code 12 → 11 → 10 → 1, and the lock is already gone after the first
		// hit.
		foreach (int code in new[] { 11, 10, 1 })
		{
			Line(3, 4, 3, 5, 3, 2, 3, 3);
			Assert.Equal(code, Map(3, 4));
			if (code == 11) Assert.False(Board.IsCellLocked(3, 4));
		}
		Assert.Null(Item<Glass>(3, 4));
		Assert.Equal(1, Map(3, 3));
	}

	[Fact]
	public void BricksLoseHealthToNeighbouringMatchesAndTheBoxOnlyToItsColour()
	{
		OpenLevel(4);
		Brick box = Item<Brick>(0, 1);
		// This matches row 1, columns 1 to 3, under three bricks on row 0. Each brick loses one
		// health, while the box at (0,1), a neighbour of the match, keeps code 25 because yellow
		// isn't its colour.
		Line(1, 1, 2, 1, 3, 2, 3, 1);
		Assert.Equal(new[] { 1, 2, 3 }, new[] { Item<Brick>(1, 0).health, Item<Brick>(2, 0).health, Item<Brick>(3, 0).health });
		Assert.Equal(25, Map(0, 1));
		// The same line in the box's colour clears it.
		Line(1, 1, 2, 1, 3, 2, 3, 1, box.color);
		Assert.Equal(1, Map(0, 1));
		Assert.Equal(1, Map(1, 0));
		Assert.True(Item<Brick>(2, 0).health < 3);
		Line(0, 1, 1, 1, 2, 2, 2, 1);
		Assert.Equal(1, Map(0, 0));
	}

	[Fact]
	public void IceBreaksToAMatchAndAngryIceFreezesEveryNeighbourOnItsTimer()
	{
		OpenLevel(5, 5);
		// The freeze clock is static, so without this reset an earlier test's time would decide
		// when the next freeze comes.
		Restart(typeof(IceCube), "LastFreezeTime");
		Line(5, 1, 6, 1, 7, 2, 7, 1);
		Assert.Equal(1, Map(6, 0));
		Line(0, 1, 1, 1, 2, 2, 2, 1);
		Assert.Equal(1, Map(1, 0));
		Assert.Null(Item<IceCube>(1, 0));
		// One freeze clock for all ice: with the plain ice gone, the angry one's turn comes.
		Assert.Equal(1, Map(3, 0));
		// The three cells checked below are the left, right and lower neighbours of (4,0).
		Game.Wait(12);
		foreach (var cell in new[] { (3, 0), (5, 0), (4, 1) })
		{
			Assert.Equal(26, Map(cell.Item1, cell.Item2));
			Assert.True(Item<IceCube>(cell.Item1, cell.Item2).angry);
		}
	}

	[Fact]
	public void EachHitTurnsAPuzzlePieceAndAllUprightPlacesTheReplacement()
	{
		OpenLevel(8);
		var pieces = GameObject.FindGameObjectsWithTag("puzzle").Select(o => o.GetComponent<Puzzle>()).ToList();
		Assert.Equal(9, pieces.Count);
		Puzzle turned = Item<Puzzle>(2, 2);
		// Only the chosen piece is left turned, so that one piece decides whether the puzzle is
		// solved.
		foreach (Puzzle p in pieces) p.rotationZ = 0;
		turned.rotationZ = 180;
		// The match on row 3, columns 2 to 4, sits next to the piece at (2,2). One hit turns it 90
		// degrees, from 180 to 270.
		Line(2, 3, 3, 3, 4, 4, 4, 3);
		Assert.Equal(270, turned.rotationZ);
		Assert.False(Board.GetPuzzleResolved());
		// The second hit turns the piece upright, which solves the puzzle, removes every piece and
		// leaves a plain cell with a fruit.
		Line(2, 3, 3, 3, 4, 4, 4, 3);
		Assert.True(Board.GetPuzzleResolved());
		Assert.Equal(0, Count("puzzle"));
		Assert.Equal(1, Map(2, 2));
		Assert.NotNull(At(2, 2));
	}

	[Fact]
	public void TheSwitchTurnsTheFansOffAndOnAndAFanFreezesItsNeighbours()
	{
		OpenLevel(9);
		// The row-1 match next to the switch at (4,0) flips it, and the fans follow it.
		Line(3, 1, 4, 1, 5, 2, 5, 1);
		Assert.False(Item<FanSwitch>(4, 0).Active);
		Assert.All(GameObject.FindGameObjectsWithTag("fan"), f => Assert.False(f.GetComponent<Fan>().Active));
		// With the fans off, fifteen seconds pass and no ice appears.
		Game.Wait(15);
		Assert.Equal(0, Count("ice"));
		Line(3, 1, 4, 1, 5, 2, 5, 1);
		Assert.True(Item<FanSwitch>(4, 0).Active);
		Game.Wait(10);
		// This maps the first of the three cells that turned to code 26 onto a member of {0, 1,
		// 2}. If none did, the result is −1 and the assertion fails.
		Assert.Contains(Map(0, 0) == 26 ? 0 : Map(2, 0) == 26 ? 2 : Map(1, 1) == 26 ? 1 : -1, new[] { 0, 1, 2 });
		Assert.Contains(new[] { (5, 0), (7, 0), (6, 1) }, c => Item<IceCube>(c.Item1, c.Item2) && Item<IceCube>(c.Item1, c.Item2).angry);
	}

	[Fact]
	public void ABombMatchedInTimeGoesAndOneThatCountsDownFailsTheLevel()
	{
		OpenLevel(6);
		Assert.True(At(2, 5).isBomb());
		Line(2, 5, 3, 5, 4, 6, 4, 5);
		Assert.False(At(2, 5) && At(2, 5).isBomb());
		Assert.Equal(GameManager.GameStatusList.Ready, Manager.GameStatus);
		// This drives the other bomb's countdown directly instead of waiting for it.
		At(5, 5).bombRef.SetPhase(2);
		Game.Wait(12);
		Assert.Equal(GameManager.GameStatusList.Failed, Manager.GameStatus);
	}

	[Fact]
	public void APumpkinBreaksOnlyToAJuiceOrJug()
	{
		OpenLevel(161);
		// A vertical three in column 0, rows 1 to 3, touches (0,0), which keeps code 50. Then a
		// jug fired on row 1 clears it.
		Line(0, 1, 0, 2, 1, 3, 0, 3);
		Assert.Equal(50, Map(0, 0));
		Fire(1, 1, 2);
		Assert.Equal(1, Map(0, 0));
	}

	[Fact]
	public void SpidersLoseTheirNestToABlastAndWebsBreakWithTheirFruit()
	{
		OpenLevel(162);
		Assert.True(Board.IsCellLocked(3, 6));
		// The match on row 6, columns 3 to 5, breaks the webbed fruit at (3,6) and (4,6).
		Line(3, 6, 4, 6, 5, 5, 5, 6);
		Assert.Equal(new[] { 1, 1 }, new[] { Map(3, 6), Map(4, 6) });
		Spider spider = Item<Spider>(0, 0);
		Line(0, 1, 0, 2, 1, 3, 0, 3);
		// The nest is held in a private field, read here through reflection before and after the
		// blast.
		FieldInfo nest = typeof(Spider).GetField("NestObject", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.True((GameObject)nest.GetValue(spider) != null);
		Fire(1, 1, 2);
		Assert.True((GameObject)nest.GetValue(spider) == null);
	}

	[Fact]
	public void TheRunningTarantulaLeavesWebsAndTheNestTakesBlasts()
	{
		OpenLevel(163);
		Tarantula runner = Board.getGhostAtLocation(4, 5).GetComponent<Tarantula>();
		Game.Wait(12);
		Assert.NotEqual((4, 5), (runner.column, runner.row));
		Assert.Equal(53, Map(4, 5));
		Assert.Equal((3, 5), (runner.column, runner.row));
		Board.setLevelMapItemAtLocation(2, 5, 12);   // chained: of its new neighbours only the one below stays open
		Board.setLevelMapItemAtLocation(3, 6, 12);
		Game.Wait(5);
		Assert.Equal((3, 4), (runner.column, runner.row));
		Tarantula nest = Item<Tarantula>(3, 0);
		int health = nest.health;
		// The jug at (2,1) fires row 1, columns 2 to 4, next to the nest at (3,0).
		Fire(2, 1, 2);
		Assert.Equal(health - 1, nest.health);
	}

	[Fact]
	public void GhostsAndWitchesLockTheirFruitAndLoseHealthToBlasts()
	{
		OpenLevel(164);
		Ghost ghost = Board.getGhostAtLocation(2, 6).GetComponent<Ghost>();
		Witch witch = Board.getGhostAtLocation(5, 6).GetComponent<Witch>();
		Assert.True(Board.IsCellLocked(2, 6) && Board.IsCellLocked(5, 6));
		// The jug at (2,5) sits directly below the ghost.
		Fire(2, 5, 2, 3);
		Assert.Equal(2, ghost.health);
		// This waits up to fifteen seconds for the witch to leave (5,6), then two more for the
		// cell she left.
		for (int i = 0; i < 30 && witch.row == 6 && witch.column == 5; i++) Game.Wait(0.5f);
		Game.Wait(2);
		Assert.InRange(Map(5, 6), 20, 22);
	}

	[Fact]
	public void BlackGhostsLoseHealthToBlasts()
	{
		OpenLevel(165);
		BlackGhost ghost = Board.getGhostAtLocation(2, 5).GetComponent<BlackGhost>();
		Fire(2, 4, 2, 3);
		Assert.Equal(3, ghost.health);
	}

	[Fact]
	public void TheAngryWitchAlsoFreezesTheFruitSheLeaves()
	{
		OpenLevel(164);
		Witch angry = Board.getGhostAtLocation(3, 3).GetComponent<Witch>();
		var left = new System.Collections.Generic.HashSet<(int, int)>();
		// Every cell the witch stands on at each check is recorded until ice appears, within a
		// limit of 60.
		Assert.True(WaitFor(() => { left.Add((angry.column, angry.row)); return Count("ice") > 0; }, 60));
		IceCube ice = GameObject.FindGameObjectWithTag("ice").GetComponent<IceCube>();
		Assert.Contains((ice.column, ice.row), left);
		Assert.NotEqual((ice.column, ice.row), (angry.column, angry.row));
	}

	[Fact]
	public void TheBlackGhostDropsPumpkinsAndTheAngryOneDropsGhosts()
	{
		OpenLevel(165);
		Assert.True(WaitFor(() => Count("brick") > 0 && All<Ghost>().Length > 0, 60));
		Pumpkin pumpkin = GameObject.FindGameObjectWithTag("brick").GetComponent<Pumpkin>();
		Assert.Equal(50, Map(pumpkin.column, pumpkin.row));
		// The pumpkin sits on a cell that holds no fruit.
		Assert.False(At(pumpkin.column, pumpkin.row));
	}

	[Fact]
	public void ClamTakesOnlyBlastsAndSeaShellTakesMatches()
	{
		OpenLevel(402, 3);
		SeaShell shell = Item<SeaShell>(2, 0);
		// A row-1 match from column 0 to 2 leaves the clam at (0,0) as it was, while the shell at
		// (2,0) loses one health.
		Line(0, 1, 1, 1, 2, 2, 2, 1);
		Assert.Equal(63, Map(0, 0));
		Assert.Equal(2, shell.health);
		Fire(1, 1, 2);
		Assert.Equal(1, Map(0, 0));
		Assert.True(shell == null || shell.health < 2);
	}

	[Fact]
	public void TheMysteryCrateBreaksToTwoMatchesAndGivesUpWhatItHides()
	{
		OpenLevel(402);
		// The line is given zero settle time, so up to 300 frames are run directly until the crate
		// goes. If it is still there, Settle lets the board stand still before the next of at most
		// four tries.
		for (int i = 0; i < 4 && Item<MysteryCrate>(4, 0); i++)
		{
			Line(3, 1, 4, 1, 5, 2, 5, 1, Y, 0);
			for (int f = 0; f < 300 && Item<MysteryCrate>(4, 0); f++) Game.Frames(1);
			if (Item<MysteryCrate>(4, 0)) Settle();
		}
		Assert.Equal(1, Map(4, 0));
		Assert.True(At(4, 0).powerUp > 0);
	}

	[Fact]
	public void CoralSpreadsOnItsTimerAndBreaksToMatches()
	{
		OpenLevel(403);
		Restart(typeof(Coral), "LastSpreadTime");
		Line(0, 1, 1, 1, 2, 2, 2, 1);
		Assert.Equal(1, Item<Coral>(1, 0).health);
		Line(0, 1, 1, 1, 2, 2, 2, 1);
		Assert.Equal(1, Map(1, 0));
		var near = new[] { (5, 0), (7, 0), (6, 1) };
		for (int i = 0; i < 40 && !near.Any(c => Map(c.Item1, c.Item2) == 65); i++) Game.Wait(0.5f);
		Assert.Contains(near, c => Map(c.Item1, c.Item2) == 65);
	}

	[Fact]
	public void TheStarfishJumpsOntoAFruitLeavingCoralAndTakesALineThenABlast()
	{
		OpenLevel(403);
		Restart(typeof(Coral), "LastSpreadTime");
		StarFish star = Item<StarFish>(3, 0);
		// With every fruit a power-up, the starfish finds nothing to jump onto for twenty seconds.
		foreach (Fruit f in Board.GetAllFruits()) f.powerUp = 1;   // no plain fruit to jump onto: it stays, no coral
		Game.Wait(20);
		Assert.Equal(66, Map(3, 0));
		foreach (Fruit f in Board.GetAllFruits()) f.powerUp = 0;
		Assert.True(WaitFor(() => star.column != 3 || star.row != 0, 60));
		Game.Wait(2);
		int c = star.column, r = star.row;
		Assert.Equal(new[] { 65, 66 }, new[] { Map(3, 0), Map(c, r) });
		Assert.False(At(c, r));
		GameManager.VerticalHitDirect = false;
		// A juice fired beside the starfish takes one health, and a jug blast then removes it.
		Fire(c, r < 8 ? r + 1 : r - 1, 1, 3);
		Assert.Equal(2, star.health);
		Blast(c, r);
		Assert.True(star == null);
		Assert.Equal(1, Map(c, r));
	}

	[Fact]
	public void TheSeaHorseWandersAndBreedsAndABlastRemovesIt()
	{
		OpenLevel(404);
		Restart(typeof(SeaHorse), "LastBreedingTime");
		SeaHorse horse = Board.getGhostAtLocation(2, 5).GetComponent<SeaHorse>();
		Assert.True(WaitFor(() => All<SeaHorse>().Length == 2, 60));
		SeaHorse young = All<SeaHorse>().Single(h => h != horse);
		// The young one is drawn smaller than full scale.
		Assert.True(young.transform.localScale.x < 1);
		int c = young.column, r = young.row;
		Assert.True(Board.IsCellLocked(c, r));
		Blast(c, r);
		Assert.True(young == null);
		Assert.False(Board.IsCellLocked(c, r));
	}

	[Fact]
	public void PufferfishSwimAndBlastsHitThemOncePuffedTheBigOneShrinkingFirst()
	{
		OpenLevel(405);
		PuffFish small = All<PuffFish>().Single(f => !f.BigFish), big = All<PuffFish>().Single(f => f.BigFish);
		var start = (small.column, small.row);
		Game.Wait(3);
		Assert.NotEqual(start, (small.column, small.row));
		FieldInfo puffed = typeof(PuffFish).GetField("isPuffed", BindingFlags.NonPublic | BindingFlags.Instance);
		foreach (PuffFish fish in new[] { small, big })
		{
			// Each fish is blasted only after its private isPuffed flag turns true.
			Assert.True(WaitFor(() => (bool)puffed.GetValue(fish), 60));
			Blast(fish.column, fish.row);
		}
		Assert.True(small == null);
		Assert.True(big != null && !big.BigFish);
	}

	[Fact]
	public void TheCrabWalksSidewaysAndABlastRemovesIt()
	{
		OpenLevel(404);
		Crab crab = Board.getGhostAtLocation(5, 2).GetComponent<Crab>();
		Assert.True(Board.IsCellLocked(5, 2));
		Game.Wait(14);
		Assert.Equal(2, crab.row);
		Assert.NotEqual(5, crab.column);
		// The jug is fired on row 3, directly above the crab on row 2.
		Fire(crab.column, 3, 2, 3);
		Assert.True(crab == null);
		// The crab compares equal to null once destroyed, as Unity's == does, but its managed
		// fields still hold the last column.
		Assert.False(Board.IsCellLocked(crab.column, 2));
	}

	[Fact]
	public void AFishSwimsAcrossAndABlastThroughItCountsItOffAndCompletesTheLevel()
	{
		OpenLevel(401);
		Assert.Equal(3, Board.GetFishCount());
		Transform fish = GameObject.FindGameObjectWithTag("fish").transform;
		float x = fish.position.x;
		Game.Wait(1);
		Assert.True(fish.position.x > x);
		// With the count set to 1, this fish is the last one the level needs.
		Board.SetFishCount(1);
		while (fish.position.x < 1.5f) Game.Wait(0.1f);
		// The shot is aimed ahead of the fish: at x = 1.6 it fires column round(2.1) = 2 on the
		// fish's row.
		Fire(Mathf.RoundToInt(fish.position.x + 0.5f), Mathf.RoundToInt(fish.position.y), 2, 3);
		Assert.Equal(0, Board.GetFishCount());
		Assert.True(fish == null);
		Assert.False(Manager.allowMove);
		// the leftover specials fire and run out, then the level complete board comes
		Assert.True(WaitFor(() => EngineHost.SceneObjects().Any(o => o.GetComponent<GuiLevelComplete>() != null), 90));
	}

	[Fact]
	public void APepperDropsAndIsCollectedAtTheFloor()
	{
		OpenLevel(7);
		PlayHint();
		GameObject pepper = GameObject.FindGameObjectWithTag("vegetable");
		Assert.NotNull(pepper);
		Settle();
		Fruit veg = pepper.GetComponent<Fruit>();
		GameManager.VerticalHitDirect = false;
		// The pepper is fired from the lowest row its column holds.
		Fire(veg.column, Board.GetColumnFloor(veg.column), 1);
		Assert.Equal(2, Board.GetVegetables());
		Assert.True(pepper == null);
	}

	[Fact]
	public void CherriesNeverMatchAndAFrozenCherryFailsTheLevel()
	{
		OpenLevel(4);
		int moves = Board.getMoves();
		Fruit cherry = At(1, 7);
		// A line of cherries makes no match: the move count is unchanged and the same cherry stays
		// at (1,7).
		Line(1, 7, 2, 7, 3, 8, 3, 7, "Cherries");
		Assert.Equal(moves, Board.getMoves());
		Assert.Same(cherry, At(1, 7));
		OpenLevel(5);
		Restart(typeof(IceCube), "LastFreezeTime");
		At(1, 1).tag = At(6, 1).tag = "Cherries";
		Game.Wait(12);
		Assert.Equal(GameManager.GameStatusList.Failed, Manager.GameStatus);
	}

	[Fact]
	public void ALevelOfBlockersCompletesWhenTheLastOneGoes()
	{
		OpenLevel(5);
		// The score goal is met beforehand, so clearing the ice is all that remains.
		Board.setScore(Board.getScoreGoal());
		// Up to four lines are played, at columns 5, 0, 3 and 3 again, each only while ice is
		// left. Each clears row 1 from c to c + 2, under the ice on row 0.
		foreach (int c in new[] { 5, 0, 3, 3 })
			if (Count("ice") > 0)
			{
				Assert.True(Manager.allowMove);
				Line(c, 1, c + 1, 1, c + 2, 2, c + 2, 1);
			}
		Assert.Equal(0, Count("ice"));
		Assert.False(Manager.allowMove);
	}
}
