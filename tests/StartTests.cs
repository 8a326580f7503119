/*
 * Walks from the start menu through the chapters and level map into level one, checks its target
 * card, then plays the hinted move and checks that it scores and spends one move.
 */
using UnityEngine;
using Xunit;

public class StartTests : Play
{
	[Fact]
	public void MenuToLevelOneAndAScoringSwap()
	{
		Start();
		Assert.Equal("LevelMenu", EngineHost.SceneName);
		TapOn("PlayButton");
		Game.Wait(2);
		Assert.Equal("Chapters", EngineHost.SceneName);
		TapButtonIn("ClassicBoards0");
		Game.Wait(2);
		Assert.Equal("LevelMap", EngineHost.SceneName);
		TapButtonIn("Level0Star");
		Game.Wait(4);
		Assert.Equal("LevelGame", EngineHost.SceneName);
		Assert.Equal(1, Board.getLevel());
		Assert.True(Shows("Target Score: 600"));
		CloseCards();
		int moves = Board.getMoves();
		PlayHint();
		// The check is at least 30 because a three-fruit match gives 30 and any cascade only adds
		// more.
		Assert.True(Board.getScore() >= 30);
		Assert.Equal(moves - 1, Board.getMoves());
	}
}
