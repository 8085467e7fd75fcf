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
    // The argument count check of the two-parameter distributions' SetParameters(double[]).
    //--------------------------------------------------------------------------------
    internal static class DistributionParameters
    {
        internal static void CheckTwoParameters(double[] parameters)
        {
            if (parameters.Length != 2)
            {
                string msg = string.Format(
                    "SetParameters takes 2 arguments. Called with {0} arguments.",
                    parameters.Length);
                throw new ArgumentException(msg);
            }
        }
    }
}
