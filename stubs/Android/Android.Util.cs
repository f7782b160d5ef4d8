// Stand-in for Android.Util (see README): the device's display, 1080x1920 at density 2.625.
namespace Android.Util
{
	public class DisplayMetrics
	{
		public int WidthPixels { get; } = 1080;
		public int HeightPixels { get; } = 1920;
		public float Density { get; } = 2.625f;
	}
}
