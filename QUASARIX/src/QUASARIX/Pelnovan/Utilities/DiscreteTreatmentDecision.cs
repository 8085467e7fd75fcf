using System;
using System.Xml.Serialization;

namespace QUASARIX.Pelnovan.Utilities
{
    /// <summary>
    /// Represents one of the tdsGO, tdsWAIT, tdsSTOP_EARLY, tdsSTOP_TRIALCOMPLETE, tdsERROR states a decision
    /// algorithm can return.
    ///
    /// <list type="ul">
    /// <listheader>The Status member can hold these values</listheader>
    /// <item><term>tdsGO</term><description>Go onto the next method (or if there is no more methods, treat the 
    /// treatment indices as the recommended treatment)</description></item>
    /// <item><term>tdsWAIT</term><description>Wait for more data</description></item>
    /// <item><term>tdsSTOP_EARLY</term><description>Stop the trial early</description></item>
    /// <item><term>tdsSTOP_TRIALCOMPLETE</term><description>Treat the trial indices as the recommended treatment</description></item>
    /// <item><term>tdsERROR</term><description>The decision object could not be made</description></item>
    /// <item><term>tdsSTOP_EARLY_CONVERGED</term><description>STOP Trial early because it has converged</description></item>
    /// </list>
    /// </summary>
    public class DiscreteTreatmentDecision
    {
        private TreatmentDecisionStatus m_tdsStatus ;
        private int                     m_iTreatmentIndexA ;
        private int                     m_iTreatmentIndexB ; 
        private int                     m_iCohort ;
        private String                  m_psExtraInfo ;
        private DateTime                m_dtDecisionTime ;

        /// <summary>
        /// A new decision starts as tdsERROR with both treatment indices at -1, so an algorithm
        /// that never sets a status reads as a failure, not as a GO.
        /// </summary>
        public DiscreteTreatmentDecision()
        {
            m_psExtraInfo       = "" ;            
            m_tdsStatus         = TreatmentDecisionStatus.tdsERROR ;
            m_iTreatmentIndexA  = -1 ;
            m_iTreatmentIndexB  = -1 ;
            m_iCohort           = 0  ;
        }
        public TreatmentDecisionStatus Status 
        {
            get 
            {
                return m_tdsStatus;
            }
            set 
            {
                m_tdsStatus = value;
            }
        }
        public int TreatmentIndexA
        {
            get 
            {
                return m_iTreatmentIndexA;
            }
            set 
            {
                m_iTreatmentIndexA = value;
            }
        }
        public int TreatmentIndexB
        {
            get 
            {
                return m_iTreatmentIndexB;
            }
            set 
            {
                m_iTreatmentIndexB = value;
            }
        }
        public int Cohort 
        {
            get 
            {
                return m_iCohort;
            }
            set 
            {
                m_iCohort = value;
            }
        }
        public String ExtraInfo 
        {
            get 
            {
                return m_psExtraInfo;
            }
            set 
            {
                m_psExtraInfo = value;
            }
        }
        public DateTime DecisionTime 
        {
            get {
                    return m_dtDecisionTime ;
            }
            set {
                    m_dtDecisionTime = value ;
            }
        }

    }
}
