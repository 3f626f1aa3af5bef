// Stand-in for the Android host: colours, bitmaps and drawables.
using System;
using System.Globalization;

namespace Android.Graphics
{
    // An ARGB colour.
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color Transparent => new Color(0);

        public int ToArgb() => argb;

        public static implicit operator int(Color color) => color.argb;

        // "#RRGGBB" or "#AARRGGBB"; anything else throws, as Android's IllegalArgumentException.
        public static Color ParseColor(string colorString)
        {
            // Colour names such as "red", which Android's parseColor accepts, throw here.
            if (colorString == null || colorString.Length != 7 && colorString.Length != 9 || colorString[0] != '#'
                || !uint.TryParse(colorString.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
            {
                throw new ArgumentException("Unknown color: " + colorString);
            }
            return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
        }

        public override string ToString() => "#" + argb.ToString("X8");
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// The bytes are copied but not decoded, so invalid image data still yields a Bitmap here.
        /// Android returns null for it.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) =>
            new Bitmap(data.AsSpan(offset, length).ToArray());
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(string resourceName)
        {
            ResourceName = resourceName;
        }

        // Host-facing: the name of the drawable resource (e.g. "redLedOn"); null for a bitmap.
        public string ResourceName { get; }
    }

    public class BitmapDrawable : Drawable
    {
        internal BitmapDrawable(Bitmap bitmap) : base(null)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }
}
