// Stand-in for Xamarin.Android's Java.Lang (see README): only what lanraVel calls.
namespace Java.Lang
{
	public class Object
	{
		internal object Value;

		public static implicit operator Object(int value) { return new Object { Value = value }; }
	}
}
