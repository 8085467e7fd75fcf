using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // Log Normal Distribution: ln X is normal with mean mu and standard deviation sigma
    //
    // CDF(x) = Phi((ln x - mu)/sigma), x > 0
    //--------------------------------------------------------------------------------
    public class LogNormalDistribution : IContinuousDistribution
    {
        // parameters of ln X; sigma must stay positive
        private double m_mu;
        private double m_sigma;

        public LogNormalDistribution(double mu, double sigma)
        {
            SetParameters(mu, sigma);
        }

        #region Functions to set parameters
        public void SetParameters(double mu, double sigma)
        {
            if (sigma <= 0)
            {
                string msg = string.Format(
                    "Error: Sigma must be positive. Was given {0}",
                    sigma);
                throw new ArgumentException(msg);
            }
            m_mu = mu;
            m_sigma = sigma;
        }

        public void SetParameters(double[] parameters)
        {
            DistributionParameters.CheckTwoParameters(parameters);
            SetParameters(parameters[0], parameters[1]);
        }

        public double[] GetParameters()
        {
            return new double[] { m_mu, m_sigma };
        }
        #endregion

        #region Virtual functions required in base class

        /// <summary>
        /// The cumulative distribution function for the distribution
        /// </summary>
        public double CDF(double x)
        {
            if (x <= 0.0) return 0.0;
            return new NormalDistribution(m_mu, m_sigma).CDF(Math.Log(x));
        }

        /// <summary>
        /// The inverse cumulative distribution function
        /// </summary>
        public double CDFInverse(double p)
        {
            return Math.Exp(new NormalDistribution(m_mu, m_sigma).CDFInverse(p));
        }

        /// <summary>
        /// Distribution's mean
        /// </summary>
        public double Mean()
        {
            return Math.Exp(m_mu + 0.5 * m_sigma * m_sigma);
        }

        /// <summary>
        /// Distribution's variance
        /// </summary>
        public double Variance()
        {
            double sigmaSquared = m_sigma * m_sigma;
            return (Math.Exp(sigmaSquared) - 1.0) * Math.Exp(2.0 * m_mu + sigmaSquared);
        }
        #endregion
    }
}
