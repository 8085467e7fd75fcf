using System;
using System.Data;

namespace UserControlLibrary
{
    /// <summary>
    /// Holds a scenario table in which each scenario spans RowsPerScenario consecutive rows. Column
    /// 0 is the name, column 1 the dose number, and the remaining columns hold probabilities.
    /// </summary>
    public class GridTable
    {
        #region Class Variables

        DataTable _dtScenariosDataTable;

        #endregion Class Variables

        #region Public Members
        public DataTable GridData
        {
            set
            {
                // The 0–1 clamp moves with the table, so it applies to the host's new data.
                if (_dtScenariosDataTable != null) _dtScenariosDataTable.ColumnChanging -= _dtScenariosDataTable_ColumnChanging;
                _dtScenariosDataTable = value;
                if (value != null) value.ColumnChanging += _dtScenariosDataTable_ColumnChanging;
            }

            get
            {
                return _dtScenariosDataTable;
            }
        }

        public bool UserIsChangingData { get; set; }
        #endregion Public Members

        public GridTable() : base()
        {
            _dtScenariosDataTable = new DataTable();
            _dtScenariosDataTable.ColumnChanging += new DataColumnChangeEventHandler(_dtScenariosDataTable_ColumnChanging);
        }

        #region interaction
        public int RowsPerScenario { get; set; }

        /// <summary>
        /// Add new scenario
        /// </summary>
        public void AddNewScenario()
        {
            // Turns off the 0–1 clamp while this code writes rows. It is turned back on at the
            // end.
            UserIsChangingData = false;

            // The first two columns are the name and the dose number. The rest are probability
            // values.
            int iNumCols = this.GridData.Columns.Count - 2;
            for (int i = 0; i < this.RowsPerScenario; i++)
            {
                DataRow dr = this.GridData.NewRow();
                if (i == 0)
                {
                    dr["Scenario Name"] = GetUniqueName("Scenario");
                }
                else
                {
                    dr["Scenario Name"] = "";
                }
                // Dose numbers start at 1 within each scenario.
                dr[1] = i + 1;

                for (int iCol = 0; iCol < iNumCols; iCol++)
                {
                    dr[2 + iCol] = 0;
                }

                this.GridData.Rows.Add(dr);
            }

            UserIsChangingData = true;
        }

        /// <summary>
        /// Add duplicate scenario
        /// </summary>
        public void AddDuplicateScenario(int iCurrentPosition)
        {
            UserIsChangingData = false;

            for (int i = 0; i < this.RowsPerScenario; i++)
            {
                DataRow drCurrent = this.GridData.Rows[iCurrentPosition + i];
                DataRow drNew = CopyScenario(drCurrent);

                //adjust the scenario name
                if (i == 0)
                {
                    drNew["Scenario Name"] = GetUniqueName(drCurrent["Scenario Name"].ToString());
                }

                // Inserts the copy directly after the source scenario. The offset i keeps the
                // copied rows in their original order.
                if (iCurrentPosition + this.RowsPerScenario + i < this.GridData.Rows.Count)
                {
                    GridData.Rows.InsertAt(drNew, iCurrentPosition + this.RowsPerScenario + i);
                }
                else
                {
                    GridData.Rows.Add(drNew);
                }
            }

            UserIsChangingData = true;
        }

        /// <summary>
        /// Copy scenario
        /// </summary>
        public DataRow CopyScenario(DataRow selRow)
        {
            DataRow drNew = selRow.Table.NewRow();
            for (int iCol = 0; iCol < selRow.Table.Columns.Count; iCol++)
            {
                drNew[iCol] = selRow[iCol];
            }

            return drNew;
        }

        /// <summary>
        /// Find a scenario name that is not used yet
        /// </summary>
        public string GetUniqueName(string strBaseName)
        {
            // Tries suffixes _0, _1 and so on, and returns the first name not already used.
            for (int i = 0; i != Int32.MaxValue; i++)
            {
                string strNewName = strBaseName + "_" + i;
                if (FindScenarioName(strNewName) == null)
                    return strNewName;
            }
            return String.Empty;
        }

        /// <summary>
        /// Find the scenario name - return null if not found
        /// </summary>
        private String FindScenarioName(string strName)
        {
            int iScenarios = this.GridData.Rows.Count / RowsPerScenario;

            for (int i = 0; i < iScenarios; i++)
            {
                // Only the first row of each scenario carries a name. The other rows hold an empty
                // string.
                if ((string)this.GridData.Rows[i * RowsPerScenario]["Scenario Name"] == strName)
                {
                    return strName;
                }
            }
            return null;
        }

        /// <summary>
        /// Delete scenario - idx is the row of the selected scenario
        /// </summary>
        public void DeleteScenario(int idx)
        {
            for (int i = 0; i < RowsPerScenario; i++)
            {
                // The same index is reused because each removal shifts the next row of the
                // scenario into it.
                GridData.Rows.RemoveAt(idx);
            }
        }
        #endregion interaction

        #region scenario manipulation

        /// <summary>
        /// Shifts a scenario by one in queue
        /// </summary>
        /// <param name="iFirstRow">The first row of the scenario to be shifted</param>
        /// <param name="iSecondRow">The first row of the second scenario to be shifted</param>
        public bool SwapShiftRows(int iFirstRow, int iSecondRow)
        {
            UserIsChangingData = false;    //stop data update events
            int iNumRows = this.GridData.Rows.Count;

            bool bSmallerOk = iFirstRow >= 0 && iSecondRow >= 0;
            bool bLargerIsOk = iFirstRow < iNumRows && iSecondRow < iNumRows;

            // Only the two start rows are checked. The rows that follow them are not.
            if (bSmallerOk && bLargerIsOk)
            {
                for (int i = 0; i < this.RowsPerScenario; i++)
                {
                    // The contents of the two scenarios are swapped row by row, as GridList does.
                    object[] aCurrent = this.GridData.Rows[iFirstRow + i].ItemArray;
                    this.GridData.Rows[iFirstRow + i].ItemArray = this.GridData.Rows[iSecondRow + i].ItemArray;
                    this.GridData.Rows[iSecondRow + i].ItemArray = aCurrent;
                }
                UserIsChangingData = true;    //resume data update events
                return true;
            }

            UserIsChangingData = true;    //resume data update events
            return false;
        }


        /// <summary>
        /// Adjust the number of doses in the scenario table
        /// </summary>
        /// <param name="numDoses"></param>
        public void AdjustNumDosesAInScenarios(int numDoses)
        {
            UserIsChangingData = false;    //stop data update events
            // Returning here when RowsPerScenario is zero also avoids the division by zero below.
            if ((numDoses == this.RowsPerScenario) || (this.RowsPerScenario == 0))   //no change - return 
            {
                UserIsChangingData = true;
                return;
            }

            int iScenarios = this.GridData.Rows.Count / RowsPerScenario;

            if (numDoses > this.RowsPerScenario)//add 
            {
                int addPerPeriod = numDoses - this.RowsPerScenario;

                // Scenarios are walked from last to first, so rows inserted into a later scenario
                // never shift the indices of earlier ones.
                for (int iScen = iScenarios; iScen > 0; iScen--)
                {
                    for (int i = 0; i < addPerPeriod; i++)
                    {
                        DataRow nwRow = this.GridData.NewRow();
                        nwRow[0] = "";

                        //extrapolate new points
                        DataRow dr1 = this.GridData.Rows[(this.RowsPerScenario * iScen) + i - 1];//底
                        // A scenario of one row has no earlier row to extrapolate from.
                        DataRow dr2 = (this.RowsPerScenario + i > 1) ? this.GridData.Rows[(this.RowsPerScenario * iScen) + i - 2] : null;//底
                        // Unboxing to uint only works if column 1 stores uint values. Any other
                        // type throws.
                        nwRow[1] = (uint)dr1[1] + 1;

                        for (int iCol = 2; iCol < this.GridData.Columns.Count; iCol++)
                        {
                            // Linear extrapolation, 2*last - previous. Rows of 0.3 and 0.4 give
                            // 0.5. The result is capped at 0.99 and rounded to two places. After a
                            // single row the fixed step of 0.10 is used, as for doses of B.
                            double extrapPi = (dr2 == null) ? (double)dr1[iCol] + 0.10 : (double)dr1[iCol] + (double)dr1[iCol] - (double)dr2[iCol];
                            if (extrapPi > 0.99)
                            {
                                extrapPi = 0.99;
                            }
                            nwRow[iCol] = Math.Round(extrapPi, 2);
                        }

                        // Places each new row right after the previous one, at the end of the
                        // current scenario.
                        int iIndex = iScen * this.RowsPerScenario + i;
                        this.GridData.Rows.InsertAt(nwRow, iIndex);
                    }//for
                }//for iscen

            }//if
            else   //remove 
            {
                int remPerPeriod = this.RowsPerScenario - numDoses;

                for (int iScen = iScenarios; iScen > 0; iScen--)
                {
                    // Removes the last remPerPeriod rows of each scenario. The same index is
                    // reused because later rows move up after each removal.
                    int iFirstRowToRemove = (iScen * this.RowsPerScenario) - remPerPeriod;

                    for (int i = 0; i < remPerPeriod; i++)
                    {
                        this.GridData.Rows.RemoveAt(iFirstRowToRemove);
                    }
                }
            }

            // Updated only after the rows change, because every index above depends on the old
            // value.
            this.RowsPerScenario = numDoses;

            UserIsChangingData = true;    //resume data update events
        }

        /// <summary>
        /// Adjust the number of doses in the scenario table
        /// </summary>
        /// <param name="numDoses"></param>
        public void AdjustNumDosesBInScenarios(int numDoses)
        {
            UserIsChangingData = false;    //stop data update events

            int nominalColumns = this.GridData.Columns.Count - 2;

            if ((numDoses == nominalColumns) || (this.RowsPerScenario == 0))    //no change - return 
            {
                UserIsChangingData = true;
                return;
            }

            if (numDoses > nominalColumns)//add 
            {
                int addCols = numDoses - nominalColumns;
                for (int i = 0; i < addCols; i++)
                {
                    // Value columns are named by their 1-based position: the third new column
                    // after 2 existing ones is "5".
                    this.GridData.Columns.Add((nominalColumns + i + 1).ToString(), Type.GetType("System.Double"));
                }

                // Index of the last column that existed before the add. With 5 columns and 2
                // added, it is 4.
                int lastBCol = this.GridData.Columns.Count - (addCols + 1);
                for (int row = 0; row < this.GridData.Rows.Count; row++)
                {
                    double perStep = 0.10;
                    double val = Convert.ToDouble(this.GridData.Rows[row][lastBCol]);
                    // Column 2 is the first value column and has no neighbour on its left, so the
                    // fixed step of 0.10 is used there.
                    if (lastBCol > 2)
                    {
                        double prev = Convert.ToDouble(this.GridData.Rows[row][lastBCol - 1]);
                        perStep = val - prev;
                    }//it is only 2 columns. Go with +.1 steps
                    for (int i = 0; i < addCols; i++)
                    {
                        // With val 0.8 and a step of 0.1, the new columns get 0.9, then 1.0 capped
                        // to 0.99.
                        double extrapPi = val + (perStep * (i + 1));
                        if (extrapPi > 0.99)
                        {
                            extrapPi = 0.99;
                        }
                        this.GridData.Rows[row][lastBCol + 1 + i] = Math.Round(extrapPi, 2);
                    }
                }//for row  
            }
            else   //remove 
            {
                int remPerPeriod = nominalColumns - numDoses;

                for (int i = 0; i < remPerPeriod; i++)
                {
                    // Columns are always removed from the right, so the leftmost doses are kept.
                    this.GridData.Columns.RemoveAt(this.GridData.Columns.Count - 1);
                }
            }

            UserIsChangingData = true;    //resume data update events
        }
        #endregion

        #region setupdefaults
        public void SetupDefaultScenarios(double[,] mTrueProbs)
        {
            UserIsChangingData = false;    //stop data update events
            this.GridData.Rows.Clear();

            // One table row per matrix row. Every RowsPerScenario rows make one scenario, and
            // the matrix columns fill the probability columns from column 2 on.
            for (int iRow = 0; iRow < mTrueProbs.GetLength(0); iRow++)
            {
                int i = iRow % this.RowsPerScenario;
                DataRow dr = this.GridData.NewRow();
                dr["Scenario Name"] = (i == 0) ? GetUniqueName("Scenario") : "";
                dr[1] = i + 1;

                for (int iCol = 0; iCol < mTrueProbs.GetLength(1); iCol++)
                {
                    dr[2 + iCol] = mTrueProbs[iRow, iCol];
                }

                this.GridData.Rows.Add(dr);
            }

            UserIsChangingData = true;    //resume data update events
        }
        #endregion

        #region validation

        public void _dtScenariosDataTable_ColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            if (UserIsChangingData == true)
            {
                // Column 1 holds the dose number, which is not a probability.
                if (e.Column.ColumnName.Equals("Scenario Name") == false && e.Column.Ordinal != 1)
                {
                    double newVal = Convert.ToDouble(e.ProposedValue);

                    if (newVal > 1.0) e.ProposedValue = 1;
                    if (newVal < 0.0) e.ProposedValue = 0;
                }
            }
        }
        #endregion
    }//class
}
