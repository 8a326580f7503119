// Stands in for the Unity engine: immediate-mode GUI. Nothing is drawn: each Label, DrawTexture and Button
// of the frame is recorded in EngineHost.Drawn (the renderer's stand-in). A Button returns true once, on the
// frame the mouse is released inside it, for the first button hit in OnGUI order (front-most screen first).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	// Style settings are kept as set; nothing is drawn with them.
	public class GUIStyle
	{
		public Font font;
		public int fontSize;
		public TextAnchor alignment;
		public bool wordWrap;
		public RectOffset padding = new RectOffset();
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI
	{
		static MonoBehaviour current;
		static bool tapReady;
		static Vector2 tapAt;
		static readonly List<Rect> groups = new List<Rect>();

		public static Color color = Color.white;

		// The depth of the script whose OnGUI is running; the engine orders OnGUI calls by each script's last depth.
		public static int depth
		{
			get { return current == null ? 0 : current.guiDepth; }
			set { if (current != null) current.guiDepth = value; }
		}

		internal static void BeginFrame(bool released, Vector2 at) { tapReady = released; tapAt = at; }

		internal static void BeginBehaviour(MonoBehaviour b)
		{
			current = b;
			groups.Clear();
			color = Color.white;
		}

		static Rect Absolute(Rect r)
		{
			if (groups.Count == 0) return r;
			Rect g = groups[groups.Count - 1];
			return new Rect(r.x + g.x, r.y + g.y, r.width, r.height);
		}

		// Records what is drawn, clipped to the enclosing groups as Unity clips it; nothing if all of it is clipped.
		static void Record(string kind, string text, Rect r)
		{
			Rect a = Absolute(r);
			foreach (Rect g in groups)
			{
				float x0 = System.Math.Max(a.xMin, g.xMin), y0 = System.Math.Max(a.yMin, g.yMin);
				a = new Rect(x0, y0, System.Math.Min(a.xMax, g.xMax) - x0, System.Math.Min(a.yMax, g.yMax) - y0);
			}
			if (groups.Count > 0 && (a.width <= 0f || a.height <= 0f)) return;
			EngineHost.Drawn.Add(new Drawn { Kind = kind, Text = text ?? "", Rect = a });
		}

		// Rectangles inside a group are relative to it, and clipped by it.
		public static void BeginGroup(Rect position) { groups.Add(Absolute(position)); }
		public static void EndGroup() { if (groups.Count > 0) groups.RemoveAt(groups.Count - 1); }

		public static void Label(Rect position, string text) { Record("label", text, position); }
		public static void Label(Rect position, string text, GUIStyle style) { Record("label", text, position); }

		public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill, true, 0f); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { DrawTexture(position, image, scaleMode, true, 0f); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { DrawTexture(position, image, scaleMode, alphaBlend, 0f); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
		{
			if (image != null) Record("texture", image.name, position);
		}

		public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), null); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
		public static bool Button(Rect position, Texture image) { return Button(position, new GUIContent(image), null); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, new GUIContent(image), style); }
		public static bool Button(Rect position, GUIContent content) { return Button(position, content, null); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			string text = content.text;
			if (string.IsNullOrEmpty(text))
			{
				if (content.image != null) text = content.image.name;
				else if (style != null && style.normal.background != null) text = style.normal.background.name;
			}
			Record("button", text, position);
			if (!tapReady || !Absolute(position).Contains(tapAt)) return false;
			foreach (Rect g in groups) if (!g.Contains(tapAt)) return false;
			tapReady = false;
			return true;
		}
	}
}
