/*
 * Holds small string helpers. One method turns an asset location into the bare map name that
 * Preferences puts in its "needed" dialog titles; the static ones edit strings and need no map.
 * H3TagSorter orders tags by path for sort methods that take a non-generic IComparer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace H3UtilityToolkit.Misc
{
    public class MiscUtilities
    {
        // Fields
        private Map __map__;

        // Properties
        public Map Map { get { return __map__; } set { __map__ = value; } }

        // Constructors
        public MiscUtilities(Map map)
        {
            this.Map = map;
        }

        // Methods
        public string GetMapNameFromAssetLocation(AssetLocation assetLoc)
        {
            switch (assetLoc)
            {
                case AssetLocation.Internal:
                    // This is the open map's name without its folder and extension. The shared
                    // locations use fixed names, and an unknown value gives empty.
                    return Path.GetFileNameWithoutExtension(Map.FileName);
                case AssetLocation.MainMenu:
                    return "mainmenu";
                case AssetLocation.MPShared:
                    return "shared";
                case AssetLocation.SPShared:
                    return "campaign";
                default:
                    return string.Empty;
            }
        }
        public static string RemoveIllegalFileNameChars(string fileName)
        {
            StringBuilder sb = new StringBuilder(fileName);
            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();

            // Each character is checked against the whole invalid set and replaced with '_', so
            // the length stays the same. On Windows "a:b?c" becomes "a_b_c".
            for (int x = 0; x < sb.Length; x++)
            for (int y = 0; y < invalidChars.Length; y++)
            {
                if (sb[x] == invalidChars[y])
                    sb[x] = '_';
            }

            return sb.ToString();
        }
        /// <summary>
        /// Upper-cases the one character at index, using the current culture. CapitaliseLetter(2,
        /// "abcd") takes the middle branch and gives "abCd". An index below 0 or past the end makes
        /// Substring throw, and a null string throws at Length.
        /// </summary>
        public static string CapitaliseLetter(int index, string str)
        {
            // Edge cases
            if (str.Length == 0)
                return string.Empty;

            // Regular cases
            else if (index == 0)
            {
                return str.Substring(0, 1).ToUpper() + str.Substring(1);
            }
            else if (index == str.Length - 1)
            {
                return str.Substring(0, index) + str.Substring(index, 1).ToUpper();
            }
            else
            {
                return str.Substring(0, index) + str.Substring(index, 1).ToUpper() + str.Substring(index + 1);
            }
        }
        /// <summary>
        /// Mirrors CapitaliseLetter with ToLower and accepts the same index range.
        /// </summary>
        public static string LowerCaseLetter(int index, string str)
        {
            // Edge cases
            if (str.Length == 0)
                return string.Empty;

            // Regular cases
            else if (index == 0)
            {
                return str.Substring(0, 1).ToLower() + str.Substring(1);
            }
            else if (index == str.Length - 1)
            {
                return str.Substring(0, index) + str.Substring(index, 1).ToLower();
            }
            else
            {
                return str.Substring(0, index) + str.Substring(index, 1).ToLower() + str.Substring(index + 1);
            }
        }
    }

    public class H3TagSorter : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            // Both arguments are cast to Essentials.Tag, so any other object throws. Paths compare
            // with string.CompareTo, which is culture-sensitive.
            return ((Essentials.Tag)x).Path.CompareTo(((Essentials.Tag)y).Path);
        }
    }
}
