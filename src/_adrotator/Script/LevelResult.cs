/*
 * Per-level record of level number, score, stars earned and seconds.
 */
namespace AssemblyCSharp
{
	public struct LevelResult 
	{
		public int levelNumber;
		public int score;
		public int stars;
		public int seconds;
	}
}
