/*
 * Holds SelectMTD's result: the chosen zero-based dose index and per-dose posterior summary
 * arrays.
 */
namespace BOIN
{
    public class MTDstats
    {
        public int SelectedMTD { get; set; }

        public double[] ProbOverdose { get; set; }

        public double[] PostEstimate { get; set; }

        public double[] Quantile_025 { get; set; }

        public double[] Quantile_975 { get; set; }
    }
}
