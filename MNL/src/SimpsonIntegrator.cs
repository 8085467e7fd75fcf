using System;

namespace MNL
{
    //--------------------------------------------------------------------------------
    // SimpsonIntegrator
    //
    // This routine estimates the integral of a FunctionOfOneVariable over an 
    // interval using Simpson's rule with successive halving of the step size.
    // The function f must be continuous over the interval and should be analytic
    // everywhere.  The algorithm will not achieve high accuracy for non-analytic
    // functions.
    // 
    // The desiredRelativeError is used as a stopping rule.  With each increment in 
    // the iteration, the relative difference between the current and previous 
    // estimates is checked.  The method always performs at least five refinements
    // before this test is applied.  The algorithm will converge when this relative
    // error is less than the desiredRelativeError.
    // 
    // It is important to note that the desiredRelativeError is an accuracy improvement
    // test, so it will terminate when successive estimates have a relative estimate
    // this close to each other.  This may correspond with high or low accuracy,
    // depending on the behavior of the function.  A desiredRelativeError of .001
    // may leave an actual error as bad as 10% or above.  For ill-behaved functions,
    // this indicator may be inaccurate.
    //
    // If the function is analytic and does not have large values for high order 
    // derivatives, the algorithm is very fast and accurate to 5-10 decimal 
    // points.
    //
    // Reference:
    // Abramowitz, M. and Stegun, I.A. (eds) (1972) Handbook of Mathematical Functions, 
    // U.S. Government Printing Office. 
    //
    // Davis, P.J. and Rabinowitz, P. (1984) Methods of Numerical Integration (2nd edn), 
    // Orlando, Florida: Academic Press.
    //--------------------------------------------------------------------------------
    public class SimpsonIntegrator
    {
        /// <summary>
        /// Estimates the integral of f over the interval [a, b]
        /// </summary>
        public static double Integrate(
            FunctionOfOneVariable f,
            double a,
            double b,
            double desiredRelativeError)
        {
            // A cap of 20 allows up to about 2^20 midpoint evaluations in all before the last
            // estimate is returned unconverged.
            int log2MaxFunctionEvals = 20;
            int functionEvalsUsed;
            double estimatedError;
            return Integrate(
                f, a, b,
                desiredRelativeError, log2MaxFunctionEvals,
                out functionEvalsUsed,
                out estimatedError);
        }

        /// <summary>
        /// Estimates the integral of f over the interval [a, b]
        /// </summary>
        public static double Integrate(
            FunctionOfOneVariable f,
            double a,
            double b,
            double relativeErrorTolerance,
            int log2MaxFunctionEvals,
            out int functionEvalsUsed,
            out double estimatedError)
        {
            // summation is the running weighted sum of the Simpson rule.
            // midpointSum holds the weighted midpoint evaluations of the current
            // iteration and previousMidpointSum those of the previous iteration.
            double estimatedIntegral = 0;
            // previousMidpointSum starts at zero, so the first refinement subtracts nothing from
            // the trapezoid endpoints.
            double midpointSum = 0, previousMidpointSum = 0;

            // previous estimate, used for the convergence test
            double previousIntegralEstimate = 0;
            double summation = 0;
            functionEvalsUsed = 0;
            estimatedError = double.MaxValue;

            // Iteration n uses 2^n subintervals; iteration 0 evaluates only the two endpoints.
            for (int floorLog2FunctionEvals = 0; floorLog2FunctionEvals
                <= log2MaxFunctionEvals; floorLog2FunctionEvals++)
            {

                // simple trapezoid rule
                if (floorLog2FunctionEvals == 0)
                {
                    // Endpoints enter the Simpson sum with weight 1 and keep it for every later
                    // iteration.
                    summation = f.Invoke(a) + f.Invoke(b);
                    functionEvalsUsed = 2;
                    estimatedIntegral = summation * .5 * (b - a);
                }
                else
                {
                    // The step size where 2^(floorLog2FunctionEvals) is the number of 
                    // subintervals
                    int floorFunctionEvalsThisLoop = 1 << (floorLog2FunctionEvals - 1);
                    midpointSum = 0;
                    // h is the width of the previous grid's cells; new points sit at their
                    // centres, e.g. on [0,1] at n=2, h=0.5 and x = 0.25, 0.75.
                    double h = (b - a) / floorFunctionEvalsThisLoop;
                    double x = a + .5 * h;

                    // evaluate the new midpoints only; earlier evaluations are reused
                    // in the running sum with adjusted coefficients.
                    for (int i = 0; i < floorFunctionEvalsThisLoop; i++)
                    {
                        // Evaluating at x + i*h rather than accumulating x avoids drift from
                        // repeated addition.
                        midpointSum += f.Invoke(x + i * h);
                    }

                    functionEvalsUsed += floorFunctionEvalsThisLoop;
                    // New midpoints take Simpson weight 4 in the refined grid.
                    midpointSum *= 4;
                    // former midpoints now carry a weight of 2 instead of 4
                    summation += midpointSum - .5 * previousMidpointSum;

                    // Simpson's rule is (h'/3)*sum with h' = (b-a)/2^n, which is written here as
                    // sum*(b-a)/(2^n*3).
                    estimatedIntegral = (summation * (b - a))
                        / ((1 << (floorLog2FunctionEvals)) * 3.0);
                    // This is the absolute change between estimates; the relative test divides it
                    // by the previous estimate below.
                    estimatedError = Math.Abs(estimatedIntegral - previousIntegralEstimate);

                    // Testing only from n=5 (32 subintervals) keeps coarse grids from agreeing by
                    // chance; an integral near zero may never pass the relative test.
                    if (floorLog2FunctionEvals >= 5)
                    {
                        // require a minimum number of refinements before testing
                        // for convergence.
                        if (estimatedError <= relativeErrorTolerance * Math.Abs(previousIntegralEstimate))
                            return estimatedIntegral;
                    }

                    // update values and continue
                    previousMidpointSum = midpointSum;
                    previousIntegralEstimate = estimatedIntegral;
                }
            } // end loop over possible function evaluations
            // Reached only when no iteration converged; estimatedError then holds the last change
            // seen.
            return estimatedIntegral;
        } // end Integrate
    }  // end SimpsonIntegrator class
}
