using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // Gamma Distribution
    //
    // PDF(x) = x^(shape-1) exp(-x/scale) / (Gamma(shape) scale^shape), x > 0
    // CDF(x) = P(shape, x/scale), the regularized lower incomplete gamma function
    //--------------------------------------------------------------------------------
    public class GammaDistribution : IContinuousDistribution
    {
        // parameters of the distribution; both must stay positive
        private double m_shape;
        private double m_scale;

        public GammaDistribution(double shape, double scale)
        {
            SetParameters(shape, scale);
        }

        #region Functions to set parameters
        public void SetParameters(double shape, double scale)
        {
            DistributionParameters.CheckBothPositive("Gamma shape and scale", shape, scale);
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
            if (double.IsPositiveInfinity(x)) return 1.0;
            return SpecialFunctions.RegularizedGammaP(m_shape, x / m_scale);
        }

        /// <summary>
        /// The inverse cumulative distribution function; keeps its relative accuracy
        /// for small shapes, whose lower quantiles are tiny.
        /// </summary>
        public double CDFInverse(double p)
        {
            if (p <= 0.0) return 0.0;
            if (p >= 1.0) return Double.PositiveInfinity;
            return m_scale * SpecialFunctions.InvertCDF(
                x => SpecialFunctions.RegularizedGammaP(m_shape, x),
                p,
                Double.PositiveInfinity);
        }

        /// <summary>
        /// Distribution's mean
        /// </summary>
        public double Mean()
        {
            return m_shape * m_scale;
        }

        /// <summary>
        /// Distribution's variance
        /// </summary>
        public double Variance()
        {
            return m_shape * m_scale * m_scale;
        }
        #endregion
    }
}
