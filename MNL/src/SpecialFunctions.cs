using System;

namespace MNL
{
    //--------------------------------------------------------------------------------
    // Special functions; gamma and log-gamma are handed on to MathNet.Numerics.
    //--------------------------------------------------------------------------------
    public static class SpecialFunctions
    {
        public static bool IsFiniteNumber(double x)
        {
            return !double.IsNaN(x) && !double.IsInfinity(x);
        }

        /// <summary>
        /// log(1 + x), accurate for small x; +infinity for +infinity.
        /// </summary>
        public static double LogOnePlusX(double x)
        {
            // Below 1e-4 in size, three terms of the series are exact to double precision.
            if (Math.Abs(x) > 1e-4)
                return Math.Log(1.0 + x);
            return (-0.5 * x + 1.0) * x + x * x * x / 3.0;
        }

        public static double LogGamma(double x)
        {
            return MathNet.Numerics.SpecialFunctions.GammaLn(x);
        }

        public static double Gamma(double x)
        {
            return MathNet.Numerics.SpecialFunctions.Gamma(x);
        }

        public static double Square(double x)
        {
            return x * x;
        }

        /// <summary>
        /// Regularized lower incomplete gamma P(a, x). Below a + 1 it sums the series
        /// x^a e^-x / Gamma(a+1) * (1 + x/(a+1) + x^2/((a+1)(a+2)) + ...), since
        /// MathNet.Numerics returns 0 for x below about 1e-15; above, it hands on.
        /// </summary>
        internal static double RegularizedGammaP(double a, double x)
        {
            if (x >= a + 1.0)
                return MathNet.Numerics.SpecialFunctions.GammaLowerRegularized(a, x);
            double term = 1.0, sum = 1.0;
            for (int n = 1; term > sum * 1e-17; n++)
            {
                term *= x / (a + n);
                sum += term;
            }
            return sum * Math.Exp(a * Math.Log(x) - x - LogGamma(a + 1.0));
        }

        /// <summary>
        /// Inverts a continuous increasing cdf on (0, upper) by bisection, taking
        /// geometric midpoints while the bracket spans more than a factor of 4, so tiny
        /// quantiles (small shapes) keep their relative accuracy.
        /// </summary>
        internal static double InvertCDF(Func<double, double> cdf, double p, double upper)
        {
            // widen an open upper end until it brackets p
            if (double.IsPositiveInfinity(upper))
                for (upper = 1.0; cdf(upper) < p; upper *= 2) { }
            double lo = double.Epsilon;
            for (int i = 0; i < 2000 && upper - lo > 1e-15 * upper; i++)
            {
                double mid = upper > 4 * lo
                    ? Math.Exp(0.5 * (Math.Log(lo) + Math.Log(upper)))
                    : 0.5 * (lo + upper);
                if (mid <= lo || mid >= upper)
                    break;
                if (cdf(mid) < p) lo = mid; else upper = mid;
            }
            return 0.5 * (lo + upper);
        }
    }
}
