using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // Inverse Gamma Distribution: X = 1/Y with Y gamma of shape a and scale 1/b
    //
    // PDF(x) = b^a x^(-a-1) exp(-b/x) / Gamma(a), x > 0
    // CDF(x) = Q(a, b/x), the regularized upper incomplete gamma function
    //--------------------------------------------------------------------------------
    public class InverseGammaDistribution : IContinuousDistribution
    {
        // shape a and scale b; both must stay positive
        private double m_shape;
        private double m_scale;

        public InverseGammaDistribution(double shape, double scale)
        {
            SetParameters(shape, scale);
        }

        #region Functions to set parameters
        public void SetParameters(double shape, double scale)
        {
            DistributionParameters.CheckBothPositive("Inverse gamma shape and scale", shape, scale);
            m_shape = shape;
            m_scale = scale;
        }

        public void SetParameters(double[] parameters)
        {
            DistributionParameters.CheckTwoParameters(parameters);
            SetParameters(parameters[0], parameters[1]);
        }

        public double[] GetParameters()
        {
            return new double[] { m_shape, m_scale };
        }
        #endregion

        #region Virtual functions required in base class

        /// <summary>
        /// The cumulative distribution function for the distribution
        /// </summary>
        public double CDF(double x)
        {
            if (x <= 0.0) return 0.0;
            return MathNet.Numerics.SpecialFunctions.GammaUpperRegularized(m_shape, m_scale / x);
        }

        /// <summary>
        /// The inverse cumulative distribution function
        /// </summary>
        public double CDFInverse(double p)
        {
            if (p <= 0.0) return 0.0;
            if (p >= 1.0) return Double.PositiveInfinity;
            // P(X <= x) = p is P(Y >= 1/x) = p for the reciprocal gamma variate Y.
            return 1.0 / new GammaDistribution(m_shape, 1.0 / m_scale).CDFInverse(1.0 - p);
        }

        /// <summary>
        /// Distribution's mean; infinite for shape <= 1
        /// </summary>
        public double Mean()
        {
            if (m_shape <= 1.0) return Double.PositiveInfinity;
            return m_scale / (m_shape - 1.0);
        }

        /// <summary>
        /// Distribution's variance; infinite for shape <= 2
        /// </summary>
        public double Variance()
        {
            if (m_shape <= 2.0) return Double.PositiveInfinity;
            return m_scale * m_scale
                / ((m_shape - 1.0) * (m_shape - 1.0) * (m_shape - 2.0));
        }
        #endregion
    }
}
