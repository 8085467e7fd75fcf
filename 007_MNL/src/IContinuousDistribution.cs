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
}
