/*
 * Builds the pager adapter's pages once, in the constructor, as image fragments picked by the
 * screen height in dp, with the DS flag adding one extra page in three of the four height bands.
 * GetItem hands back the fragment held in the field for each position, and Count reports
 * totalPages, which always matches the number of fields filled.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.OS;

namespace lanraVel
{
    public class PADViewerAdapter : Android.Support.V4.App.FragmentPagerAdapter
    {
        private int totalPages = 1;
        private FragmentTab p0, p1, p2, p3, p4;

        public PADViewerAdapter(Android.Support.V4.App.FragmentManager fragmentManager, bool DS) : base(fragmentManager)
        {

            DisplayMetrics displayMetrics = Application.Context.Resources.DisplayMetrics;
            // Example: 1920 px at density 3 gives 640 dp, which falls in the third band.
            int ScreenHeight = ConvertPixelsToDp(displayMetrics.HeightPixels);

            // Bands are checked from smallest to largest, and each returns early, so only one set
            // of fields is filled.
            if (ScreenHeight <= 480)
            {
                totalPages = 4;
                p0 = new FragmentTab(Resource.Drawable.tab1);
                p1 = new FragmentTab(Resource.Drawable.tab2);
                p2 = new FragmentTab(Resource.Drawable.tab3);
                p3 = new FragmentTab(Resource.Drawable.tab4);
                if (DS == true)
                {
                    totalPages = 5;
                    p4 = new FragmentTab(Resource.Drawable.tab5);
                }

                return;
            }
            if (ScreenHeight <= 550)
            {
                totalPages = 2;
                p0 = new FragmentTab(Resource.Drawable.tab2b);
                p1 = new FragmentTab(Resource.Drawable.tab3b);
                if (DS == true)
                {
                    totalPages = 3;
                    p2 = new FragmentTab(Resource.Drawable.tab4b);
                }
                return;
            }
            // In this band DS adds no page.
            if (ScreenHeight <= 640)
            {
                totalPages = 2;
                p0 = new FragmentTab(Resource.Drawable.t1);
                p1 = new FragmentTab(Resource.Drawable.tab2c);
                return;
            }
            else
            {
                // Taller than 640 dp: a single screen image.
                totalPages = 1;
                p0 = new FragmentTab(Resource.Drawable.screen);
                if (DS == true)
                {
                    totalPages = 2;
                    p1 = new FragmentTab(Resource.Drawable.screendual);
                }
            }

        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return this.p0;
                case 1:
                    return this.p1;
                case 2:
                    return p2;
                case 3:
                    return p3;
                case 4:
                    return p4;
                // Positions past the fifth page give null.
                default:
                    return null;
            }
        }

        public override int Count => totalPages;

        private int ConvertPixelsToDp(float pixelValue)
        {
            // The cast truncates, so 1000 px at density 2.625 gives 380 dp, not 381.
            var dp = (int)(pixelValue / Application.Context.Resources.DisplayMetrics.Density);
            return dp;
        }


    }
}
