/*
 * Status codes a treatment decision can carry, with explicit values 0 through 5.
 */
namespace QUASARIX.Pelnovan.Utilities
{
    public enum TreatmentDecisionStatus
    {
        tdsGO = 0,
        tdsWAIT = 1,
        tdsSTOP_EARLY = 2,
        tdsSTOP_TRIALCOMPLETE = 3,
        tdsERROR = 4,
        tdsSTOP_EARLY_CONVERGED = 5
    }
}
