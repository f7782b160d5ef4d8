// Stand-in for Android.Views.Animations (see README): a rotation stays on its view at its end angle.
namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		public const int Infinite = -1;

		public long Duration { get; set; }
		public IInterpolator Interpolator { get; set; }
		public bool FillAfter { get; set; }
		public bool FillEnabled { get; set; }

		public void Cancel() { }
	}

	public class RotateAnimation : Animation
	{
		internal readonly float ToDegrees;

		public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { ToDegrees = toDegrees; }
	}

	public interface IInterpolator { }

	public class LinearInterpolator : IInterpolator { }

	public enum Dimension { RelativeToSelf = 1 }
}
