// Stand-in for the host client's shared extension methods (UC.Common.Extensions).
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UC.Common.Device;
using UC.Common.Device.Features;

namespace UC.Common.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Missing or unconvertible text gives the default.
        /// </summary>
        public static T ToSafe<T>(this string value, T defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static T ToSafeEnum<T>(this string value, T defaultValue) where T : struct, Enum
        {
            return Enum.TryParse<T>(value, true, out var result) ? result : defaultValue;
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string StripPrefix(this string value, string prefix, StringComparison comparison)
        {
            if (value == null || prefix.IsNullOrEmpty() || !value.StartsWith(prefix, comparison))
            {
                return value;
            }
            return value.Substring(prefix.Length);
        }

        /// <summary>
        /// The part before the first separator, or the whole text when there is none.
        /// </summary>
        public static string SplitLeft(this string value, string separator)
        {
            var index = value.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? value : value.Substring(0, index);
        }

        public static string DigitsOnly(this string value)
        {
            return new string(value.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// The element at index, or the default when the array is shorter.
        /// </summary>
        public static T Optional<T>(this T[] array, int index)
        {
            return index < array.Length ? array[index] : default;
        }

        public static string PrintProperties(this object value)
        {
            return string.Join(", ", value.GetType().GetProperties().Select(p => $"{p.Name}={p.GetValue(value)}"));
        }

        /// <summary>
        /// Splits "user@domain"; false when the text has no user and domain on both sides of an '@'.
        /// </summary>
        public static bool SplitEmailString(this string value, out string user, out string domain)
        {
            var at = value?.IndexOf('@') ?? -1;
            if (at <= 0 || at == value.Length - 1)
            {
                user = null;
                domain = null;
                return false;
            }
            user = value.Substring(0, at);
            domain = value.Substring(at + 1);
            return true;
        }

        public static string GetValueOrDefault(this NameValueCollection collection, string name)
        {
            return collection[name];
        }

        public static bool TryDeserialize<T>(this string xml, out T result)
        {
            object parsed = null;
            var ok = xml.TryDeserialize(typeof(T), ref parsed);
            result = ok ? (T)parsed : default;
            return ok;
        }

        public static bool TryDeserialize(this string xml, Type type, ref object result)
        {
            try
            {
                using var reader = new StringReader(xml);
                result = new XmlSerializer(type).Deserialize(reader);
                return result != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Splits a line at the first separator into a key and the value after it.
        /// </summary>
        public static bool ExtractKeyValue(this string line, out string key, out string value, string separator)
        {
            var index = line.IndexOf(separator, StringComparison.Ordinal);
            if (index <= 0)
            {
                key = null;
                value = null;
                return false;
            }
            key = line.Substring(0, index);
            value = line.Substring(index + separator.Length);
            return true;
        }

        public static T Cast<T>(this object value)
        {
            return (T)value;
        }

        public static ITelephonyFeature TelephonyFeature(this DeviceBase device)
        {
            return (ITelephonyFeature)device.GetFeature(FeatureType.Telephony);
        }
    }
}
