/*
 * A pair of integer x and y coordinates, copied by value.
 */
namespace AssemblyCSharp
{
	public struct Grid {
		public int x;
		public int y;
	}
}
