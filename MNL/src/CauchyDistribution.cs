using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // Cauchy Distribution
    //
    // PDF(x) = 1/(pi*scale*(1 + ((x - median)/scale)^2))
    // CDF(x) = .5 + atan((x - median)/scale)/pi
    //--------------------------------------------------------------------------------
    public class CauchyDistribution : IContinuousDistribution
    {
        // parameters of the distribution
        private double m_median;
        /// <summary>
        /// Scale must stay positive; PDF, CDF and their inverses divide by or multiply with it.
        /// </summary>
        private double m_scale;

        public CauchyDistribution(double median = 0.0, double scale = 1.0)
        {
            // Throws ArgumentException when scale is not positive, leaving no usable object.
            SetParameters(median, scale);
        }

        public override string ToString()
        {
            // The median is reported as the mode, which is the same value for this distribution.
            return string.Format(
                "Cauchy distribution with mode {0} and scale {1}",
                m_median,
                m_scale);
        }

        public string Name()
        {
            return "CauchyDistribution";
        }

        #region Functions to set parameters
        public void SetParameters(double median = 0.0, double scale = 1.0)
        {
            // Cauchy distribution has no moments, so there are no parameters to 
            // preserve.
            Validate(m_median, scale);
            // Assigned only after Validate succeeds, so a rejected scale leaves the old parameters
            // in place.
            m_median = median;
            m_scale = scale;
        }

        public void GetParameters(out double median, out double scale)
        {
            median = m_median;
            scale = m_scale;
        }

        public void SetParameters(double[] parameters)
        {
            // Missing trailing entries take the defaults median 0 and scale 1.
            switch (parameters.Length)
            {
                case 0:
                    {
                        SetParameters();
                        return;
                    }
                case 1:
                    {
                        SetParameters(parameters[0]);
                        return;
                    }
                case 2:
                    {
                        SetParameters(parameters[0], parameters[1]);
                        return;
                    }
                default:
                    {
                        string msg = string.Format(
                            "SetParameters takes 2 arguments. Called with {0} arguments.",
                            parameters.Length);
                        throw new ArgumentException(msg);
                    }
            }
        }

        public double[] GetParameters()
        {
            return new double[] { m_median, m_scale };
        }

        protected void Validate(double median, double scale)
        {
            // the median can be any value.  There are no moments in Cauchy distributions, 
            // so we do not preserve the properties of previously set parameters.
            if (scale <= 0)
            {
                string msg = string.Format(
                    "Error: Scale parameter must be positive. Was given {0}",
                    scale);
                throw new ArgumentException(msg);
            }
        }
        #endregion

        #region Virtual functions required in base class

        /// <summary>
        /// The probability density function for the distribution
        /// </summary>
        public double PDF(double x)
        {
            // Squaring can overflow to infinity for x far from the median or a tiny scale.
            double zz = ((x - m_median) / m_scale);
            zz *= zz;

            // if the squared standardized value overflows, the density is
            // effectively zero.
            if (!SpecialFunctions.IsFiniteNumber(zz)) return 0.0;

            // The peak density at the median is 1/(pi*scale).
            double scalePi = 1.0 / (Math.PI * m_scale);
            return scalePi / (1.0 + zz);
        }

        /// <summary>
        /// The log probability density function for the distribution
        /// </summary>
        public double LogPDF(double x)
        {
            double zz = ((x - m_median) / m_scale);
            zz *= zz;

            // log(1+z^2) through LogOnePlusX keeps accuracy when z^2 is small; an infinite z^2
            // gives negative infinity here, not an exception.
            return (-SpecialFunctions.LogOnePlusX(zz)
                - Math.Log(Math.PI * m_scale));
        }

        /// <summary>
        /// The cumulative distribution function for the distribution
        /// </summary>
        public double CDF(double x)
        {
            // at the lower extreme, return 0.
            if (x <= double.MinValue)
                return 0.0;
            // at the upper extreme, return 1.
            if (x >= double.MaxValue)
                return 1.0;

            // Atan maps the standardized value into (-pi/2, pi/2), so the result lies in (0, 1);
            // e.g. x one scale above the median gives 0.75.
            return (.5 + (Math.Atan((x - m_median) / m_scale)) / (Math.PI));
        }

        /// <summary>
        /// The complementary cumulative distribution function.
        /// </summary>
        public double CCDF(double x)
        {
            // at the lower extreme, return 1.
            if (x <= double.MinValue)
                return 1.0;
            // at the upper extreme, return 0.
            if (x >= double.MaxValue)
                return 0.0;

            // Computed directly rather than as 1 - CDF, which keeps precision in the upper tail.
            return .5 - (Math.Atan((x - m_median) / m_scale)) / (Math.PI);
        }

        /// <summary>
        /// The inverse cumulative distribution function
        /// </summary>
        public double CDFInverse(double p)
        {
            // Probabilities at or outside the ends map to the infinite support limits instead of
            // calling Tan at +-pi/2.
            if (p <= 0.0) return Double.NegativeInfinity;
            if (p >= 1.0) return Double.PositiveInfinity;

            // Example: p = 0.75 gives median + scale*tan(pi/4) = median + scale.
            return m_median + m_scale * Math.Tan(Math.PI * (p - .5));
        }

        /// <summary>
        /// Inverse of the complementary cumulative distribution function
        /// </summary>
        public double CCDFInverse(double q)
        {
            if (q <= 0.0) return Double.PositiveInfinity;
            if (q >= 1.0) return Double.NegativeInfinity;

            // Mirror image of CDFInverse: q = 0.25 gives median + scale.
            return m_median + m_scale * Math.Tan(Math.PI * (.5 - q));
        }

        /// <summary>
        /// Distribution's mean
        /// </summary>
        public double Mean()
        {
            // Any moments in the Cauchy distribution are undefined.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Distribution's mode (equal to the median)
        /// </summary>
        public double Mode()
        {
            return m_median;
        }

        /// <summary>
        /// Distribution's variance
        /// </summary>
        public double Variance()
        {
            // Any moments in the Cauchy distribution are undefined.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Generates a Cauchy random variate using the current values of the parameters.
        /// </summary>
        public double RandomValue()
        {
            // Sampling is delegated to RNG with the current median and scale.
            return RNG.GetCauchy(m_median, m_scale);
        }
        #endregion
    }
}
