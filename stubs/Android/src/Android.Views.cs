// Stand-in for the Android host: views, the window, menus and the layout inflater over the app's layout XML.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Views here are plain objects: Window setters and SetBackgroundColor only record their values
    /// for the host to read, and nothing is drawn.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        // Host-facing: the colour given to SetBackgroundColor.
        public Color BackgroundColor { get; private set; }

        public event EventHandler Click;

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        // Raises Click; true when a handler was called.
        public bool PerformClick()
        {
            EventHandler click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        // The view with the id in this subtree; null when there is none.
        public T FindViewById<T>(int id) where T : View => id == NoId ? null : (T)FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        /// <summary>
        /// Unlike Android, which throws when the child already has a parent, this stub does no
        /// parent check and simply adds the view.
        /// </summary>
        public void AddView(View child) => children.Add(child);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (View child in children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        TranslucentStatus = 0x04000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    public class Window : Java.Lang.Object
    {
        // Host-facing: the colours and flags set on the window.
        public Color StatusBarColor { get; private set; }
        public Color NavigationBarColor { get; private set; }
        public WindowManagerFlags Flags { get; private set; }

        public void SetStatusBarColor(Color color) => StatusBarColor = color;

        public void SetNavigationBarColor(Color color) => NavigationBarColor = color;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public interface IMenu : Runtime.IJavaObject
    {
    }

    public interface IMenuItem : Runtime.IJavaObject
    {
        int ItemId { get; }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        // Creates the views that the app's layout XML names, each with its id from Resource.Id.
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Create(AppPackage.Layout(resource));
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        /// <summary>
        /// Unlike Android's inflater, which creates the named class and applies its attributes,
        /// this knows five tags, makes a plain ViewGroup for any other tag, and reads only
        /// android:id.
        /// </summary>
        View Create(XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "TextView":
                    view = new TextView();
                    break;
                case "ImageView":
                    view = new ImageView();
                    break;
                case "ListView":
                    view = new ListView();
                    break;
                case "android.support.v7.widget.Toolbar":
                    view = new Toolbar();
                    break;
                case "android.support.design.widget.FloatingActionButton":
                    view = new FloatingActionButton();
                    break;
                default:
                    view = new ViewGroup();
                    break;
            }

            // android:id="@+id/name"
            string id = (string)element.Attribute(AppPackage.AndroidNs + "id");
            if (id != null)
            {
                int value = AppPackage.Id("Id", id.Substring(id.IndexOf('/') + 1));
                view.Id = value == 0 ? View.NoId : value;
            }

            if (view is ViewGroup group)
            {
                foreach (XElement child in element.Elements())
                {
                    group.AddView(Create(child));
                }
            }
            return view;
        }
    }
}
