using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // Beta Distribution
    //
    // PDF(x) = x^(alpha-1) (1-x)^(beta-1) / B(alpha, beta) on [0, 1]
    // CDF(x) = I_x(alpha, beta), the regularized incomplete beta function
    //--------------------------------------------------------------------------------
    public class BetaDistribution : IContinuousDistribution
    {
        // parameters of the distribution; both must stay positive
        private double m_alpha;
        private double m_beta;

        public BetaDistribution(double alpha, double beta)
        {
            SetParameters(alpha, beta);
        }

        #region Functions to set parameters
        public void SetParameters(double alpha, double beta)
        {
            DistributionParameters.CheckBothPositive("Beta parameters", alpha, beta);
            m_alpha = alpha;
            m_beta = beta;
        }

        public void SetParameters(double[] parameters)
        {
            DistributionParameters.CheckTwoParameters(parameters);
            SetParameters(parameters[0], parameters[1]);
        }

        public double[] GetParameters()
        {
            return new double[] { m_alpha, m_beta };
        }
        #endregion

        #region Virtual functions required in base class

        /// <summary>
        /// The cumulative distribution function for the distribution
        /// </summary>
        public double CDF(double x)
        {
            if (x <= 0.0) return 0.0;
            if (x >= 1.0) return 1.0;
            return MathNet.Numerics.SpecialFunctions.BetaRegularized(m_alpha, m_beta, x);
        }

        /// <summary>
        /// The inverse cumulative distribution function
        /// </summary>
        public double CDFInverse(double p)
        {
            if (p <= 0.0) return 0.0;
            if (p >= 1.0) return 1.0;
            return SpecialFunctions.InvertCDF(CDF, p, 1.0);
        }

        /// <summary>
        /// Distribution's mean
        /// </summary>
        public double Mean()
        {
            return m_alpha / (m_alpha + m_beta);
        }

        /// <summary>
        /// Distribution's variance
        /// </summary>
        public double Variance()
        {
            double sum = m_alpha + m_beta;
            return m_alpha * m_beta / (sum * sum * (sum + 1.0));
        }
        #endregion
    }
}
