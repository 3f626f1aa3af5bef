/*
 * Extension helpers that read an enum value's Description attribute, parse a bracketed,
 * comma-separated list of numbers into bytes, and split a sequence on a delimiter subsequence. The
 * methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.ComponentModel;

namespace PrineVio.NFC.Droid.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// The lookup uses the field named by ToString. Values that name no single member, such as
        /// flag combinations or undefined numbers, find no member or attribute, so the plain
        /// ToString text is returned.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (!value.GetType().IsEnum)
                throw new ArgumentException("Object is not an Enumeration");

            MemberInfo[] memInfo = value.GetType().GetMember(value.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false).ToArray();
                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }

            return value.ToString();
        }

        public static byte[] HttpResponseContentToByteArray(this string arg)
        {
            IList<byte> byteList = new List<byte>();

            // For "[1, 255]" the items are "1" and " 255". Convert.ToByte accepts the surrounding
            // space but throws on values over 255 and on non-numeric text.
            var byteString = arg.Replace("[", string.Empty).Replace("]", string.Empty).Split(',');

            foreach (var item in byteString)
            {
                byteList.Add(Convert.ToByte(item));
            }

            return byteList.ToArray();
        }

        /// <summary>
        /// At each position, a delimiter match closes the current group and the delimiter is
        /// skipped; otherwise one element joins the group. Source 1,0,2,0 with delimiter 0 yields
        /// [1], then [2], then a final empty group, which is always emitted.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> source, IEnumerable<T> delimiter)
        {
            var result = new List<T>();
            var pos = 0;
            while (pos < source.Count())
            {
                var success = true;
                var length = delimiter.Count();
                for (var i = 0; i < length; i++)
                {
                    if (source.Count() <= pos + i || !EqualityComparer<T>.Default.Equals(source.ElementAt(pos + i), delimiter.ElementAt(i)))
                    {
                        success = false;
                        break;
                    }
                }

                if (success)
                {
                    // A copy is handed out, as the list is cleared and refilled for the next group.
                    yield return result.ToList();
                    result.Clear();
                    pos += length;
                }
                else
                {
                    result.Add(source.ElementAt(pos));
                    pos++;
                }
            }

            yield return result.Select(x => x);
        }
    }
}
