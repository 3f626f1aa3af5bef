// Stand-in for the Android host: the widgets the app's layouts use, and the list adapter base.
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; }
    }

    public class ImageView : View
    {
        // The drawable shown (with its resource name); null when none.
        public Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bm) => Drawable = new BitmapDrawable(bm);

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        // An unknown id shows nothing, as on Android.
        public void SetImageResource(int resId)
        {
            string name = AppPackage.Name("Drawable", resId);
            Drawable = name == null ? null : new Drawable(name);
        }
    }

    public class ListView : ViewGroup
    {
        public BaseAdapter Adapter { get; set; }
    }

    // The host renders rows by calling GetView itself.
    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void NotifyDataSetChanged()
        {
        }
    }
}
