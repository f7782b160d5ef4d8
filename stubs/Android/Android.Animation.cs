// Stand-in for Android.Animation (see README): an animator leaves its target at the last value.
using Android.Widget;

namespace Android.Animation
{
	public interface ITypeEvaluator { }

	public class ArgbEvaluator : ITypeEvaluator { }

	public enum ValueAnimatorRepeatMode { Reverse = 2 }

	public class ObjectAnimator
	{
		private Java.Lang.Object target;
		private Java.Lang.Object last;

		public static ObjectAnimator OfObject(Java.Lang.Object target, string propertyName, ITypeEvaluator evaluator, params Java.Lang.Object[] values)
		{
			return new ObjectAnimator { target = target, last = values[values.Length - 1] };
		}

		public ObjectAnimator SetDuration(long duration) { return this; }
		public void SetRepeatMode(ValueAnimatorRepeatMode value) { }
		public void SetRepeatCount(int value) { }
		public void Start() { ((TextView)target).SetTextColor(new Android.Graphics.Color((int)last.Value)); }
	}
}
