/*
 * Reports whether a value lies within 1e-9 of zero on either side, e.g. 5e-10.
 */
using System;

namespace ElteVex.Pointers.Implementation
{
    class MathHelper
    {
        public static bool EqualsZero(double val)
        {
            if (Math.Abs(val) < 1e-09)
                return true;
            return false;
        }
    }
}
