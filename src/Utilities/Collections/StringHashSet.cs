/*
 * Makes a Set in which two strings are the same member when they match ordinally ignoring case,
 * while any other objects keep default equality.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>A set of strings (e.g. object type names) that ignores case.</summary>
    public class StringHashSet : Set
    {
        public StringHashSet() : base(0, new IgnoreCaseComparer())
        {
        }

        private sealed class IgnoreCaseComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                string left = x as string;
                string right = y as string;
                if (left != null && right != null)
                {
                    return StringComparer.OrdinalIgnoreCase.Equals(left, right);
                }
                return object.Equals(x, y);
            }

            public int GetHashCode(object o)
            {
                string s = o as string;
                // Strings hash case-insensitively so "Abc" and "ABC" reach the same bucket,
                // consistent with Equals; null hashes to 0.
                return s != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(s) : (o == null ? 0 : o.GetHashCode());
            }
        }
    }
}
