/*
 * Three-valued answer: no (0), yes (1) or unknown (2).
 */
namespace QUASARIX.Pelnovan.Utilities
{
    public enum ThreeStateLogical
    {
        tslNO = 0,
        tslYES = 1,
        tslUNKNOWN = 2
    }
}
