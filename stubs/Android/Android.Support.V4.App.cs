// Stand-in for Android Support v4's Android.Support.V4.App (see README): only what lanraVel calls.
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
	public class FragmentActivity : Android.App.Activity
	{
		public FragmentManager SupportFragmentManager { get; } = new FragmentManager();
	}

	public class FragmentManager { }

	public class Fragment : Java.Lang.Object
	{
		public Bundle Arguments { get; set; }

		public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
	}

	public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		/// <summary>
		/// This stub ignores fm; Android's adapter adds page fragments through it.
		/// </summary>
		public FragmentPagerAdapter(FragmentManager fm) { }

		public abstract Fragment GetItem(int position);
	}
}
