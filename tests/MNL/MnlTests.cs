using System;
using MNL;
using Xunit;
using Family = MNL.ParameterSolver.DistributionFamily;

namespace Tests.MNL
{
    public class MnlTests
    {
        // CDF and CDFInverse on known values (reference values from R's p*/q* functions).
        [Fact]
        public void DistributionsCdfAndInverseAgree()
        {
            var cases = new (IContinuousDistribution d, double x, double p)[]
            {
                (new BetaDistribution(2, 3), 0.4, 0.5248),
                (new GammaDistribution(2, 1), 2, 0.593994150290162),
                (new NormalDistribution(0), 1.95996398454005, 0.975),
                (new InverseGammaDistribution(3, 2), 1, 0.676676416183063),
                (new LogNormalDistribution(0, 1), 2, 0.755891404214417),
                (new WeibullDistribution(2, 3), 2.49766383347309, 0.5),
                (new ExponentialDistribution(2), 2, 1 - Math.Exp(-1)),
                (new CauchyDistribution(1, 2), 3, 0.75),
            };
            foreach (var c in cases)
            {
                Assert.Equal(c.p, c.d.CDF(c.x), 12);
                Assert.Equal(c.x, c.d.CDFInverse(c.p), 10);
            }

            var u = new UniformDistribution(2, 3);
            for (int i = 0; i < 1000; i++)
                Assert.InRange(u.RandomValue(), 2.0, 3.0 - 1e-12);
        }

        // Small shapes (BOIN's Beta(0.05, ...), ParameterSolver's halved gamma shapes) have
        // tiny lower quantiles that must keep their relative accuracy; large gamma shapes their CDF.
        [Fact]
        public void SmallShapeQuantilesKeepRelativeAccuracy()
        {
            var beta = new BetaDistribution(0.05, 10.05);
            Assert.Equal(1.0, beta.CDFInverse(0.025) / 5.54909368178490e-34, 9);
            Assert.Equal(0.0574757238215137, beta.CDFInverse(0.975), 12);
            var gamma = new GammaDistribution(0.01, 1);
            Assert.Equal(0.100570652850038, gamma.CDF(1e-100), 12);
            Assert.Equal(1.0, gamma.CDFInverse(0.1) / 5.66073814706218e-101, 9);
            // large shapes need many series terms below a + 1
            Assert.Equal(0.499158952695424, new GammaDistribution(1e5, 1).CDF(99999), 8);
            Assert.Equal(0.499734038380736, new GammaDistribution(1e6, 1).CDF(999999), 8);
        }

        // Each family fitted to a mean and variance reproduces them.
        [Fact]
        public void FitsMeanAndVariance()
        {
            double a, b, mean, variance;
            ParameterSolver.SolveForParametersGivenMeanAndVariance(
                Family.BETA, 0.3, 0.01, out a, out b, out mean, out variance);
            Assert.Equal(6.0, a, 10);
            Assert.Equal(14.0, b, 10);
            foreach (Family f in Enum.GetValues(typeof(Family)))
            {
                double m = f == Family.BETA ? 0.3 : 2.0, v = f == Family.BETA ? 0.01 : 0.5;
                ParameterSolver.SolveForParametersGivenMeanAndVariance(
                    f, m, v, out a, out b, out mean, out variance);
                Assert.Equal(m, mean, 8);
                Assert.Equal(v, variance, 8);
            }
            Assert.Throws<ArgumentException>(() => ParameterSolver.SolveForParametersGivenMeanAndVariance(
                Family.GAMMA, 1, 0, out a, out b, out mean, out variance));
        }

        // Each family fitted to two quantiles reproduces them; the second gamma case has a
        // quantile ratio of 1000, so the shape search halves far below 0.5.
        [Fact]
        public void FitsTwoQuantiles()
        {
            double a, b, p0, p1;
            foreach (Family f in Enum.GetValues(typeof(Family)))
            {
                double x0 = f == Family.BETA ? 0.2 : 1, x1 = f == Family.BETA ? 0.5 : 3;
                ParameterSolver.SolveForParametersGivenTwoQuantiles(
                    f, x0, 0.1, x1, 0.9, out a, out b, out p0, out p1);
                Assert.Equal(0.1, p0, 5);
                Assert.Equal(0.9, p1, 5);
            }
            ParameterSolver.SolveForParametersGivenTwoQuantiles(
                Family.GAMMA, 0.01, 0.1, 10, 0.9, out a, out b, out p0, out p1);
            Assert.InRange(a, 0.0, 0.5);
            Assert.Equal(0.1, p0, 4);
            Assert.Equal(0.9, p1, 4);
            Assert.Throws<ArgumentException>(() => ParameterSolver.SolveForParametersGivenTwoQuantiles(
                Family.NORMAL, 1, 0.1, 2, 1.0, out a, out b, out p0, out p1));
        }

        // A system that needs pivoting; the caller's matrix and rhs are left alone, the
        // solution is filled, setting the same matrix again gives the same determinant.
        [Fact]
        public void LinearSolverSolvesWithPivoting()
        {
            double[,] values = { { 0, 2, 1 }, { 1, 1, 1 }, { 2, 1, 0 } };
            Matrix A = new Matrix(3, 3);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    A[i, j] = values[i, j];
            var solver = new LinearSolver();
            solver.SetMatrix(A);
            Vector rhs = new Vector("[5, 6, 4]"), solution = new Vector(3);
            solver.Solve(rhs, solution);
            Assert.True(Vector.ApproximatelyEqual(new Vector(new[] { 5 / 3.0, 2 / 3.0, 11 / 3.0 }), solution, 1e-12));
            Assert.Equal("[5, 6, 4]", rhs.ToString());
            Assert.Equal(3.0, solver.Determinant(), 12);
            solver.SetMatrix(A);
            Assert.Equal(3.0, solver.Determinant(), 12);

            Matrix singular = new Matrix(2, 2);
            singular[0, 0] = 1; singular[0, 1] = 2; singular[1, 0] = 2; singular[1, 1] = 4;
            Assert.Throws<ApplicationException>(() => solver.SetMatrix(singular));
        }

        [Fact]
        public void SimpsonIntegratesSine()
        {
            Assert.Equal(2.0, SimpsonIntegrator.Integrate(Math.Sin, 0, Math.PI, 1e-10), 9);
        }

        // Parse, arithmetic, norm, sort; enumeration stops at Length; entries grown back into
        // after a shrink are zero, within capacity and in a new array; without retainOldData
        // every entry is zero, also within capacity.
        [Fact]
        public void VectorOperations()
        {
            Vector x = new Vector("[3, -4, 1.5]"), y = (Vector)new double[] { 1, 1, 1 };
            Assert.Equal("[4, -3, 2.5]", (x + y).ToString());
            Assert.Equal("[2, -5, 0.5]", (x - y).ToString());
            Assert.Equal("[6, -8, 3]", (2 * x).ToString());
            Assert.Equal(0.5, Vector.DotProduct(x, y));
            Assert.Equal(5.0, new Vector("[3, -4]").L2Norm(), 12);
            x.Sort();
            Assert.Equal("[-4, 1.5, 3]", x.ToString());

            int count = 0;
            foreach (double d in new Vector("[1, 2]"))
                count++;
            Assert.Equal(2, count);

            x.Resize(1);
            x.Resize(3);
            Assert.Equal("[-4, 0, 0]", x.ToString());
            x.Resize(1);
            x.Resize(4);
            Assert.Equal("[-4, 0, 0, 0]", x.ToString());
            Vector z = new Vector("[1, 2, 3]");
            z.Resize(5, false);
            Assert.Equal("[0, 0, 0, 0, 0]", z.ToString());
        }

        // Outside the support the log density is -infinity, as PDF is 0 there.
        [Fact]
        public void LogPdfOutsideSupportIsNegativeInfinity()
        {
            Assert.Equal(double.NegativeInfinity, new ExponentialDistribution(1).LogPDF(-1));
            Assert.Equal(double.NegativeInfinity, new CauchyDistribution(0, 1).LogPDF(1e200));
        }
    }
}
