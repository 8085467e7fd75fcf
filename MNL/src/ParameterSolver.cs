/*
 * Turns target summaries into fitted two-parameter continuous distributions, from either a mean
 * and variance or two (value, probability) quantile pairs. Each public solver checks its shared
 * inputs, dispatches on the family to a helper that builds the distribution through its out
 * argument, then reads back the first two parameters and recomputes the achieved moments or CDF
 * values. Helpers use closed forms where the algebra allows, bracket and bisect one equation for
 * Weibull moments and gamma quantiles, and minimize squared CDF error for beta quantiles. Inverse
 * gamma and log normal quantile fits reuse the gamma and normal fits through a reciprocal or a
 * logarithm.
 */
using System;

namespace MNL
{
    public class ParameterSolver
    {
        /// <summary>
        /// Each value is handled by a case in both solvers, so their default branches are reached
        /// only by values cast from integers outside this set.
        /// </summary>
        public enum DistributionFamily
        {
            BETA,
            GAMMA,
            NORMAL,
            INVERSE_GAMMA,
            LOG_NORMAL,
            WEIBULL
        }

        // This function is used to compute a distribution's parameters given the 
        // observed mean and variance
        public static void SolveForParametersGivenMeanAndVariance(
            DistributionFamily family,
            double targetMean,
            double targetVariance,
            out double parameter0,
            out double parameter1,
            out double actualMean,
            out double actualVariance)
        {
            // Only the variance is checked here; each helper checks the mean for its own family,
            // and the normal family accepts any mean.
            if (targetVariance <= 0)
            {
                throw new ArgumentException("Variance must be positive.");
            }

            IContinuousDistribution dist;
            switch (family)
            {
                case (DistributionFamily.BETA):
                    {
                        BetaFromMeanVariance(
                            targetMean,
                            targetVariance,
                            out dist);
                        break;
                    }
                case (DistributionFamily.GAMMA):
                    {
                        GammaFromMeanVariance(
                            targetMean,
                            targetVariance,
                            out dist);
                        break;
                    }
                case (DistributionFamily.NORMAL):
                    {
                        NormalFromMeanVariance(targetMean, targetVariance, out dist);
                        break;
                    }
                case (DistributionFamily.INVERSE_GAMMA):
                    {
                        InverseGammaFromMeanVariance(
                            targetMean,
                            targetVariance,
                            out dist);
                        break;
                    }
                case (DistributionFamily.LOG_NORMAL):
                    {
                        LogNormalFromMeanVariance(
                            targetMean,
                            targetVariance,
                            out dist);
                        break;
                    }
                case (DistributionFamily.WEIBULL):
                    {
                        WeibullFromMeanVariance(
                            targetMean,
                            targetVariance,
                            out dist);
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException();
                    }
            }

            // The achieved mean and variance are recomputed from the built distribution instead of
            // echoing the targets, so a caller can see any gap left by a numerical fit such as the
            // Weibull bisection.
            double[] parameters = dist.GetParameters();
            parameter0 = parameters[0];
            parameter1 = parameters[1];
            actualMean = dist.Mean();
            actualVariance = dist.Variance();
        }  // end SolveForParametersGivenMeanAndVariance

        // This function is used to compute a distribution's parameters given two
        // observed quantiles.  x0 corresponds with p0 and x1 corresponds with p1
        public static void SolveForParametersGivenTwoQuantiles(
            DistributionFamily family,
            double x0,
            double p0,
            double x1,
            double p1,
            out double parameter0,
            out double parameter1,
            out double actualP0,
            out double actualP1)
        {
            // Only the probabilities are checked here; the range of x values depends on the family
            // and is checked in each helper.
            if (p0 <= 0 || p0 >= 1 || p1 <= 0 || p1 >= 1)
                throw new ArgumentException("Quantiles must be strictly between 0 and 1.");

            IContinuousDistribution dist;
            switch (family)
            {
                case (DistributionFamily.BETA):
                    {
                        BetaFromQuantiles(x0, p0, x1, p1, out dist);
                        break;
                    }
                case (DistributionFamily.GAMMA):
                    {
                        GammaFromQuantiles(x0, p0, x1, p1, out dist);
                        break;
                    }
                case (DistributionFamily.NORMAL):
                    {
                        NormalFromQuantiles(x0, p0, x1, p1, out dist);
                        break;
                    }
                case (DistributionFamily.INVERSE_GAMMA):
                    {
                        InverseGammaFromQuantiles(x0, p0, x1, p1, out dist);
                        break;
                    }
                case (DistributionFamily.LOG_NORMAL):
                    {
                        LogNormalFromQuantiles(x0, p0, x1, p1, out dist);
                        break;
                    }
                case (DistributionFamily.WEIBULL):
                    {
                        WeibullFromQuantiles(x0, p0, x1, p1, out dist);
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException();
                    }
            }

            double[] parameters = dist.GetParameters();
            parameter0 = parameters[0];
            parameter1 = parameters[1];
            // The achieved probabilities come from the fitted CDF; for the beta least-squares fit
            // they need not equal p0 and p1.
            actualP0 = dist.CDF(x0);
            actualP1 = dist.CDF(x1);

        }  // end SolveForParametersGivenTwoQuantiles


        private static void BetaFromMeanVariance(
            double targetMean,
            double targetVariance,
            out IContinuousDistribution dist)
        {
            if (targetMean >= 1)
            {
                throw new ArgumentException(
                    "Target mean for a beta distribution must be less than 1.");
            }
            // Since the caller has already required a positive variance, this test also rejects a
            // mean of zero or below, where mean*(1 - mean) is not positive.
            if (targetVariance >= targetMean * (1.0 - targetMean))
            {
                throw new ArgumentException(
                    "Variance must be less than mean*(1 - mean) " +
                    "for a beta distribution.");
            }
            // From algebra, we have the relationship between parameters, means, and variances
            // for beta distributions
            double p0
                = -targetMean + (targetMean * targetMean * (1.0 - targetMean))
                / targetVariance;
            // Worked example: mean 0.5 and variance 0.05 give p0 = 0.5*(0.25/0.05 - 1) = 2 and p1
            // = 0.5*2/0.5 = 2, and Beta(2, 2) has mean 0.5 and variance 4/(16*5) = 0.05.
            double p1 = (1.0 - targetMean) * p0 / targetMean;

            dist = new BetaDistribution(p0, p1);
        }

        private static void GammaFromMeanVariance(
            double targetMean,
            double targetVariance,
            out IContinuousDistribution dist)
        {
            if (targetMean <= 0)
            {
                throw new ArgumentException(
                    "Target mean for a gamma distribution must be positive.");
            }
            // The two values satisfy p0*p1 = mean and p0*p1^2 = variance; for example mean 2 and
            // variance 2 give p0 = 2 and p1 = 1.
            double p0 = (targetMean * targetMean) / targetVariance;
            double p1 = targetVariance / targetMean;
            dist = new GammaDistribution(p0, p1);
        }
        private static void NormalFromMeanVariance(
            double targetMean,
            double targetVariance,
            out IContinuousDistribution dist)
        {
            // The second argument is the standard deviation, hence the square root of the
            // variance.
            dist = new NormalDistribution(targetMean, Math.Sqrt(targetVariance));
        }

        // function to solve exactly for the parameters
        private static void InverseGammaFromMeanVariance(
            double targetMean,
            double targetVariance,
            out IContinuousDistribution dist)
        {
            // a is the shape and b the scale parameter
            if (targetMean <= 0)
            {
                throw new ArgumentException(
                    "Target mean for an inverse gamma distribution must be positive.");
            }
            // The shape is always above 2, so the fitted variance b^2/((a-1)^2(a-2)) is finite and
            // equals mean^2/(a-2) = variance, while b/(a-1) equals the mean. For example mean 1
            // and variance 1 give a = 3 and b = 2.
            double a = 2 + targetMean * targetMean / targetVariance;
            double b = (a - 1) * targetMean;
            dist = new InverseGammaDistribution(a, b);
        }

        private static void LogNormalFromMeanVariance(
            double targetMean,
            double targetVariance,
            out IContinuousDistribution dist)
        {
            if (targetMean <= 0)
            {
                throw new ArgumentException(
                    "Target mean for a log normal distribution must be positive.");
            }

            // These two lines dictate how the mean and variance correspond with the parameters
            double sigma = Math.Sqrt(Math.Log(1.0 + targetVariance /
                (targetMean * targetMean)));
            // Example: mean 1 and variance e - 1 give sigma^2 = ln(e) = 1 and mu = 0 - 0.5 = -0.5.
            double mu = Math.Log(targetMean) - .5 * sigma * sigma;
            dist = new LogNormalDistribution(mu, sigma);
        }

        private static void WeibullFromMeanVariance(
            double targetMean,
            double targetVariance,
            out IContinuousDistribution dist)
        {
            if (targetMean <= 0)
            {
                throw new ArgumentException(
                    "Target mean for a Weibull distribution must be positive.");
            }

            double meanSquared = targetMean * targetMean;
            // For a Weibull with shape k, mean^2/(mean^2 + variance) equals Gamma(1 + 1/k)^2 /
            // Gamma(1 + 2/k), and (beta + 1)/beta below is 1 + 1/beta, so G is zero at the shape
            // that reproduces the targets; target is always negative because the ratio is below 1.
            double target = Math.Log(meanSquared / (meanSquared + targetVariance));
            FunctionOfOneVariable G = new FunctionOfOneVariable(
                delegate(double beta)
                {
                    return 2 * SpecialFunctions.LogGamma((beta + 1) / beta)
                        - SpecialFunctions.LogGamma((beta + 2) / beta)
                        - target;
                }
                );
            double left = .5;
            double right = .5;
            // Both ends start at 0.5: if G(0.5) is positive only left moves, halving until G is
            // not positive; if G(0.5) is negative only right moves, doubling until G is not
            // negative. Bisect then receives an interval whose ends differ in sign or touch zero.
            while (G.Invoke(left) > 0)
            {
                left /= 2;
            }
            while (G.Invoke(right) < 0)
            {
                right *= 2;
            }

            double orderParameter = RootFinding.Bisect(G, left, right, .0000000001);
            // With the shape fixed, the mean equals scale * Gamma(1 + 1/k), so dividing the target
            // mean by that gamma value gives the scale.
            double scaleParameter = targetMean
                / SpecialFunctions.Gamma((orderParameter + 1.0) / orderParameter);
            dist = new WeibullDistribution(orderParameter, scaleParameter);
        }

        // These functions are used to compute a distribution's parameters given two
        // observed quantiles.  x0 corresponds with p0 and x1 corresponds with p1
        private static void BetaFromQuantiles(
            double x0,
            double p0,
            double x1,
            double p1,
            out IContinuousDistribution dist)
        {
            if (x0 <= 0 || x0 >= 1 || x1 <= 0 || x1 >= 1)
                throw new ArgumentException(
                    "x values must be strictly between 0 and 1.");

            // This Beta(1, 1) only supplies an object whose SetParameters later receives the
            // minimizer's result.
            dist = new BetaDistribution(1.0, 1.0);
            FunctionOfSeveralVariables G = new FunctionOfSeveralVariables(
                delegate(double[] parameters)
                {
                    BetaDistribution tempdist = new BetaDistribution(
                        parameters[0],
                        parameters[1]);
                    // The objective is zero exactly when both quantiles are matched, so the fit is
                    // least squares on the CDF misfit and may stay above zero when no beta meets
                    // both.
                    return SpecialFunctions.Square(tempdist.CDF(x0) - p0)
                        + SpecialFunctions.Square(tempdist.CDF(x1) - p1);
                });
            double[] initialConditions = new double[] { 3.0, 3.0 };

            double[] solution;
            NelderMead.Minimize(G, initialConditions, out solution);
            dist.SetParameters(solution);
        }

        private static void swap(ref double a, ref double b)
        {
            double temp = a;
            a = b;
            b = temp;
        }

        private static void GammaFromQuantiles(
            double x0,
            double p0,
            double x1,
            double p1,
            out IContinuousDistribution dist)
        {
            if (x0 <= 0 || x1 <= 0)
                throw new ArgumentException("x values must be strictly positive.");

            // equate ratios of the gamma 
            if (p0 > p1)
            {
                swap(ref p0, ref p1);
                swap(ref x0, ref x1);
            }

            FunctionOfOneVariable G = new FunctionOfOneVariable(
                delegate(double alpha)
                {
                    GammaDistribution gammaDist = new GammaDistribution(alpha, 1.0);
                    // A quantile ratio does not depend on the scale, so with unit scale G depends
                    // on the shape alone and its root matches x1/x0.
                    return (gammaDist.CDFInverse(p1) / gammaDist.CDFInverse(p0))
                        - (x1 / x0);
                });

            double smallParameterValue = .5;
            double largeParameterValue = .5;
            double functionEval = G.Invoke(smallParameterValue);
            // The small end halves until G is positive and the large end doubles until G is at
            // most zero, so the two ends bracket a sign change for Bisect, here with tolerance
            // 1e-6.
            while (functionEval <= 0)
            {
                smallParameterValue /= 2;
                functionEval = G.Invoke(smallParameterValue);
            }

            functionEval = G.Invoke(largeParameterValue);
            while (functionEval > 0)
            {
                largeParameterValue *= 2;
                functionEval = G.Invoke(largeParameterValue);
            }

            double solution = RootFinding.Bisect(
                 G,
                 smallParameterValue,
                 largeParameterValue,
                 .000001);

            dist = new GammaDistribution(solution, 1.0);
            // compute scale parameter from CDFInverse function
            double scaleParameter = x0 / dist.CDFInverse(p0);


            // set parameters using built in functions
            double[] parameters = new double[] { solution, scaleParameter };
            dist.SetParameters(parameters);
        }

        public static void InverseGammaFromQuantiles(
            double x0,
            double p0,
            double x1,
            double p1,
            out IContinuousDistribution dist)
        {
            if (x0 <= 0 || x1 <= 0)
                throw new ArgumentException("x values must be strictly positive.");

            // The inverse gamma with parameters (alpha, beta) and the gamma distribution
            // with parameters (alpha, 1/beta) have the property that the reciprocals of
            // variates from the gamma are equivalent in distribution to the inverse gamma.
            double alpha, beta, actualP0, actualP1;
            // Taking reciprocals reverses order, so P(X <= x) = p becomes a gamma CDF of 1 - p at
            // 1/x; the gamma fit's second parameter is then inverted for the inverse gamma, and
            // its achieved probabilities are discarded.
            SolveForParametersGivenTwoQuantiles(
                DistributionFamily.GAMMA,
                1.0 / x0,
                1.0 - p0,
                1.0 / x1,
                1.0 - p1,
                out alpha,
                out beta,
                out actualP0,
                out actualP1);
            dist = new InverseGammaDistribution(alpha, 1.0 / beta);
        }
        private static void NormalFromQuantiles(
            double x0,
            double p0,
            double x1,
            double p1,
            out IContinuousDistribution dist)
        {
            dist = new NormalDistribution(0);
            // Writing z0 and z1 for the inverse CDF values of dist at p0 and p1 and solving x0 =
            // mu + sigma*z0 and x1 = mu + sigma*z1 gives these formulas. For example z0 = 0 at x0
            // = 0 and z1 = 1 at x1 = 1 give sigma = 1 and mu = 0.
            double denom = dist.CDFInverse(p1) - dist.CDFInverse(p0);
            double sigma = (x1 - x0) / denom;
            double mu = (x0 * dist.CDFInverse(p1) - x1 * dist.CDFInverse(p0)) / denom;
            double[] theParameters = new double[] { mu, sigma };
            dist.SetParameters(theParameters);
        }
        private static void LogNormalFromQuantiles(
            double x0,
            double p0,
            double x1,
            double p1,
            out IContinuousDistribution dist)
        {
            if (x0 <= 0 || x1 <= 0)
                throw new ArgumentException("x values must be strictly positive.");

            // apply a transformation from the lognormal to the normal
            IContinuousDistribution normalDist;
            // The logarithm keeps order, so the probabilities carry over unchanged and the normal
            // fit on log x gives mu and sigma, which are copied into the log normal.
            NormalFromQuantiles(
                Math.Log(x0),
                p0,
                Math.Log(x1),
                p1,
                out normalDist);
            double[] parameters = normalDist.GetParameters();
            dist = new LogNormalDistribution(0, 1);
            dist.SetParameters(parameters);
        }
        private static void WeibullFromQuantiles(
            double x0,
            double p0,
            double x1,
            double p1,
            out IContinuousDistribution dist)
        {
            if (x0 <= 0 || x1 <= 0)
                throw new ArgumentException("x values must be strictly positive.");

            // The formulas invert F(x) = 1 - exp(-(x/scale)^order), where ln(-ln(1 - p)) =
            // order*ln x - order*ln scale is linear in ln x. Example: x0 = 1 with -ln(1 - p0) = 1
            // and x1 = e with -ln(1 - p1) = e give order (1 - 0)/(1 - 0) = 1 and scale 1/1 = 1.
            double orderParameter = (Math.Log(
                -Math.Log(1 - p1))
                - Math.Log(-Math.Log(1 - p0))) / (Math.Log(x1) - Math.Log(x0));
            double scaleParameter = x0 / Math.Pow(-Math.Log(1 - p0), 1.0 / orderParameter);
            dist = new WeibullDistribution(orderParameter, scaleParameter);
        }
    }
}
