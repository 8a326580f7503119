using UnityEngine;

namespace AssemblyCSharp
{
	/// <summary>
	/// Message to be displayed on GUI.
	/// </summary>
	public struct GuiMessage {
		public string message;
		public float delay;
		public Color color;
		public int frames;
		/// <summary>
		/// The callback is stored as a string name, not a delegate.
		/// </summary>
		public string callback;
	}
}
