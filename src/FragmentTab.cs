using Android.OS;
using Android.Views;

namespace lanraVel
{
    /// <summary>
    /// Pagina del ViewPager del PADViewer: mostra la risorsa che le viene data
    /// (negli Arguments, che il sistema ridà alla pagina quando la ricrea)
    /// </summary>
    public class FragmentTab : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// The system recreates fragments through this empty constructor; the page layout id then
        /// comes back from the saved Arguments.
        /// </summary>
        public FragmentTab() { }

        public FragmentTab(int Page)
        {
            Arguments = new Bundle();
            Arguments.PutInt("Page", Page);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Arguments.GetInt("Page"), container, false);
        }
    }
}
