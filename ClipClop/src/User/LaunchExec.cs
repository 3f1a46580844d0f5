/*
 * Turns the display value read from an XML node into a launch command. GetExecuteString reads the
 * value, and FindExecuteString looks it up in ExeNames. A value that exactly matches a key such as
 * "NOTEPAD" becomes its executable name and is resolved to a full path through
 * Kernel32.SearchPath. Any other value comes back as it was.
 */
using System;
using System.Text;
using System.Xml;
using CaLib.User;
using WinApi;

namespace ClipClop.User
{
    public abstract class LaunchExec
    {
        public class Pair
        {
            private readonly string key_;
            public string Key { get { return key_; } }
            private readonly string value_;
            public string Value { get { return value_; } }
            public Pair(string key, string value)
            {
                key_ = key;
                value_ = value;
            }
        }
        public static readonly Pair[] ExeNames = 
        {
            new Pair("EXPLORER", "explorer.exe"),
            new Pair("NOTEPAD", "notepad.exe"),
            new Pair("CONTROL", "control.exe"),
        };

        /// <summary>
        /// The match is exact and case-sensitive, so "NOTEPAD" becomes "notepad.exe" but "notepad"
        /// gives null. Because the whole value equals the key, the Replace call yields just the
        /// mapped name.
        /// </summary>
        public static string FindExecuteString(string value)
        {
            foreach (Pair pStr in ExeNames)
            {
                if (value.Equals(pStr.Key))
                {
                    return value.Replace(pStr.Key, pStr.Value);
                }
            }
            return null;
        }

        public static string GetExecuteString(XmlNode node)
        {
            string path  = XmlNodeHelper.GetDisplayValue(node);
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            string real   = FindExecuteString(path);
            if (!string.IsNullOrEmpty(real))
            {
                StringBuilder sb = new StringBuilder(512); 
                IntPtr filepart  = new IntPtr();
                // With a null search path, SearchPath uses the system search order and writes into
                // a buffer of 512 characters. A return of 0 means nothing was found, and then the
                // bare executable name is returned instead.
                uint ret = Kernel32.SearchPath(null, real, null,
                                                sb.Capacity, sb, out filepart);
                if (ret == 0)
                {
                    return real;
                }
                return sb.ToString();
            }
            return path;
        }
    }
}
