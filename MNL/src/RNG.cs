using System;

namespace MNL
{
    //--------------------------------------------------------------------------------
    // Random number generation shared by the distributions' RandomValue methods.
    //--------------------------------------------------------------------------------
    public static class RNG
    {
        private static readonly Random m_random = new Random();

        /// <summary>
        /// A uniform variate in [0, 1).
        /// </summary>
        public static double GetUniform()
        {
            lock (m_random)
            {
                return m_random.NextDouble();
            }
        }

        public static double GetCauchy(double median, double scale)
        {
            // inverse CDF of the Cauchy distribution applied to a uniform variate
            return median + scale * Math.Tan(Math.PI * (GetUniform() - 0.5));
        }

        public static double GetExponential(double mean)
        {
            // 1 - u lies in (0, 1], so the log is finite
            return -mean * Math.Log(1.0 - GetUniform());
        }
    }
}
