// Stand-in for Android.Views.InputMethods (see README): only what lanraVel calls.
namespace Android.Views.InputMethods
{
	public enum ImeAction { Done = 6 }
}
