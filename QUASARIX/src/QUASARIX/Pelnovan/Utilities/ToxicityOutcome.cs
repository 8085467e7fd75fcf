/*
 * Pairs one ThreeStateLogical code with its display text; Patient keeps a static table of these to
 * describe outcomes.
 */
namespace QUASARIX.Pelnovan.Utilities
{
    public class ToxicityOutcome
    {
        public ThreeStateLogical OutcomeCode { get; set; }
        public string OutcomeDescription { get; set; }

        public ToxicityOutcome(ThreeStateLogical tsl, string desc)
        {
            this.OutcomeCode = tsl;
            this.OutcomeDescription = desc;
        }

    }
}
