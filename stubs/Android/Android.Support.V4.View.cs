// Stand-in for Android Support v4's Android.Support.V4.View (see README): the pager holds every page's view.
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
	}

	public class ViewPager : ViewGroup
	{
		private PagerAdapter adapter;

		public int OffscreenPageLimit { get; set; }

		public PagerAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter = value;
				for (int i = 0; i < value.Count; i++)
				{
					AddView(((App.FragmentPagerAdapter)value).GetItem(i).OnCreateView(new LayoutInflater(), this, null));
				}
			}
		}
	}
}
