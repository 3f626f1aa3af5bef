// Stand-in for the Android host: the Android Support library types the app uses.
using Android.App;
using Android.Content.Res;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
        // The toolbar stays as the app set it up.
        public void SetSupportActionBar(Widget.Toolbar toolbar)
        {
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Views.ViewGroup
    {
        public string Title { get; set; }

        public string Subtitle { get; set; }

        // Host-facing: the colour given to SetTitleTextColor (ARGB).
        public int TitleTextColor { get; private set; }

        public void SetTitleTextColor(int color) => TitleTextColor = color;
    }
}

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : Android.Widget.ImageView
    {
        public ColorStateList BackgroundTintList { get; set; }
    }
}
