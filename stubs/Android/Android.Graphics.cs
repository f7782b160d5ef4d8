// Stand-in for Android.Graphics (see README): colours as ARGB integers.
namespace Android.Graphics
{
	public struct Color
	{
		private readonly int argb;

		public Color(int argb) { this.argb = argb; }

		public static Color Transparent => new Color(0);
		public static Color Black => ParseColor("#000000");
		public static Color Green => ParseColor("#00FF00");
		public static Color DarkGreen => ParseColor("#006400");
		public static Color Red => ParseColor("#FF0000");
		public static Color DarkRed => ParseColor("#8B0000");

		/// <summary>
		/// Only hex forms are read here, while Android's ParseColor also accepts colour names such
		/// as red.
		/// </summary>
		public static Color ParseColor(string colorString)
		{
			uint value = System.Convert.ToUInt32(colorString.Substring(1), 16);
			return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
		}

		public static implicit operator int(Color color) { return color.argb; }

		public override string ToString() { return "#" + argb.ToString("X8"); }
	}

	public class Paint { }
}
