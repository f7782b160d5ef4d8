using Android.OS;
using Android.Views;

namespace lanraVel
{
    /// <summary>
    /// Pagina del ViewPager del PADViewer: mostra la risorsa che le viene data
    /// </summary>
    public class FragmentTab : Android.Support.V4.App.Fragment
    {
        private int Page;

        public FragmentTab(int Page) { this.Page = Page; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Page, container, false);
        }
    }
}
