using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // Normal Distribution
    //
    // PDF(x) = exp(-((x - mean)/sd)^2 / 2) / (sd sqrt(2 pi))
    // CDF(x) = erfc(-(x - mean)/(sd sqrt(2))) / 2
    //--------------------------------------------------------------------------------
    public class NormalDistribution : IContinuousDistribution
    {
        // parameters of the distribution; the standard deviation must stay positive
        private double m_mean;
        private double m_standardDeviation;

        public NormalDistribution(double mean, double standardDeviation = 1.0)
        {
            SetParameters(mean, standardDeviation);
        }

        #region Functions to set parameters
        public void SetParameters(double mean, double standardDeviation)
        {
            if (standardDeviation <= 0)
            {
                string msg = string.Format(
                    "Error: Standard deviation must be positive. Was given {0}",
                    standardDeviation);
                throw new ArgumentException(msg);
            }
            m_mean = mean;
            m_standardDeviation = standardDeviation;
        }

        public void SetParameters(double[] parameters)
        {
            DistributionParameters.CheckTwoParameters(parameters);
            SetParameters(parameters[0], parameters[1]);
        }

        public double[] GetParameters()
        {
            return new double[] { m_mean, m_standardDeviation };
        }
        #endregion

        #region Virtual functions required in base class

        /// <summary>
        /// The cumulative distribution function for the distribution
        /// </summary>
        public double CDF(double x)
        {
            // erfc keeps precision in the lower tail, where 1 + erf would cancel
            return 0.5 * MathNet.Numerics.SpecialFunctions.Erfc(
                -(x - m_mean) / (m_standardDeviation * Math.Sqrt(2.0)));
        }

        /// <summary>
        /// The inverse cumulative distribution function
        /// </summary>
        public double CDFInverse(double p)
        {
            if (p <= 0.0) return Double.NegativeInfinity;
            if (p >= 1.0) return Double.PositiveInfinity;
            // Example: p = 0.975 gives mean + 1.95996 sd.
            return m_mean - m_standardDeviation * Math.Sqrt(2.0)
                * MathNet.Numerics.SpecialFunctions.ErfcInv(2.0 * p);
        }

        /// <summary>
        /// Distribution's mean
        /// </summary>
        public double Mean()
        {
            return m_mean;
        }

        /// <summary>
        /// Distribution's variance
        /// </summary>
        public double Variance()
        {
            return m_standardDeviation * m_standardDeviation;
        }
        #endregion
    }
}
