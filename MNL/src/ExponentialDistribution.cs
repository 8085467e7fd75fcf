using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // ExponentialDistribution
    //
    // PDF(x) = rate * exp(-rate*x)
    // CDF(x) = 1 - exp(-rate*x)
    //--------------------------------------------------------------------------------
    public class ExponentialDistribution : IContinuousDistribution
    {
        // store the mean and rate values
        private double m_mean;
        /// <summary>
        /// Kept as 1/mean so density and CDF multiply rather than divide.
        /// </summary>
        private double m_rate;

        public ExponentialDistribution(double mean = 1.0)
        {
            SetParameters(mean);
        }

        public override string ToString()
        {
            return string.Format(
                "Exponential distribution with mean {0}",
                m_mean);
        }

        public string Name()
        {
            return "ExponentialDistribution";
        }

        #region Functions to set parameters

        /// <summary>
        /// Mean is the only parameter; rate is derived from it and never set on its own.
        /// </summary>
        public void SetParameters(double mean = 1.0)
        {
            if (mean <= 0)
            {
                string msg = string.Format(
                    "Mean of an exponential distribution must be positive. Received {0}.",
                    mean);
                // ArgumentOutOfRangeException(string) treats the text as the parameter name.
                throw new ArgumentOutOfRangeException(msg);
            }

            m_mean = mean;
            // Example: mean 4 gives rate 0.25.
            m_rate = 1.0 / mean;
        }

        public void GetParameters(out double mean)
        {
            mean = m_mean;
        }

        public void SetParameters(double[] parameters)
        {
            // An empty array restores the default mean of 1.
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
                default:
                    {
                        string msg = string.Format(
                            "SetParameters takes 1 argument. Called with {0} arguments.",
                        parameters.Length);
                        throw new ArgumentException(msg);
                    }
            }
        }

        public double[] GetParameters()
        {
            return new double[] { m_mean };
        }

        #endregion

        #region Virtual functions required in base class

        /// <summary>
        /// The probability density function for the distribution
        /// </summary>
        public double PDF(double x)
        {
            // Support is x >= 0, so negative x has zero density.
            if (x < 0)
                return 0.0;

            return m_rate * Math.Exp(-x * m_rate);
        }

        /// <summary>
        /// The log probability density function for the distribution
        /// </summary>
        public double LogPDF(double x)
        {
            // Negative x has zero density, so its log is negative infinity.
            if (x < 0)
                return double.NegativeInfinity;

            // The log is taken piecewise so large x does not underflow through Exp.
            return Math.Log(m_rate) - x * m_rate;
        }

        /// <summary>
        /// The cumulative distribution function for the distribution
        /// </summary>
        public double CDF(double x)
        {
            if (x <= 0.0)
                return 0.0;

            // Example: mean 2, x = 2 gives 1 - e^-1, about 0.632.
            return 1.0 - Math.Exp(-m_rate * x);
        }

        /// <summary>
        /// The complementary cumulative distribution function 
        /// </summary>
        public double CCDF(double x)
        {
            if (x <= 0.0)
                return 1.0;

            return Math.Exp(-m_rate * x);
        }

        /// <summary>
        /// The inverse cumulative distribution function
        /// </summary>
        public double CDFInverse(double p)
        {
            if (p <= 0.0) return 0.0;
            if (p >= 1.0) return Double.PositiveInfinity;

            // Example: mean 2, p = 0.5 gives 2 ln 2, about 1.386, the median.
            return -m_mean * Math.Log(1 - p);
        }

        /// <summary>
        /// The complementary cumulative inverse function
        /// </summary>
        public double CCDFInverse(double q)
        {
            if (q <= 0.0) return Double.PositiveInfinity;
            if (q >= 1.0) return 0;
            // Using Log(q) directly avoids the rounding in 1 - q for small tail probabilities.
            return -m_mean * Math.Log(q);
        }

        /// <summary>
        /// Distribution's mean
        /// </summary>
        public double Mean()
        {
            return m_mean;
        }

        /// <summary>
        /// Distribution's mode
        /// </summary>
        public double Mode()
        {
            return 0.0;
        }

        /// <summary>
        /// Distribution's variance
        /// </summary>
        public double Variance()
        {
            // Variance equals the mean squared; e.g. mean 3 gives 9.
            return m_mean * m_mean;
        }

        /// <summary>
        /// Generates an exponential random variate using the current values of the parameters.
        /// </summary>
        public double RandomValue()
        {
            return RNG.GetExponential(m_mean);
        }
        #endregion
    }
}
