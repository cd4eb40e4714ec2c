/*
 * Orders content-kind names so that "Page" sorts ahead of both "Block" and "Other", which
 * alphabetical order would not do for "Block". Every other pair falls back to culture-sensitive
 * string comparison.
 */
namespace Garveno.Translate
{
    using System.Collections.Generic;

    /// <summary>
    /// Type priority comparer
    /// </summary>
    public class TypePriorityComparer : IComparer<string>
    {
        /// <summary>
        /// Compares the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public int Compare(string x, string y)
        {
            // Page first
            if (x == "Page" && y == "Block")
            {
                return -1;
            }
            if (x == "Block" && y == "Page")
            {
                return 1;
            }

            if (x == "Page" && y == "Other")
            {
                return -1;
            }
            if (x == "Other" && y == "Page")
            {
                return 1;
            }

            // For example, "Block" against "Other" gives a negative value, so blocks come after
            // pages but before other kinds.
            return string.Compare(x, y);
        }
    }
}
