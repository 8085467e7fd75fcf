using System;

namespace MNL
{
    //--------------------------------------------------------------------------------
    // Root finding for a FunctionOfOneVariable
    //--------------------------------------------------------------------------------
    public static class RootFinding
    {
        /// <summary>
        /// Finds a root of f in [left, right] by bisection, to within tolerance in x.
        /// f must change sign on the interval, in either direction.
        /// </summary>
        public static double Bisect(
            FunctionOfOneVariable f,
            double left,
            double right,
            double tolerance)
        {
            double fLeft = f.Invoke(left);
            double fRight = f.Invoke(right);
            if (fLeft == 0.0) return left;
            if (fRight == 0.0) return right;
            if ((fLeft > 0) == (fRight > 0))
            {
                string msg = string.Format(
                    "Bisect requires a sign change: f({0}) = {1}, f({2}) = {3}.",
                    left, fLeft, right, fRight);
                throw new ArgumentException(msg);
            }

            while (Math.Abs(right - left) > tolerance)
            {
                double mid = 0.5 * (left + right);
                double fMid = f.Invoke(mid);
                if (fMid == 0.0 || mid == left || mid == right) return mid;
                // keep the half on which the sign still changes
                if ((fMid > 0) == (fLeft > 0))
                {
                    left = mid;
                    fLeft = fMid;
                }
                else
                {
                    right = mid;
                }
            }
            return 0.5 * (left + right);
        }
    }
}
