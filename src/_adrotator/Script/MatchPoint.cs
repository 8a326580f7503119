namespace AssemblyCSharp
{
	/// <summary>
	/// Match Point. Contains column, row and tag
	/// of a point that hit the match criteria.
	/// </summary>
	public struct MatchPoint {
		public int column;
		public int row;
		/// <summary>
		/// The tag is what the match criteria compare at this cell.
		/// </summary>
		public string tag;
	}
}
