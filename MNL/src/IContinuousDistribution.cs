/*
 * Declares the members the distribution classes implement, plus the argument checks their
 * SetParameters overloads share. Each check throws ArgumentException before the caller writes any
 * field, so a rejected call leaves the old parameters in place, and NelderMead reads that
 * exception as +infinity.
 */
using System;

namespace MNL
{
    //--------------------------------------------------------------------------------
    // The members ParameterSolver uses on every continuous distribution it fits.
    //--------------------------------------------------------------------------------
    public interface IContinuousDistribution
    {
        double[] GetParameters();
        void SetParameters(double[] parameters);
        double CDF(double x);
        double CDFInverse(double p);
        double Mean();
        double Variance();
    }

    //--------------------------------------------------------------------------------
    // The checks shared by the two-parameter distributions' SetParameters.
    //--------------------------------------------------------------------------------
    internal static class DistributionParameters
    {
        internal static void CheckTwoParameters(double[] parameters)
        {
            // Only the count is checked, not the values; for example, {1, 2, 3} gives "Called with
            // 3 arguments."
            if (parameters.Length != 2)
            {
                string msg = string.Format(
                    "SetParameters takes 2 arguments. Called with {0} arguments.",
                    parameters.Length);
                throw new ArgumentException(msg);
            }
        }

        // Both parameters must be positive; what names them in the message.
        internal static void CheckBothPositive(string what, double first, double second)
        {
            // Zero is rejected as well as negatives, and one bad value rejects the pair.
            if (first <= 0 || second <= 0)
            {
                string msg = string.Format(
                    "Error: {0} must be positive. Was given {1} and {2}.",
                    what,
                    first,
                    second);
                throw new ArgumentException(msg);
            }
        }
    }
}
