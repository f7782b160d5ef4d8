// Stand-in for Android.Animation (see README): an animator leaves its target at the last value;
// one that repeats without end sets it again at each frame the screen draws, until it is cancelled.
using System.Collections.Generic;
using Android.Widget;

namespace Android.Animation
{
	public interface ITypeEvaluator { }

	public class ArgbEvaluator : ITypeEvaluator { }

	public enum ValueAnimatorRepeatMode { Reverse = 2 }

	public class ObjectAnimator
	{
		internal static readonly List<ObjectAnimator> Running = new List<ObjectAnimator>();
		private Java.Lang.Object target;
		private Java.Lang.Object last;
		private int repeatCount;

		/// <summary>
		/// Sets text colour whatever property was named; Android animates the named property.
		/// </summary>
		public static ObjectAnimator OfObject(Java.Lang.Object target, string propertyName, ITypeEvaluator evaluator, params Java.Lang.Object[] values)
		{
			return new ObjectAnimator { target = target, last = values[values.Length - 1] };
		}

		public ObjectAnimator SetDuration(long duration) { return this; }
		public void SetRepeatMode(ValueAnimatorRepeatMode value) { }
		public void SetRepeatCount(int value) { repeatCount = value; }
		public void Cancel() { Running.Remove(this); }

		public void Start()
		{
			Frame();
			if (repeatCount == Views.Animations.Animation.Infinite) { Running.Add(this); }
		}

		internal void Frame() { ((TextView)target).SetTextColor(new Android.Graphics.Color((int)last.Value)); }
	}
}
