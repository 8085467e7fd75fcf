using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // Weibull Distribution
    //
    // PDF(x) = (shape/scale) (x/scale)^(shape-1) exp(-(x/scale)^shape), x >= 0
    // CDF(x) = 1 - exp(-(x/scale)^shape)
    //--------------------------------------------------------------------------------
    public class WeibullDistribution : IContinuousDistribution
    {
        // parameters of the distribution; both must stay positive
        private double m_shape;
        private double m_scale;

        public WeibullDistribution(double shape, double scale)
        {
            SetParameters(shape, scale);
        }

        #region Functions to set parameters
        public void SetParameters(double shape, double scale)
        {
            DistributionParameters.CheckBothPositive("Weibull shape and scale", shape, scale);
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
            // 1 - exp(-t) computed as -expm1(-t) keeps precision for small t
            return -MathNet.Numerics.SpecialFunctions.Expm1(
                -Math.Pow(x / m_scale, m_shape));
        }

        /// <summary>
        /// The inverse cumulative distribution function
        /// </summary>
        public double CDFInverse(double p)
        {
            if (p <= 0.0) return 0.0;
            if (p >= 1.0) return Double.PositiveInfinity;
            return m_scale * Math.Pow(-SpecialFunctions.LogOnePlusX(-p), 1.0 / m_shape);
        }

        /// <summary>
        /// Distribution's mean
        /// </summary>
        public double Mean()
        {
            return m_scale * SpecialFunctions.Gamma(1.0 + 1.0 / m_shape);
        }

        /// <summary>
        /// Distribution's variance
        /// </summary>
        public double Variance()
        {
            double g1 = SpecialFunctions.Gamma(1.0 + 1.0 / m_shape);
            return m_scale * m_scale * (SpecialFunctions.Gamma(1.0 + 2.0 / m_shape) - g1 * g1);
        }
        #endregion
    }
}
