/*
 * Each pass sorts the n + 1 vertices, stops once the best and worst values agree, and otherwise
 * replaces the worst vertex with its reflection, expansion or contraction through the centroid of
 * the rest, or else shrinks every vertex toward the best. Along builds every trial point and
 * Evaluate scores it.
 */
using System;

namespace MNL
{
    //--------------------------------------------------------------------------------
    // Nelder-Mead downhill simplex minimization of a FunctionOfSeveralVariables.
    // A point where f throws an ArgumentException (e.g. a distribution parameter out
    // of range) or gives NaN counts as +infinity, so the simplex moves away from it.
    //--------------------------------------------------------------------------------
    public static class NelderMead
    {
        public static void Minimize(
            FunctionOfSeveralVariables f,
            double[] initialValue,
            out double[] solution)
        {
            // values[i] always holds the score of simplex[i], and the two arrays are sorted
            // together.
            int n = initialValue.Length;
            double[][] simplex = new double[n + 1][];
            double[] values = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                // For example, start {2, 0} gives the vertices {2, 0}, {3, 0} and {2, 0.1}.
                simplex[i] = (double[])initialValue.Clone();
                // vertex i > 0 steps along coordinate i - 1
                if (i > 0)
                    simplex[i][i - 1] += initialValue[i - 1] != 0 ? 0.5 * initialValue[i - 1] : 0.1;
                values[i] = Evaluate(f, simplex[i]);
            }

            // After at most 10000 passes the best vertex found so far is returned, converged or
            // not.
            for (int iteration = 0; iteration < 10000; iteration++)
            {
                // order the vertices from best to worst
                Array.Sort(values, simplex);
                // The relative tolerance 1e-12 plus an absolute 1e-30 lets a minimum value of
                // exactly 0 still stop the loop.
                if (values[n] - values[0] <= 1e-12 * Math.Abs(values[0]) + 1e-30)
                    break;

                // This is the centroid of every vertex except the worst, simplex[n].
                double[] centroid = new double[n];
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        centroid[j] += simplex[i][j] / n;

                // t = -1 mirrors the worst vertex through the centroid, and t = -2 doubles that
                // step.
                double[] reflected = Along(centroid, simplex[n], -1.0);
                double fReflected = Evaluate(f, reflected);
                if (fReflected < values[0])
                {
                    double[] expanded = Along(centroid, simplex[n], -2.0);
                    double fExpanded = Evaluate(f, expanded);
                    if (fExpanded < fReflected)
                        { simplex[n] = expanded; values[n] = fExpanded; }
                    else
                        { simplex[n] = reflected; values[n] = fReflected; }
                }
                else if (fReflected < values[n - 1])
                {
                    // The reflection beats the second-worst but not the best, so it replaces the
                    // worst without trying expansion.
                    simplex[n] = reflected; values[n] = fReflected;
                }
                else
                {
                    // contract toward the better of the worst vertex and its reflection
                    double[] contracted = fReflected < values[n]
                        ? Along(centroid, simplex[n], -0.5)
                        : Along(centroid, simplex[n], 0.5);
                    double fContracted = Evaluate(f, contracted);
                    // The contraction is kept only if it beats both the worst vertex and its
                    // reflection.
                    if (fContracted < Math.Min(fReflected, values[n]))
                    {
                        simplex[n] = contracted; values[n] = fContracted;
                    }
                    else
                    {
                        // shrink every vertex toward the best one
                        for (int i = 1; i <= n; i++)
                        {
                            // t = 0.5 moves vertex i halfway to simplex[0]; the best vertex and
                            // its value stay unchanged.
                            simplex[i] = Along(simplex[0], simplex[i], 0.5);
                            values[i] = Evaluate(f, simplex[i]);
                        }
                    }
                }
            }
            // A final sort is needed because the last pass may leave the replaced or shrunk
            // vertices out of order; the best vertex's own array is returned.
            Array.Sort(values, simplex);
            solution = simplex[0];
        }

        // centroid + t * (vertex - centroid)
        private static double[] Along(double[] centroid, double[] vertex, double t)
        {
            double[] x = new double[centroid.Length];
            for (int j = 0; j < x.Length; j++)
                x[j] = centroid[j] + t * (vertex[j] - centroid[j]);
            return x;
        }

        /// <summary>
        /// Only ArgumentException is caught; any other exception from f propagates out of Minimize.
        /// </summary>
        private static double Evaluate(FunctionOfSeveralVariables f, double[] x)
        {
            try
            {
                double fx = f.Invoke(x);
                return double.IsNaN(fx) ? double.PositiveInfinity : fx;
            }
            catch (ArgumentException)
            {
                return double.PositiveInfinity;
            }
        }
    }
}
