/*
 * Describes one enrolled patient: identifiers, cohort, dose indices for drugs A and B, a
 * three-state toxicity outcome, and entry and update times. A static table maps each
 * ThreeStateLogical value to its display text, and the description and label properties derive
 * text from the stored fields. Zero-based dose indices and one-based dose levels read and write
 * the same fields. Dates are held as DateTime but exposed to XML as invariant round-trip strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace QUASARIX.Pelnovan.Utilities
{
    [System.Serializable]
    public class Patient
    {
        /// <summary>
        /// Each code appears once, so looking up a code finds at most one entry, and the array
        /// order fixes the order of OutcomeDescriptions.
        /// </summary>
        static ToxicityOutcome[] m_ToxicityOutcomes =
                                                      {
                                                         new ToxicityOutcome(QUASARIX.Pelnovan.Utilities.ThreeStateLogical.tslYES, "toxicity"),
                                                         new ToxicityOutcome(QUASARIX.Pelnovan.Utilities.ThreeStateLogical.tslNO, "no toxicity"),
                                                         new ToxicityOutcome(QUASARIX.Pelnovan.Utilities.ThreeStateLogical.tslUNKNOWN, "pending")
                                                      };

        // property values
        private int m_iPID;
        private int m_iCohort;
        private int m_iDoseIndexA;
        private int m_iDoseIndexB;
        private string m_sDoseDesc;
        private System.DateTime m_dtEntryDate;
        private System.DateTime m_dtUpdatedDate;

        //--------------------------------------------------------------------------------------
        //
        //  Constructor
        //
        //-------------------------------------------------------------------------------------
        public Patient()
        {
        }

        //---------------------------------------------------------------------------------
        //
        //  public properties
        //
        //---------------------------------------------------------------------------------
        public static ToxicityOutcome[]
           ToxicityOutcomes
        {
            get
            {
                // A new array is returned on each read, so callers cannot reorder or replace
                // entries in the static table. The ToxicityOutcome objects themselves are shared,
                // and their setters are public.
                ToxicityOutcome[] ret = new ToxicityOutcome[m_ToxicityOutcomes.Length];
                m_ToxicityOutcomes.CopyTo(ret, 0);
                return ret;
            }//get
        }//Property:ToxicityOutcomes

        public int PID
        {
            get
            {
                return this.m_iPID;
            }
            set
            {
                this.m_iPID = value;
            }
        }//Property:PID

        public int Fingerprint { get; set; }

        public int Cohort
        {
            get
            {
                return this.m_iCohort;
            }
            set
            {
                this.m_iCohort = value;
            }
        }//Property:Cohort

        [XmlIgnore]
        public int DoseLevelA
        {
            // Level is index plus one: index 0 reads as level 1, and setting level 3 stores index
            // 2. A new patient has index 0, which is level 1.
            get { return this.m_iDoseIndexA + 1; }
            set { this.m_iDoseIndexA = value - 1; }
        }//Property: DoseLevel

        public int DoseIndexA
        {
            get
            {
                return this.m_iDoseIndexA;
            }
            set
            {
                this.m_iDoseIndexA = value;
            }
        }//Property:DoseIndexA
        /// <summary>
        /// Unlike DoseLevelA, this is not XmlIgnore, so XML carries both DoseLevelB and DoseIndexB.
        /// Both write the same field, and whichever is read last sets it.
        /// </summary>
        public int DoseLevelB
        {
            get { return this.m_iDoseIndexB + 1; }
            set { this.m_iDoseIndexB = value - 1; }
        }

        public int DoseIndexB
        {
            get
            {
                return this.m_iDoseIndexB;
            }
            set
            {
                this.m_iDoseIndexB = value;
            }
        }//Property:DoseIndexB

        /// <summary>
        /// Defaults to tslNO, the enum's zero value, so a new patient reads as "no toxicity" until
        /// this is set.
        /// </summary>
        public ThreeStateLogical OutcomeCode { get; set; }

        public string DoseDescription
        {
            get
            {
                return m_sDoseDesc;
            }
            set
            {
                m_sDoseDesc = value;
            }
        }

        public string OutcomeDescription
        {
            get { return OutcomeDescriptionFromOutcomeCode(OutcomeCode); }
        }//Property:OutcomeDescription

        public static string OutcomeDescriptionFromOutcomeCode(ThreeStateLogical outCode)
        {
            // Searches a fresh copy of the table, twice. A code with no entry gets a message built
            // with Enum.GetName, and for a value outside the enum the parentheses come out empty.
            return (from item in ToxicityOutcomes
                          where item.OutcomeCode == outCode
                          select item.OutcomeDescription).Count() > 0
                          ? (from item in ToxicityOutcomes
                             where item.OutcomeCode == outCode
                             select item.OutcomeDescription).First()
                         : "No description found for Outcome Code: (" +
                                   System.Enum.GetName(typeof(ThreeStateLogical), outCode) + ")";
        }//Method:OutcomeDescriptionFromOutcomeCode

        /// <summary>
        /// The date and time are stored as invariant round-trip text ("o"), so a file reads the same
        /// under any culture; text that is not in that form (older files) is read with Convert.ToDateTime.
        /// </summary>
        public string DateEntered
        {
            get
            {
                return m_dtEntryDate.ToString("o", CultureInfo.InvariantCulture);
            }
            set
            {
                // The exact round-trip form is tried first and keeps the DateTimeKind. Anything
                // else goes through Convert.ToDateTime under the current culture, which throws
                // FormatException on unreadable text and gives DateTime.MinValue for null.
                m_dtEntryDate = DateTime.TryParseExact(value, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime dt) ? dt : Convert.ToDateTime(value);
            }
        }

        /// <summary>
        /// The XML form goes through DateEntered, which keeps the time of day.
        /// </summary>
        [XmlIgnore]
        public DateTime EntryDate
        {
            get { return m_dtEntryDate; }
            set { m_dtEntryDate = value; }
        }

        public string DateUpdated
        {
            get
            {
                return m_dtUpdatedDate.ToString("o", CultureInfo.InvariantCulture);
            }
            set
            {
                m_dtUpdatedDate = DateTime.TryParseExact(value, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime dt) ? dt : Convert.ToDateTime(value);
            }
        }//Property:DateUpdated

        [XmlIgnore]
        public DateTime UpdatedDate
        {
            get { return m_dtUpdatedDate; }
            set { m_dtUpdatedDate = value; }
        }//Property UpdatedDate

        [XmlIgnore]
        public string ShowButton
        {
            get 
            {
                // IDs above 999999, i.e. seven digits or more, get the shorter label: 1234567
                // shows "Pat. ID 1234567" and 42 shows "Patient ID 42".
                if (m_iPID > 999999)
                {
                    return String.Format("Pat. ID {0}", this.m_iPID);
                }
                else
                {
                    return String.Format("Patient ID {0}", this.m_iPID);
                }

            }
        }//Property:ShowButton

        public static String[] OutcomeDescriptions
        {
            get 
            {
                // Descriptions come out in table order: "toxicity", "no toxicity", "pending".
                return (from item in ToxicityOutcomes
                        select item.OutcomeDescription).ToArray();
            }
        }//Property:OutcomeDescriptions
    }//Class:Patient
}//Namespace
