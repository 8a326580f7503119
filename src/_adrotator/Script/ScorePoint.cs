/*
 * A score value with a float x and y position, seconds and a colour.
 */
using UnityEngine;

namespace AssemblyCSharp
{
	public struct ScorePoint {
		public int score;
		public float x;
		public float y;
		public float seconds;
		public Color color;
	}
}
