/*
 * A value pair of an event name and a float delay.
 */
namespace AssemblyCSharp
{
	public struct GameEvent 
	{
		public string name;
		public float delay;
	}
}
