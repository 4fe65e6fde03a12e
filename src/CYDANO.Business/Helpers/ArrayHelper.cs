/*
 * Tells whether two arrays have the same length and equal elements at each index, comparing them
 * with object.Equals; a null array throws, and a null element matches only null.
 */
using System;

namespace CYDANO.Business.Helpers
{
    public class ArrayHelper
    {
        public static bool AreArraysEquals(Array a, Array b)
        {
            if (a == null) { throw new ArgumentNullException("a"); }
            if (b == null) { throw new ArgumentNullException("b"); }

            if (a.Length != b.Length) { return false; }

            for (int i = 0; i < a.Length; i++)
            {
                if (! (object.Equals(a.GetValue(i), b.GetValue(i))))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
