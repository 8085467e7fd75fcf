/*
 * Holds the settings of a trial design as plain settable properties, with no validation and only
 * the type defaults of zero, false and null. It covers sample sizes, cohort size, early stopping
 * and elimination thresholds, the toxicity target and bounds, and dose counts and starting levels
 * for drugs A and B. It is marked Serializable so it can travel inside SimData.
 */
using System;

namespace BOIN
{
    [Serializable]
    public class TrialDesign
    {
        public Int32 MaximumSampleSize { get; set; }
        public Int32 CohortSize { get; set; }
        public Int32 EarlyStop { get; set; }
        public Boolean UseDefaultEliminateThreshold { get; set; }
        public Double EliminateDoseThreshold { get; set; }
        public Boolean ExtraSafe { get; set; }
        public Double Offset { get; set; }
        public Double TargetToxicityProbability {get; set;}
        public Boolean UseDefaultBounds {get; set;}
        public Double AcceptableToxicity_LowerBound {get; set;}
        public Double AcceptableToxicity_UpperBound {get; set;}
        public Boolean SingleDrugTrial { get; set; }
        public Boolean FindContours { get; set; }
        public int NumberOfDoses_DrugA { get; set; }
        public int NumberOfDoses_DrugB { get; set; }
        public int StartingDoseLevel_DrugA { get; set; }
        public int StartingDoseLevel_DrugB { get; set; }
        public int[] MaximumSampleSizeForSubTrials { get; set; }
    }
}
