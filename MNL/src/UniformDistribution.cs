/*
 * Draws variates by scaling RNG.GetUniform onto the interval; the bounds are set and checked only
 * in the constructor.
 */
using System;

namespace MNL
{

    //--------------------------------------------------------------------------------
    // Uniform Distribution on [lower, upper)
    //--------------------------------------------------------------------------------
    public class UniformDistribution
    {
        private double m_lower;
        private double m_upper;

        public UniformDistribution(double lower, double upper)
        {
            // Equal bounds are rejected too, so the width is always positive.
            if (lower >= upper)
            {
                string msg = string.Format(
                    "Error: Lower bound {0} must be less than upper bound {1}.",
                    lower,
                    upper);
                throw new ArgumentException(msg);
            }
            m_lower = lower;
            m_upper = upper;
        }

        /// <summary>
        /// Generates a uniform random variate in [lower, upper).
        /// </summary>
        public double RandomValue()
        {
            // For example, lower 2, upper 5 and u = 0.5 give 3.5.
            return m_lower + (m_upper - m_lower) * RNG.GetUniform();
        }
    }
}
