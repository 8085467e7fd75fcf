using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using BOIN;
using QUASARIX.Pelnovan.Utilities;

namespace BOIN_Calculations
{
    public class BOINtrialConductor
    {
        /// <summary>
        /// App home path
        /// </summary>
        private String _sAppHomePath;

        /// <summary>
        /// Tallies of patients included in observed outcomes
        /// </summary>
        private int[,] _mOutcomeTallies;

        /// <summary>
        /// Tallies of patients experiencing toxic responses
        /// </summary>
        private int[,] _mToxicityTallies;

        /// <summary>
        /// Tallies of patients whose outcomes are not yet available because they are within their observation window
        /// </summary>
        private int[,] _mPendingTallies;

        /// <summary>
        /// Total number of pending patients of all dose levels
        /// </summary>
        private int _numTotalPending;

        /// <summary>
        /// BOINsimulation boundaries in a 5 x n array (rows typed with BOINsimulation.eBoundaryTypes)
        /// </summary>
        private int[,] _mBoundaries = BOINsimulation.Boundaries;

        /// <summary>
        /// Patients included in the decision
        /// </summary>
        private List<Patient> _patients;

        /// <summary>
        /// Design of the BOIN trial
        /// </summary>
        private TrialDesign _trialDesign;

        /// <summary>
        /// Index of the current dose of Drug A
        /// </summary>
        /// <remarks>Note this is the index which can be used for the 2-d arrays, so it is 1 less than the "level"</remarks>
        private int _iCurrDoseIdxA;

        /// <summary>
        /// Index of the current dose of Drug B
        /// </summary>
        /// <remarks>Note this is the index which can be used for the 2-d arrays, so it is 1 less than the "level"</remarks>
        private int _iCurrDoseIdxB;

        /// <summary>
        /// Decision of the dose for the next cohort
        /// </summary>
        private DiscreteTreatmentDecision _decision;

        /// <summary>
        /// Name of the script to be processed by R. This file is created into an empty directory and must be fully specified since
        /// it is processed by a new Process which may not allow relative paths (to be honest, I didn't test the relative path...)
        /// </summary>
        private String _sProcScriptName = "Rscript.R";

        /// <summary>
        /// R Script output
        /// </summary>
        private String _sProcessOutput;

        /// <summary>
        /// R stderror (used to tell if an error occurred)
        /// </summary>
        private List<String> _linesStandardError;

        /// <summary>
        /// Working directory for files used when executing R
        /// </summary>
        private String _sWorkingDirectory;

        /// <summary>
        /// Name of R script
        /// </summary>
        private String _sScriptFullName;

        /// <summary>
        /// Construct the conductor (gets it ready to be called with a call to GetDecision
        /// </summary>
        /// <param name="sSoftwareNameShort"></param>
        /// <param name="sAppHomePath">the application's home path, which should be the folder where the help file "ModifiedBOIN_Help.htm" and the folder "R" are located
        /// Folder "R" contains the files "Rscript.exe" (for processing commands within R) and "select.mtd.comb.R" which is the R script with the BOIN algorithm</param>
        public BOINtrialConductor(string sSoftwareNameShort, String sAppHomePath)
        {
            _decision = new DiscreteTreatmentDecision();
            _sAppHomePath = sAppHomePath;

            // Create the directory for all files used when executing R (e.g. script and file of results from processing script)
            String sSubD = "RunRfromHere";

            String sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), sSoftwareNameShort);
            _sWorkingDirectory = Path.Combine(sPath, sSubD);
            Directory.CreateDirectory(_sWorkingDirectory);

            // Fully specify the "executable" file to be processed with Rscript.exe
            _sScriptFullName = Path.Combine(_sWorkingDirectory, _sProcScriptName);
        }

        /// <summary>
        /// Get the decision of the next treatment (dose index A and B).

        /// </summary>
        /// <param name="td">TrialDesign</param>
        /// <param name="PatientList">all fully observed patients so far</param>
        /// <param name="dtDecisionDate">the date of the decision</param>
        /// <param name="tTimeTruncatedPatients">dummy value</param>
        /// <returns></returns>
        public DiscreteTreatmentDecision GetDecision(TrialDesign td, List<Patient> PatientList, DateTime dtDecisionDate, List<Patient> tTimeTruncatedPatients)
        {
            // Save the design (copy to private var)
            _trialDesign = td;

            // Copy patients to private variable
            _patients = PatientList;

            // Decision, simple version
            _decision.Status = TreatmentDecisionStatus.tdsGO;
            _decision.DecisionTime = dtDecisionDate;

            // Current cohort number
            int iCurrentCohort = 1;

            // Flag true if done with a cohort
            bool boNewCohort = false;

            // Set default dose indices
            _iCurrDoseIdxA = td.StartingDoseLevel_DrugA - 1;
            _iCurrDoseIdxB = td.StartingDoseLevel_DrugB - 1;


            // Now get the cohort for the last patient (not really needed)
            if (PatientList.Count >= 1)
            {
                iCurrentCohort = PatientList[PatientList.Count - 1].Cohort;

                _iCurrDoseIdxA = PatientList[PatientList.Count - 1].DoseIndexA;
                _iCurrDoseIdxB = PatientList[PatientList.Count - 1].DoseIndexB;
            }


            // Count number of patients in this cohort
            int iNobsCurrentCohort = 0;

            // Walks backwards from the last patient and stops at the first patient of another
            // cohort, so only the trailing run of equal cohort numbers is counted; this relies on
            // the list being in enrolment order.
            for (int iCntPatient = PatientList.Count - 1; iCntPatient >= 0; iCntPatient--)
            {
                if (iCurrentCohort != PatientList[iCntPatient].Cohort)
                {
                    // done
                    break;
                }
                iNobsCurrentCohort++;
            }


            // A full cohort advances the cohort number and sets boNewCohort, which is the only
            // path that reruns the dose-finding logic; a partial cohort keeps treating at the last
            // patient's dose.
            if (iNobsCurrentCohort >= td.CohortSize)
            {
                iCurrentCohort++;
                boNewCohort = true;
            }

            // Return the cohort that this patient will be assigned to
            _decision.Cohort = iCurrentCohort;

            try
            {

                // With no patients, or a last cohort numbered 0 that is then filled, the cohort
                // number is 1 and the starting dose combination is returned without tallying or
                // running R.
                if (1 == iCurrentCohort)
                {
                    _decision.TreatmentIndexA = td.StartingDoseLevel_DrugA - 1;
                    _decision.TreatmentIndexB = td.StartingDoseLevel_DrugB - 1;
                    _decision.ExtraInfo = "The first cohort should be treated at the starting dose combination.";
                    
                }
                else if (PatientList.Count >= _trialDesign.MaximumSampleSize && !_trialDesign.FindContours)
                {

                    TallyOutcome();
                    // The final selection is only run once every patient has an observed outcome;
                    // otherwise the caller is told to wait, with empty ExtraInfo.
                    if (_numTotalPending == 0)
                    {
                        
                        // This sets TreatmentIndexA/B to the selected MTD, so the returned indices
                        // are the final recommendation rather than a next dose.
                        ComputeCombinationSelectMTDUsingLocalR();
                        _decision.ExtraInfo = _sProcessOutput;
                        // Trial is finished
                        _decision.Status = TreatmentDecisionStatus.tdsSTOP_TRIALCOMPLETE;
                    }
                    else
                    {
                        _decision.Status = TreatmentDecisionStatus.tdsWAIT;
                        _decision.ExtraInfo = string.Empty;
                    }
                }
                else if (boNewCohort)
                {
                    // Tally results of each dose level
                    TallyOutcome();

                    // Generate a simple boundary table to show for this trial
                    SetBoundaryTable();

                    // If patient needs to be inputted, notify user here
                    if (_numTotalPending != 0)
                    {
                        // Pending outcomes anywhere in the grid block a new decision for a full
                        // cohort, so the look-ahead branches in ComputeDecision_SingleMTD are
                        // reached here only with nothing pending.
                        _decision.Status = TreatmentDecisionStatus.tdsWAIT;
                        _decision.ExtraInfo = string.Empty;
                        return _decision;
                    }

                    if (_trialDesign.FindContours)
                    {
                        // Sub-trial design
                        ComputeDecision_MTDcontour();
                    }
                    else
                    {
                        ComputeDecision_SingleMTD();
                    }
                    SetBoundaryTable();

                    // DisplayDecisionDetails indexes the boundary table by patient count minus 1,
                    // so it throws if the current dose has no patients; the catch below turns that
                    // into an Error decision.
                    DisplayDecisionDetails();

                    // Handle the end-of-trial scenarios where the last dose recommendation and the MTD must be different
                    if (_decision.Status == TreatmentDecisionStatus.tdsSTOP_TRIALCOMPLETE || _decision.Status == TreatmentDecisionStatus.tdsSTOP_EARLY_CONVERGED)
                    {
                        ComputeCombinationSelectMTDUsingLocalR();
                        _decision.ExtraInfo = _decision.ExtraInfo + Environment.NewLine + Environment.NewLine + _sProcessOutput;
                    }
                }
                else
                {
                    // Normal next patient the same dose
                    _decision.TreatmentIndexA = _iCurrDoseIdxA;
                    _decision.TreatmentIndexB = _iCurrDoseIdxB;
                    _decision.ExtraInfo = "Treat this patient at the current cohort's dose level.";
                }
            }
            catch (Exception e)
            {
                // Any failure, including R stderr output and unparsable R results, is reported as
                // an Error decision carrying the full exception text instead of being rethrown.
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("While attempting to compute the next decision the following occurred:{0}{0}{1}{0}", Environment.NewLine, e.ToString());
                _decision.ExtraInfo = sb.ToString();
                _decision.Status = TreatmentDecisionStatus.tdsERROR;
            }
            return _decision;
        }

        /// <summary>
        /// Tally outcomes and store into 2-d arrays.
        /// </summary>
        private void TallyOutcome()
        {
            // The tallies are rebuilt from scratch on every call, so they always reflect exactly
            // the patient list given to GetDecision.
            _mOutcomeTallies = new int[_trialDesign.NumberOfDoses_DrugA, _trialDesign.NumberOfDoses_DrugB];
            _mToxicityTallies = new int[_trialDesign.NumberOfDoses_DrugA, _trialDesign.NumberOfDoses_DrugB];
            _mPendingTallies = new int[_trialDesign.NumberOfDoses_DrugA, _trialDesign.NumberOfDoses_DrugB];
            _numTotalPending = 0;

            // Structure for script
            int iDoseIdxA;
            int iDoseIdxB;
            for (int cnt = 0; cnt < _patients.Count; cnt++)
            {
                iDoseIdxA = _patients[cnt].DoseLevelA - 1;
                iDoseIdxB = _patients[cnt].DoseLevelB - 1;
                // Every patient counts toward the outcome tally, pending ones included; a pending
                // patient adds to npts but not to ntox.
                _mOutcomeTallies[iDoseIdxA, iDoseIdxB]++;
                if (_patients[cnt].OutcomeCode == ThreeStateLogical.tslYES)
                {
                    _mToxicityTallies[iDoseIdxA, iDoseIdxB]++;
                }
                else if (_patients[cnt].OutcomeCode == ThreeStateLogical.tslUNKNOWN)
                {
                    _mPendingTallies[iDoseIdxA, iDoseIdxB]++;
                    _numTotalPending++;
                }
            }
        }


        /// <summary>
        /// Set the dose escalation/de-escalation boundary table BOINsimulation Boundaries
        /// </summary>
        private void SetBoundaryTable()
        {
            TrialDesign td = _trialDesign;
            const int nSim = 1;
            List<Scenario> ScenarioList = new List<Scenario>();

            int iMaxSampleSize = td.MaximumSampleSize;
            if (!td.SingleDrugTrial && td.FindContours)
            {
                // For contour designs the boundary table is sized for the largest subtrial so its
                // columns cover every subtrial's possible patient count.
                iMaxSampleSize = td.MaximumSampleSizeForSubTrials.Max();
            }

            // The instance is constructed only for its side effects on static state: GetBoundary
            // and Boundaries are static, so the instance variable itself is never read.
            BOINsimulation boinSim = new BOINsimulation(td.TargetToxicityProbability,
                                                        iMaxSampleSize / td.CohortSize,
                                                        td.CohortSize,
                                                        td.EarlyStop,
                                                        td.AcceptableToxicity_LowerBound,
                                                        td.AcceptableToxicity_UpperBound,
                                                        td.EliminateDoseThreshold,
                                                        td.ExtraSafe,
                                                        td.Offset,
                                                        ScenarioList,
                                                        td.StartingDoseLevel_DrugA,
                                                        nSim);

            // Compute the boundary table
            BOINsimulation.GetBoundary();

            // Get result of boundary table into class variable
            _mBoundaries = BOINsimulation.Boundaries;

        }

        /// <summary>
        /// Ouput showing the current dose's tallies and its escalation/de-escalation boundaries
        /// </summary>
        private void DisplayDecisionDetails()
        {
            StringBuilder sbOutput = new StringBuilder();
            // Reads tallies at the current dose, which is the last patient's dose, not the newly
            // recommended one.
            sbOutput.AppendFormat("The number of patients treated at the current dose = {0}", _mOutcomeTallies[_iCurrDoseIdxA, _iCurrDoseIdxB]);
            sbOutput.Append(Environment.NewLine);
            sbOutput.AppendFormat("The number of patients experiencing a DLT at the current dose = {0}", _mToxicityTallies[_iCurrDoseIdxA, _iCurrDoseIdxB]);
            sbOutput.Append(Environment.NewLine);
            // Boundary columns start at n = 1, so the column is n - 1; for example 3 patients at
            // the current dose read column 2. Row 1 holds the escalation limit and row 2 the
            // de-escalation limit.
            sbOutput.AppendFormat("Dose escalation boundary: escalate if DLT <= {0}", _mBoundaries[(int)BOINsimulation.eBoundaryTypes.eEscalate, _mOutcomeTallies[_iCurrDoseIdxA, _iCurrDoseIdxB] - 1]);// column is n - 1 because boundary starts at n = 1
            sbOutput.Append(Environment.NewLine);
            sbOutput.AppendFormat("Dose de-escalation boundary: de-escalate if DLT >= {0}", _mBoundaries[(int)BOINsimulation.eBoundaryTypes.eDe_escalate, _mOutcomeTallies[_iCurrDoseIdxA, _iCurrDoseIdxB] - 1]);

            _decision.ExtraInfo += Environment.NewLine + Environment.NewLine + sbOutput.ToString();
        }

        /// <summary>
        /// Run R to get the next dose for MTD contour design
        /// </summary>
        private void ComputeDecision_MTDcontour()
        {
            // The contour design uses a single all-zero look-ahead, meaning the observed toxicity
            // tallies are sent unchanged.
            List<int[,]> LookaheadOutcomes = new List<int[,]>();
            LookaheadOutcomes.Add(new int[_trialDesign.NumberOfDoses_DrugA, _trialDesign.NumberOfDoses_DrugB]);

            if (_numTotalPending != 0)
            {
                _decision.Status = TreatmentDecisionStatus.tdsWAIT;
                _decision.ExtraInfo = string.Empty;
                return;
            }


            // ProcessListOfLookaheadOutcomes reallocates this array to one row per R output line,
            // so this initial size is not what is read afterwards.
            int[,] mDoseDecisions = new int[LookaheadOutcomes.Count, 2];
            bool boMTDContourStopsEarlyConverged;
            ProcessListOfLookaheadOutcomes(LookaheadOutcomes, ref mDoseDecisions, out boMTDContourStopsEarlyConverged);

            // The dose is only taken when R's last line was a dose; termination and MTD-not-found
            // statuses set inside ProcessListOfLookaheadOutcomes are left as they are.
            if (_decision.Status == TreatmentDecisionStatus.tdsGO)
            {
                _decision.TreatmentIndexA = mDoseDecisions[0, 0];
                _decision.TreatmentIndexB = mDoseDecisions[0, 1];
                return;
            }

        }

        /// <summary>
        /// Run R to get the next dose for usual single dose design i.e., not MTD contour design
        /// </summary>
        private void ComputeDecision_SingleMTD()
        {
            List<int[,]> LookaheadOutcomes = new List<int[,]>();

            // Start with the next cohort being at the current dose and no-one with pending outcomes
            LookaheadOutcomes.Add(new int[_trialDesign.NumberOfDoses_DrugA, _trialDesign.NumberOfDoses_DrugB]);

            // Check for pending subjects in the current dose
            if (_mPendingTallies[_iCurrDoseIdxA, _iCurrDoseIdxB] != 0)
            {
                // Duplicate the outcomes, revised to be as-of the observed outcomes for this dose
                int[,] mLookaheadOutcomes = new int[_trialDesign.NumberOfDoses_DrugA, _trialDesign.NumberOfDoses_DrugB];
                // The second scenario treats every pending patient at the current dose as toxic,
                // so the first (all non-toxic) and this one bracket the possible outcomes.
                mLookaheadOutcomes[_iCurrDoseIdxA, _iCurrDoseIdxB] = _mPendingTallies[_iCurrDoseIdxA, _iCurrDoseIdxB];
                LookaheadOutcomes.Add(mLookaheadOutcomes);
            }

            // Without any pending subjects now, we can run select.mtd, all we need to do in the local script is tally up the toxicities and patients observed
            // mDoseDecisions * 2 = two-column array (A value, B value) of the doses
            bool boAllTooToxic;
            int[,] mDoseDecisions = new int[LookaheadOutcomes.Count, 2];
            bool boMTDContourStopsEarlyConverged;
            boAllTooToxic = ProcessListOfLookaheadOutcomes(LookaheadOutcomes, ref mDoseDecisions, out boMTDContourStopsEarlyConverged);


            // A termination from R because of the patient count overrides everything else, and
            // ExtraInfo already holds R's message.
            if (_decision.Status == TreatmentDecisionStatus.tdsSTOP_EARLY_CONVERGED)
            {
                return;
            }


            // Only when every scenario says the lowest dose is too toxic; a single such scenario
            // yields -1 in its row and fails the unanimity check instead.
            if (boAllTooToxic)
            {
                // Lowest dose is too toxic so trial is over
                _decision.Status = TreatmentDecisionStatus.tdsSTOP_EARLY;
                _decision.ExtraInfo = "Terminate the trial because the lowest dose is too toxic";
                return;
            }

            // Now only move on if answer is unanimous
            //NOTE: Could do a vote if all three look-ahead recommendations are located in the same dose level and the called dose level is a neighbor of the current dose
            for (int cnt = 0; cnt < mDoseDecisions.GetLength(0); cnt++)
            {
                if (mDoseDecisions[cnt, 0] != mDoseDecisions[0, 0] || mDoseDecisions[cnt, 1] != mDoseDecisions[0, 1])
                {
                    _decision.Status = TreatmentDecisionStatus.tdsWAIT;
                    _decision.ExtraInfo = "";
                    return;
                }
            }

            // Check those who have the same value (i.e., HYPOTHETICAL OUTCOMES)
            // Go up?
            int iMove_a = mDoseDecisions[0, 0] - _iCurrDoseIdxA;
            int iMove_b = mDoseDecisions[0, 1] - _iCurrDoseIdxB;

            if (iMove_a == 0 && iMove_b == 0)
            {
                // Same dose
                _decision.TreatmentIndexA = mDoseDecisions[0, 0];
                _decision.TreatmentIndexB = mDoseDecisions[0, 1];
                _decision.Status = TreatmentDecisionStatus.tdsGO;
                return;
            }

            // Test for one neighbor = pending. If the neighbor(s) are not pending, we'll go through the process of testing all of the lookahead outcomes to see if all result in the
            // same same dose recommendation, which as above, would make the decision unanimous.
            if (iMove_a > 0 || iMove_b > 0)
            {
                //Pending outcomes at higher dose, here lit say if any potential of overdosing, stay?
                if (IsOnePossibleEscalation())
                {
                    _decision.TreatmentIndexA = mDoseDecisions[0, 0];
                    _decision.TreatmentIndexB = mDoseDecisions[0, 1];
                    _decision.Status = TreatmentDecisionStatus.tdsGO;
                    return;

                }
                // Create two arrays contrived from possible pending outcomes
                List<int[,]> NewLookaheadOutcomes = GeneratePossibleOutcomes(_iCurrDoseIdxA, _iCurrDoseIdxB + 1,
                                                      _iCurrDoseIdxA + 1, _iCurrDoseIdxB);

                mDoseDecisions = new int[NewLookaheadOutcomes.Count, 2];
                boAllTooToxic = ProcessListOfLookaheadOutcomes(NewLookaheadOutcomes, ref mDoseDecisions, out boMTDContourStopsEarlyConverged);

                if (boAllTooToxic)
                {
                    // Lowest dose is too toxic so trial is over
                    _decision.Status = TreatmentDecisionStatus.tdsSTOP_EARLY;
                    _decision.ExtraInfo = "Terminate the trial because the lowest dose is too toxic";
                    return;
                }

                // Now only move on if answer is unanimous
                //NOTE: Could do a vote if all three look-ahead recommendations are located in the same dose level and the called dose level is a neighbor of the current dose
                for (int cnt = 0; cnt < mDoseDecisions.GetLength(0); cnt++)
                {
                    if (mDoseDecisions[cnt, 0] != mDoseDecisions[0, 0] || mDoseDecisions[cnt, 1] != mDoseDecisions[0, 1])
                    {
                        _decision.Status = TreatmentDecisionStatus.tdsWAIT;
                        _decision.ExtraInfo = string.Empty;
                        return;
                    }
                }

                // Finally, we have a decision!!
                _decision.TreatmentIndexA = mDoseDecisions[0, 0];
                _decision.TreatmentIndexB = mDoseDecisions[0, 1];
                _decision.Status = TreatmentDecisionStatus.tdsGO;
                return;
            }

            // Mirrors the escalation branch with the lower neighbours; at index 0 in either drug
            // de-escalation is allowed immediately, which also avoids reading index -1.
            if (iMove_a < 0 || iMove_b < 0)
            {
                if (IsOnePossibleDeEscalation())
                {
                    _decision.TreatmentIndexA = mDoseDecisions[0, 0]; 
                    _decision.TreatmentIndexB = mDoseDecisions[0, 1]; 
                    _decision.Status = TreatmentDecisionStatus.tdsGO;
                    return;
                }
                // Create two arrays contrived from possible pending outcomes
                List<int[,]> NewLookaheadOutcomes = GeneratePossibleOutcomes(_iCurrDoseIdxA, _iCurrDoseIdxB - 1,
                                                      _iCurrDoseIdxA - 1, _iCurrDoseIdxB);

                mDoseDecisions = new int[NewLookaheadOutcomes.Count, 2];
                boAllTooToxic = ProcessListOfLookaheadOutcomes(NewLookaheadOutcomes, ref mDoseDecisions, out boMTDContourStopsEarlyConverged);

                if (boAllTooToxic)
                {
                    // Lowest dose is too toxic so trial is over
                    _decision.Status = TreatmentDecisionStatus.tdsSTOP_EARLY;
                    _decision.ExtraInfo = "Terminate the trial because the lowest dose is too toxic";
                    return;
                }

               // Finally, we have a decision!!
                  for (int cnt = 0; cnt < mDoseDecisions.GetLength(0); cnt++)
                  {
                      if (mDoseDecisions[cnt, 0] != mDoseDecisions[0, 0] || mDoseDecisions[cnt, 1] != mDoseDecisions[0, 1])
                      {
                          _decision.Status = TreatmentDecisionStatus.tdsWAIT;
                          _decision.ExtraInfo = string.Empty;
                          return;
                      }
                  }

                _decision.TreatmentIndexA = mDoseDecisions[0, 0];
                _decision.TreatmentIndexB = mDoseDecisions[0, 1];
                
                _decision.Status = TreatmentDecisionStatus.tdsGO;
                return;
            }

            // Reached only if neither move is nonzero, which the same-dose check above already
            // handles.
            _decision.Status = TreatmentDecisionStatus.tdsWAIT;
            _decision.ExtraInfo = "";
            return;
        }

        private bool IsOnePossibleDeEscalation()
        {
            bool result = false;
            // With either drug at its lowest dose the neighbour check is skipped and de-escalation
            // counts as possible, which also keeps the -1 index from being read.
            if (_iCurrDoseIdxA == 0 || _iCurrDoseIdxB == 0)
            {
                result = true;
                return result;
            }
            if (!result)
            {
                result = _mPendingTallies[_iCurrDoseIdxA, _iCurrDoseIdxB - 1] == 0 && _mPendingTallies[_iCurrDoseIdxA - 1, _iCurrDoseIdxB] == 0;
            }
            return result;
        }

        private bool IsOnePossibleEscalation()
        {
            bool result = false;
            // With either drug at its highest dose the neighbour check is skipped, which keeps the
            // +1 index within the array.
            if (_iCurrDoseIdxA == _trialDesign.NumberOfDoses_DrugA - 1 || _iCurrDoseIdxB == _trialDesign.NumberOfDoses_DrugB - 1)
            {
                result = true;
                return result;
            }
            if (!result)
            {
                result = _mPendingTallies[_iCurrDoseIdxA, _iCurrDoseIdxB + 1] == 0 && _mPendingTallies[_iCurrDoseIdxA + 1, _iCurrDoseIdxB] == 0;
            }
            return result;
        }




        /// <summary>
        /// Generate a list of outcomes given two scenarios of pending outcomes (assume only two dose levels can have pending outcomes)
        /// </summary>
        /// <param name="idxDoseA1">Dose A index for scenario 1</param>
        /// <param name="idxDoseB1">Dose B index for scenario 1</param>
        /// <param name="idxDoseA2">Dose A index for scenario 2</param>
        /// <param name="idxDoseB2">Dose B index for scenario 2</param>
        /// <returns>List of outcomes with all combinations of zero through the number of pending cases for the two dose levels specified</returns>
        private List<int[,]> GeneratePossibleOutcomes(int idxDoseA1, int idxDoseB1, int idxDoseA2, int idxDoseB2)
        {
            List<int[,]> lstOutcomes = new List<int[,]>();

            int numPendingInDose1 = _mPendingTallies[idxDoseA1, idxDoseB1];
            int numPendingInDose2 = _mPendingTallies[idxDoseA2, idxDoseB2];

            // Loops run to the pending count inclusive, giving (n1 + 1) x (n2 + 1) scenarios; with
            // nothing pending a single all-zero scenario results.
            for (int cnt1 = 0; cnt1 < numPendingInDose1 + 1; cnt1++)
            {
                for (int cnt2 = 0; cnt2 < numPendingInDose2 + 1; cnt2++)
                {
                    int[,] mOutcome = new int[_trialDesign.NumberOfDoses_DrugA, _trialDesign.NumberOfDoses_DrugB];
                    // The second assignment overwrites the first if both positions name the same
                    // dose pair.
                    mOutcome[idxDoseA1, idxDoseB1] = cnt1;
                    mOutcome[idxDoseA2, idxDoseB2] = cnt2;
                    lstOutcomes.Add(mOutcome);
                }
            }


            return lstOutcomes;
        }

        /// <summary>
        /// Create an instance of a process with special options in order to run R scripts through the script Rscript.exe
        /// </summary>
        /// <returns>The Process with its StartInfo that will be used to run the desired R script</returns>
        private Process CreateAndInitProcess()
        {

            Process pSummary = new Process()
            {
                StartInfo =
                        {
                            FileName = Path.Combine(_sAppHomePath, @"R\bin\i386\Rscript.exe"),   // for console applications --> through Rscript.exe, Environment.CurrentDirectory
                            UseShellExecute = false,          // if false, could throw exception in some terminal (win32.amd64bit), see http://stackoverflow.com/questions/15969801/system-incorrectfunctionexception-when-using-process-start
                            WorkingDirectory = _sWorkingDirectory,  // Cannot run R scripts whose paths contain space(s), so the script is run from its own working directory
                            CreateNoWindow = true,            // could be connected with "WorkingDirectory"
                            RedirectStandardOutput = true,    // for decision outputs
                            RedirectStandardError = true,     // for error outputs
                            EnvironmentVariables = { { "R_DEFAULT_PACKAGES", "NULL" } },
                            Arguments = _sProcScriptName
                        },
                EnableRaisingEvents = true

            };

            // Any non-empty stderr line is later treated as a failure, so package startup messages
            // written to stderr would also abort the decision.
            pSummary.ErrorDataReceived += new DataReceivedEventHandler(pSummary_ErrorDataReceived);

            return pSummary;
        }



        /// <summary>
        /// Process the scripts in R, return the list of dose decisions for all lookahead outcomes
        /// </summary>
        /// <param name="LookaheadOutcomes">Outcomes for all possible next doses</param>
        /// <param name="mDoseDecisions">returns array of dose decisions</param>
        /// <param name="boMTDContourStopsEarlyConverged">returns true if every outcome says there are no more subtrials</param>
        /// <returns>returns boolean indicating whether or now the dose decision is too toxic</returns>
        private bool ProcessListOfLookaheadOutcomes(List<int[,]> LookaheadOutcomes, ref int[,] mDoseDecisions, out bool boMTDContourStopsEarlyConverged)
        {

            boMTDContourStopsEarlyConverged = false;

            TrialDesign td = _trialDesign;


            // Create the script for R
            StreamWriter sw = File.CreateText(_sScriptFullName);



            // Base statements
            sw.WriteLine("library(stats)");
            sw.WriteLine("library(BOIN)");

            if (td.FindContours)
            {
                String sPath = Path.Combine(_sAppHomePath, @"R\next.subtrial2_for_winApp.R").Replace(@"\", @"\\");
                sw.WriteLine("source(\"" + sPath + "\")");

                sPath = Path.Combine(_sAppHomePath, @"R\next.comb2_for_winApp.R").Replace(@"\", @"\\");
                sw.WriteLine("source(\"" + sPath + "\")");
            }

            // Function call
            StringBuilder sbFnCall = new StringBuilder();
            if (td.FindContours)
            {
                sbFnCall.Append("next.comb2_for_winAPP(");

            }
            else
            {
                sbFnCall.Append("next.comb(");
            }
            // Numbers are formatted with the invariant culture, so a locale using a comma decimal
            // separator still writes valid R arguments such as 0.3.
            sbFnCall.AppendFormat(CultureInfo.InvariantCulture, "target={0}, npts=npts, ntox=ntox,", td.TargetToxicityProbability);
            // R dose levels are 1-based, so the 0-based indices are shifted up by one.
            sbFnCall.AppendFormat("dose.curr=c({0},{1}), ", _iCurrDoseIdxA + 1, _iCurrDoseIdxB + 1);

            if (td.FindContours)
            {
                sbFnCall.Append("ncohort=c(");
                if (td.MaximumSampleSizeForSubTrials == null || td.MaximumSampleSizeForSubTrials.Length == 0)
                {
                    throw new InvalidOperationException("MaximumSampleSizeForSubtrials can't be null or empty when getting the next dose combination.");
                }
                // Integer division drops any remainder, e.g. 20 patients with cohort size 3 gives
                // 6 cohorts.
                sbFnCall.AppendFormat("{0}", td.MaximumSampleSizeForSubTrials[0] / td.CohortSize);
                for (int iSubTrialIdx = 1; iSubTrialIdx < td.MaximumSampleSizeForSubTrials.Length; iSubTrialIdx++)
                {
                    sbFnCall.AppendFormat(",{0}", td.MaximumSampleSizeForSubTrials[iSubTrialIdx] / td.CohortSize);
                }
                sbFnCall.Append("), ");
                sbFnCall.AppendFormat("cohortsize={0}, ", td.CohortSize);
            }

            sbFnCall.AppendFormat(CultureInfo.InvariantCulture, "n.earlystop={0}, p.saf={1}, ", td.EarlyStop, td.AcceptableToxicity_LowerBound);

            sbFnCall.AppendFormat(CultureInfo.InvariantCulture, "p.tox={0}, cutoff.eli={1}, ", td.AcceptableToxicity_UpperBound, td.EliminateDoseThreshold);

            if (td.ExtraSafe)
            {
                sbFnCall.Append("extrasafe=TRUE, ");
            }
            else
            {
                sbFnCall.Append("extrasafe=FALSE, ");
            }
            sbFnCall.AppendFormat(CultureInfo.InvariantCulture, "offset={0})", td.Offset);


            // Create terms for Outcomes and Toxicities
            int drugADoseTotal = _trialDesign.NumberOfDoses_DrugA;
            int drugBDoseTotal = _trialDesign.NumberOfDoses_DrugB;

            StringBuilder sbOutcomes = new StringBuilder("npts <- matrix(c(");
            StringBuilder sbToxicities = new StringBuilder("ntox <- matrix(c(");
            for (int cntr = 0; cntr < drugADoseTotal; cntr++)
            {
                for (int cntc = 0; cntc < drugBDoseTotal; cntc++)
                {
                    sbOutcomes.AppendFormat("{0}", _mOutcomeTallies[cntr, cntc]);
                    // The flat position cntr * ncol + cntc is compared with the last cell to put
                    // ", " between values and close the call after the final one; byrow=TRUE keeps
                    // rows as Drug A levels.
                    if (cntr * drugBDoseTotal + cntc != drugADoseTotal * drugBDoseTotal - 1)
                    {
                        sbOutcomes.Append(", ");
                    }
                    else
                    {
                        sbOutcomes.AppendFormat("), byrow=TRUE, ncol={0})", drugBDoseTotal);
                    }
                }
            }
            // npts is written once and shared by every scenario, since look-ahead scenarios change
            // only toxicity counts.
            sw.WriteLine(sbOutcomes);



            // Loop through toxicity tallies
            for (int iSetCnt = 0; iSetCnt < LookaheadOutcomes.Count; iSetCnt++)
            {
                sbToxicities.Clear();
                sbToxicities.Append("ntox <- matrix(c(");

                SetToxicityTally(ref sbToxicities, LookaheadOutcomes[iSetCnt]);
                sw.WriteLine(sbToxicities);

                // Write call to BOIN's function
                sw.WriteLine(sbFnCall);

            }
            sw.Close();



            Process pSummary = CreateAndInitProcess();
            _linesStandardError = new List<string>();

            // Run the process for the process
            pSummary.Start();
            // stderr is read asynchronously and stdout to its end before waiting, so that R cannot
            // block on a full pipe while this thread waits for exit.
            pSummary.BeginErrorReadLine();
            StringReader srOutput = new StringReader(pSummary.StandardOutput.ReadToEnd());
            pSummary.WaitForExit();
            pSummary.Close();

            if (_linesStandardError.Count != 0)
            {
                throw new Exception(String.Join(Environment.NewLine, _linesStandardError));
            }

            // Read the console output and check each line to see if it is a terminating line
            string sOutputLine = string.Empty;
            List<string> lstProcessOutput = new List<string>();

            // Save decision to external file (for debugging convenience)
            StreamWriter swStandardOutput = File.CreateText(Path.Combine(_sWorkingDirectory, "RstandardOutput.txt"));
            while ((sOutputLine = srOutput.ReadLine()) != null)
            {
                swStandardOutput.WriteLine(sOutputLine);
                lstProcessOutput.Add(sOutputLine);
            }
            swStandardOutput.Close();

            // The R output would be like "Terminate the trial because the lowest dose is too toxic","0.5","0.28","c(1,5)","c(1,5)","c(1,5)"/, and "The MTD are(1,2)"/"c(1,2)"
            mDoseDecisions = new int[lstProcessOutput.Count, 2];

            int iTooToxicCount = 0;
            int iMTDContourStopsEarlyCount = 0;

            for (int cnt = 0; cnt < lstProcessOutput.Count; cnt++)
            {
                if (td.FindContours)
                {
                    if (lstProcessOutput[cnt].Contains(@"Terminate the trial due to exhausting"))
                    {
                        _decision.Status = TreatmentDecisionStatus.tdsSTOP_TRIALCOMPLETE;
                        _decision.ExtraInfo = lstProcessOutput[cnt];  //show it....

                        // Contour exhaustion ends the trial with MTD found at once and returns
                        // false, so the caller does not treat it as all doses too toxic.
                        return false; // must terminate this loop here, otherwise may get next terminate signal to overwrite this one 
                    }
                    else if (lstProcessOutput[cnt].Contains(@"Terminate the trial because the lowest dose"))
                    {
                        iTooToxicCount++;
                        // -1 and -2 in column 0 mark lowest-dose-too-toxic and no-more-subtrials
                        // rows; they also make those rows disagree with any real dose in the
                        // unanimity check.
                        mDoseDecisions[cnt, 0] = -1;
                        _decision.Status = TreatmentDecisionStatus.tdsSTOP_EARLY;
                        _decision.ExtraInfo = lstProcessOutput[cnt];

                    }
                    else if (lstProcessOutput[cnt].Contains(@"Terminate the trial because there are no more subtrials"))
                    {
                        iMTDContourStopsEarlyCount++;
                        mDoseDecisions[cnt, 0] = -2;
                        _decision.Status = TreatmentDecisionStatus.tdsSTOP_EARLY_CONVERGED;
                        _decision.ExtraInfo = lstProcessOutput[cnt];


                    }
                    else
                    {
                        // Takes the first '(' and first ')' on the line, so an output like
                        // "c(1,5)" yields levels 1 and 5, stored as indices 0 and 4.
                        int idxDose = lstProcessOutput[cnt].IndexOf("(");
                        int idxDoseEnd = lstProcessOutput[cnt].IndexOf(")");
                        if (idxDose == -1 || idxDoseEnd == -1)
                        {
                            throw new Exception(DisplayErrorMessage(lstProcessOutput[cnt]));
                        }
                        else
                        {
                            String[] sDoses = lstProcessOutput[cnt].Substring(idxDose + 1, idxDoseEnd - idxDose - 1).Split(',');
                            if (sDoses.Length != 2)
                            {
                                throw new Exception(DisplayErrorMessage(lstProcessOutput[cnt]));
                            }
                            else
                            {
                                try
                                {
                                    mDoseDecisions[cnt, 0] = Convert.ToInt32(sDoses[0]) - 1;
                                    mDoseDecisions[cnt, 1] = Convert.ToInt32(sDoses[1]) - 1;
                                }
                                catch
                                {
                                    throw new Exception(DisplayErrorMessage(lstProcessOutput[cnt]));
                                }
                            }

                        }
                        // Status and ExtraInfo are overwritten by each line, so after the loop
                        // they reflect the last line R printed.
                        _decision.Status = TreatmentDecisionStatus.tdsGO;
                        _decision.ExtraInfo = lstProcessOutput[cnt];
                    }
                }
                else
                {
                    if (lstProcessOutput[cnt].Contains(@"Terminate the trial because the number of patients"))
                    {
                        _decision.Status = TreatmentDecisionStatus.tdsSTOP_EARLY_CONVERGED;
                        _decision.ExtraInfo = lstProcessOutput[cnt];  //show it....

                        return false; // must terminate this loop here, otherwise may get next terminate signal to overwrite this one 
                    }
                    else if (lstProcessOutput[cnt].Contains(@"Terminate the trial because the lowest dose"))
                    {
                        iTooToxicCount++;
                        mDoseDecisions[cnt, 0] = -1;
                        _decision.Status = TreatmentDecisionStatus.tdsSTOP_EARLY;
                        _decision.ExtraInfo = lstProcessOutput[cnt];

                    }
                    else
                    {
                        int idxDose = lstProcessOutput[cnt].IndexOf("(");
                        int idxDoseEnd = lstProcessOutput[cnt].IndexOf(")");
                        if (idxDose == -1 || idxDoseEnd == -1)
                        {
                            throw new Exception(DisplayErrorMessage(lstProcessOutput[cnt]));
                        }
                        else
                        {
                            String[] sDoses = lstProcessOutput[cnt].Substring(idxDose + 1, idxDoseEnd - idxDose - 1).Split(',');
                            if (sDoses.Length != 2)
                            {
                                throw new Exception(DisplayErrorMessage(lstProcessOutput[cnt]));
                            }
                            else
                            {
                                try
                                {
                                    mDoseDecisions[cnt, 0] = Convert.ToInt32(sDoses[0]) - 1;
                                    mDoseDecisions[cnt, 1] = Convert.ToInt32(sDoses[1]) - 1;
                                }
                                catch
                                {
                                    throw new Exception(DisplayErrorMessage(lstProcessOutput[cnt]));
                                }
                            }

                        }
                        _decision.Status = TreatmentDecisionStatus.tdsGO;
                        _decision.ExtraInfo = lstProcessOutput[cnt];
                    }
                }
            }

            // True only when every output line said there are no more subtrials; with no output
            // lines at all both results are true.
            boMTDContourStopsEarlyConverged = iMTDContourStopsEarlyCount == lstProcessOutput.Count;
            return iTooToxicCount == lstProcessOutput.Count;
        }



        /// <summary>
        /// Event raised for debugging process for R. Reads lines and catches errors
        /// </summary>
        /// <param name="sendingProcess"></param>
        /// <param name="LineStandardError"></param>
        void pSummary_ErrorDataReceived(object sendingProcess, DataReceivedEventArgs LineStandardError)
        {
            if (!string.IsNullOrEmpty(LineStandardError.Data))
            {
                _linesStandardError.Add(LineStandardError.Data);
            }
        }

        /// <summary>
        /// Set the mock tally for the next assuming one subject is added of this combination of the doses
        /// </summary>
        /// <param name="sbToxicityTally">This tally is updated</param>
        /// <param name="mLookaheadTally">Set this combination to a toxicity</param>
        private void SetToxicityTally(ref StringBuilder sbToxicityTally, int[,] mLookaheadTally)
        {

            int drugADoseTotal = mLookaheadTally.GetLength(0);
            int drugBDoseTotal = mLookaheadTally.GetLength(1);

            for (int cntr = 0; cntr < drugADoseTotal; cntr++)
            {
                for (int cntc = 0; cntc < drugBDoseTotal; cntc++)
                {
                    // Each cell is the observed toxic count plus the scenario's hypothetical toxic
                    // count for that dose pair.
                    sbToxicityTally.AppendFormat("{0}", _mToxicityTallies[cntr, cntc] + mLookaheadTally[cntr, cntc]);
                    if (cntr * drugBDoseTotal + cntc != drugADoseTotal * drugBDoseTotal - 1)
                    {
                        sbToxicityTally.Append(", ");
                    }
                    else
                    {
                        sbToxicityTally.AppendFormat("), byrow=TRUE, ncol={0})", drugBDoseTotal);
                    }
                }
            }
        }

        /// <summary>
        /// Run Local R (embedded within this application) to get summary of the total patients and total toxic responses for specified dose
        /// and the next decision
        /// </summary>
        private void ComputeCombinationSelectMTDUsingLocalR()
        {
            TrialDesign td = _trialDesign;

            // Create the script for R
            StreamWriter sw = File.CreateText(_sScriptFullName);

            sw.WriteLine("library(stats)");
            sw.WriteLine("library(BOIN)");

            String sPath = Path.Combine(_sAppHomePath, @"R\select.mtd.comb.R").Replace(@"\", @"\\");
            sw.WriteLine("source(\"" + sPath + "\")");



            // Function call
            StringBuilder sbFnCall = new StringBuilder("select.mtd.comb(");
            sbFnCall.AppendFormat(CultureInfo.InvariantCulture, "target={0}, npts=npts, ntox=ntox,", td.TargetToxicityProbability);
            if (td.ExtraSafe)
            {
                sbFnCall.Append("extrasafe=TRUE, ");
            }
            else
            {
                sbFnCall.Append("extrasafe=FALSE, ");
            }
            sbFnCall.AppendFormat(CultureInfo.InvariantCulture, "offset={0}, cutoff.eli={1},", td.Offset, td.EliminateDoseThreshold);
            if (td.FindContours)
            {
                sbFnCall.Append("MTD.contour=TRUE)");
            }
            else
            {
                sbFnCall.Append("MTD.contour=FALSE)");
            }

            // Create terms for Outcomes and Toxicities
            int drugADoseTotal = _trialDesign.NumberOfDoses_DrugA;
            int drugBDoseTotal = _trialDesign.NumberOfDoses_DrugB;

            StringBuilder sbOutcomes = new StringBuilder("npts <- matrix(c(");
            StringBuilder sbToxicities = new StringBuilder("ntox <- matrix(c(");
            for (int cntr = 0; cntr < drugADoseTotal; cntr++)
            {
                for (int cntc = 0; cntc < drugBDoseTotal; cntc++)
                {
                    sbOutcomes.AppendFormat("{0}", _mOutcomeTallies[cntr, cntc]);
                    sbToxicities.AppendFormat("{0}", _mToxicityTallies[cntr, cntc]);
                    if (cntr * drugBDoseTotal + cntc != drugADoseTotal * drugBDoseTotal - 1)
                    {
                        sbOutcomes.Append(", ");
                        sbToxicities.Append(", ");
                    }
                    else
                    {
                        sbOutcomes.AppendFormat("), byrow=TRUE, ncol={0})", drugBDoseTotal);
                        sbToxicities.AppendFormat("), byrow=TRUE, ncol={0})", drugBDoseTotal);
                    }
                }
            }
            sw.WriteLine(sbOutcomes);
            sw.WriteLine(sbToxicities);

            // Write call to BOIN's function
            sw.WriteLine(sbFnCall);

            sw.Close();


            Process pSummary = CreateAndInitProcess();
            _linesStandardError = new List<string>();

            // Run the process for the process
            pSummary.Start();
            pSummary.BeginErrorReadLine();
            // Read the console output before waiting, so that R cannot block on a full pipe
            _sProcessOutput = pSummary.StandardOutput.ReadToEnd();
            pSummary.WaitForExit();
            pSummary.Close();

            if (_linesStandardError.Count != 0)
            {
                throw new Exception(String.Join(Environment.NewLine, _linesStandardError));
            }

            File.WriteAllText(Path.Combine(_sWorkingDirectory, "RstandardOutput.txt"), _sProcessOutput);

            // The R output would be like "Terminate the trial because the lowest dose is too toxic","0.5","0.28","c(1,5)","c(1,5)","c(1,5)"/, and "The MTD are(1,2)"/"c(1,2)"

            int idxDose = _sProcessOutput.IndexOf("(");
            int idxDoseEnd = _sProcessOutput.IndexOf(")");
            if (idxDose == -1 || idxDoseEnd == -1)
            {
                throw new Exception(DisplayErrorMessage(_sProcessOutput));
            }
            else
            {
                String[] sDoses = _sProcessOutput.Substring(idxDose + 1, idxDoseEnd - idxDose - 1).Split(',');
                if (sDoses.Length != 2)
                {
                    throw new Exception(DisplayErrorMessage(_sProcessOutput));
                }
                else
                {
                    // Unlike the look-ahead parsing, a non-numeric value here throws a
                    // FormatException rather than the formatted R message.
                    _decision.TreatmentIndexA = Convert.ToInt32(sDoses[0]) - 1;
                    _decision.TreatmentIndexB = Convert.ToInt32(sDoses[1]) - 1;
                }

            }

        }




        /// <summary>
        /// Run Local R (embedded within this application) to get summary of the total patients and total toxic responses for specified dose
        /// and the next decision assuming single MTD design
        /// </summary>
        private MTDstats ComputeSingleDrugSelectMTDUsingLocalR()
        {
            TrialDesign td = _trialDesign;

            // Create the script for R
            StreamWriter sw = File.CreateText(_sScriptFullName);

            sw.WriteLine("library(stats)");
            sw.WriteLine("library(BOIN)");


            // Function call
            StringBuilder sbFnCall = new StringBuilder("select.mtd(");
            sbFnCall.AppendFormat(CultureInfo.InvariantCulture, "target={0}, npts=npts, ntox=ntox,", td.TargetToxicityProbability);
            if (td.ExtraSafe)
            {
                sbFnCall.Append("extrasafe=TRUE, ");
            }
            else
            {
                sbFnCall.Append("extrasafe=FALSE, ");
            }
            sbFnCall.AppendFormat(CultureInfo.InvariantCulture, "offset={0},", td.Offset);


            // Create terms for Outcomes and Toxicities
            int drugADoseTotal = _trialDesign.NumberOfDoses_DrugA;

            // The single-drug form sends plain vectors built from column 0 of the tallies, i.e.
            // Drug A levels at the first Drug B dose.
            StringBuilder sbOutcomes = new StringBuilder("npts <- matrix(c(");
            StringBuilder sbToxicities = new StringBuilder("ntox <- matrix(c(");
            for (int cntr = 0; cntr < drugADoseTotal; cntr++)
            {
                sbOutcomes.AppendFormat("{0}", _mOutcomeTallies[cntr, 0]);
                sbToxicities.AppendFormat("{0}", _mToxicityTallies[cntr, 0]);
                if (cntr < drugADoseTotal - 1)
                {
                    sbOutcomes.Append(", ");
                    sbToxicities.Append(", ");
                }
                else
                {
                    sbOutcomes.AppendFormat(")");
                    sbToxicities.AppendFormat(")");
                }
            }
            sw.WriteLine(sbOutcomes);
            sw.WriteLine(sbToxicities);

            // Write call to BOIN's function
            sw.WriteLine(sbFnCall);

            sw.Close();


            Process pSummary = CreateAndInitProcess();
            _linesStandardError = new List<string>();

            // Run the process for the process
            pSummary.Start();
            pSummary.BeginErrorReadLine();
            // stdout is read to its end before waiting, so that R cannot block on a full pipe
            StringReader srOutput = new StringReader(pSummary.StandardOutput.ReadToEnd());
            pSummary.WaitForExit();
            pSummary.Close();

            if (_linesStandardError.Count != 0)
            {
                throw new Exception(String.Join(Environment.NewLine, _linesStandardError));
            }

            // Read the console output and check each line to see if it is a terminating line
            string sOutputLine = string.Empty;
            List<string> lstProcessOutput = new List<string>();

            // Save decision to external file (for debugging convenience)
            StreamWriter swStandardOutput = File.CreateText(Path.Combine(_sWorkingDirectory, "RstandardOutput.txt"));
            while ((sOutputLine = srOutput.ReadLine()) != null)
            {
                swStandardOutput.WriteLine(sOutputLine);
                lstProcessOutput.Add(sOutputLine);
            }
            swStandardOutput.Close();

            // The R output should be like:
            /*
              MTD selection: two-stage design.  
              Target toxicity:  0.3 
              Stop trial if prob(any dose is MTD) >  --- 
              Recommended MTD*:  Dose level  2 
               Posterior Prob(DLT) * 
                   Dose Level      Dose post est    2.5%    97.5%   eli/saf 
                   200            0.1604180 0.018215 0.419367   1.000 
                   250            0.2400959 0.058118 0.535233   0.981 
             *  Using update without 2-stage design 
            */
 
            string sLine = "";
            char [] spaceSeparator = new char[] {' '};
            MTDstats mtdStats = new MTDstats();
            int iMTD;
            int iFirstDoseLine=0;
            for (int cnt = 0; cnt < lstProcessOutput.Count; cnt++)
            {
                sLine = lstProcessOutput[cnt];
                if (sLine.Contains("MTD"))
                {
                    String[] sWords = sLine.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries);
                    Int32.TryParse(sWords[sWords.Length - 1], out iMTD);
                }
                else if (sLine.Contains("Level"))
                {
                    iFirstDoseLine = cnt+1;
                }
            }
            char[] fieldSeparators = new char[] {' ', '(', ',', ')'};
            double v;
            for (int cnt = 0; cnt < td.NumberOfDoses_DrugA; cnt++)
            {
                String[] sFields = lstProcessOutput[iFirstDoseLine+cnt].Split(fieldSeparators, StringSplitOptions.RemoveEmptyEntries);
                if(!double.TryParse(sFields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    throw new Exception(DisplayErrorMessage("Could not parse string"+sFields[1]+"to double"));
                }
                mtdStats.PostEstimate[cnt]= v; //posterior prob
                if (!double.TryParse(sFields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    throw new Exception(DisplayErrorMessage("Could not parse string" + sFields[2] + "to double"));
                }
                mtdStats.Quantile_025[cnt] = v; //posterior 2.5%
                if (!double.TryParse(sFields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    throw new Exception(DisplayErrorMessage("Could not parse string" + sFields[3] + "to double"));
                }
                mtdStats.Quantile_975[cnt] = v; //posterior 97.5%
                if (!double.TryParse(sFields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    throw new Exception(DisplayErrorMessage("Could not parse string" + sFields[4] + "to double"));
                }
                mtdStats.ProbOverdose[cnt] = v; //eli/saf
            }

            int idxDose = _sProcessOutput.IndexOf("(");
            int idxDoseEnd = _sProcessOutput.IndexOf(")");
            if (idxDose == -1 || idxDoseEnd == -1)
            {
                throw new Exception(DisplayErrorMessage(_sProcessOutput));
            }
            else
            {
                String[] sDoses = _sProcessOutput.Substring(idxDose + 1, idxDoseEnd - idxDose - 1).Split(',');
                if (sDoses.Length != 2)
                {
                    throw new Exception(DisplayErrorMessage(_sProcessOutput));
                }
                else
                {
                    _decision.TreatmentIndexA = Convert.ToInt32(sDoses[0]) - 1;
                    _decision.TreatmentIndexB = Convert.ToInt32(sDoses[1]) - 1;
                }

            }
            return mtdStats;
        }

        /// <summary>
        /// Display the R error, which should be about MTD identification
        /// </summary>
        /// <param name="line">The failed R output to check</param>
        /// <returns>Information for an exception to display</returns>
        private String DisplayErrorMessage(String line)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@"Expecting decision (A,B) from R, but received this: ");
            sb.Append(Environment.NewLine);
            sb.Append(line);
            sb.Append(Environment.NewLine);
            // The path shown is the working directory where RstandardOutput.txt is written.
            sb.Append(@"Check file " + Path.Combine(_sWorkingDirectory, "RstandardOutput.txt") + " for complete R output");

            return sb.ToString();
        }


    }

}
