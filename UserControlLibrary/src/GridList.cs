/*
 * Keeps a flat list of grid rows in which each scenario is a contiguous block of RowsPerScenario
 * rows. The first row of a block carries the scenario name and the rows after it have blank names
 * and rising doses. GridList adds, duplicates, deletes, swaps and resizes whole blocks. Its index
 * arithmetic expects Rows.Count to be a multiple of RowsPerScenario and positions to be block
 * starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace UserControlLibrary
{
	public class GridRow
	{
		[DisplayName("Scenario Name")]
		public string Name { get; set; }

		[DisplayName("Dose")]
		public int Dose { get; set; }
		private double _dProbability;

		[DisplayName("Probability")]
		public double Probability
		{
			get => _dProbability;
			set
			{
				// Out-of-range values are clamped rather than rejected, so Probability always
				// stays between 0 and 1.
				if (value > 1)
				{
					_dProbability = 1;
					return;
				}

				if (value < 0)
				{
					_dProbability = 0;
					return;
				}

				_dProbability = value;
			}
		}

		public GridRow(string strName, int iDose, double dProbability)
		{
			Name = strName;
			Dose = iDose;
			Probability = dProbability;
		}

		/// <summary>
		/// Defaults name a new scenario's first row "Scenario" with dose 1.
		/// </summary>
		public GridRow()
		{
			Name = "Scenario";
			Dose = 1;
			Probability = 0.0;
		}

		/// <summary>
		/// Builds a separate instance with the same values, so editing a duplicated scenario leaves
		/// the source rows unchanged.
		/// </summary>
		public GridRow(GridRow row)
		{
			Name = row.Name;
			Dose = row.Dose;
			Probability = row.Probability;
		}
	}

	public class GridList
	{
		public List<GridRow> Rows { get; set; }

		public GridList()
		{
			Rows = new List<GridRow>();
		}

		public int RowsPerScenario { get; set; }

		public void AddNewRow()
		{
			GridRow newRow = new GridRow();
			newRow.Name = GetUniqueName(newRow.Name);
			// Probabilities climb evenly to 0.7. With 3 rows the step is 0.2333, giving 0.23, 0.47
			// and 0.7. The running sum stays unrounded, so rounding errors do not add up.
			double dIncrementAmount = 0.7 / RowsPerScenario;
			double dRunningSum = dIncrementAmount;
			newRow.Probability = Math.Round(dRunningSum, 2);

			Rows.Add(newRow);
			for (int i = 1; i < RowsPerScenario; ++i)
			{
				GridRow row = new GridRow();
				row.Name = "";
				// The first row keeps the default dose 1, so the following rows get doses 2, 3 and
				// so on.
				row.Dose = i + 1;
				dRunningSum += dIncrementAmount;
				row.Probability = Math.Round(dRunningSum, 2);
				Rows.Add(row);
			}
		}

		public void AddDuplicateRow(int iCurrentPosition)
		{
			List<GridRow> selRows = Rows.GetRange(iCurrentPosition, RowsPerScenario);
			List<GridRow> newScenario = CopyScenario(selRows);

			// The copy goes directly after its source block, or is appended when the source is the
			// last block.
			if (iCurrentPosition + RowsPerScenario < Rows.Count)
			{
				Rows.InsertRange(iCurrentPosition + RowsPerScenario, newScenario);
			}
			else
			{
				Rows.AddRange(newScenario);
			}

			// Only the copy's first row is renamed. Its other rows keep the source's names.
			Rows[iCurrentPosition + RowsPerScenario].Name = GetUniqueName(selRows[0].Name);
		}

		public List<GridRow> CopyScenario(List<GridRow> selRows)
		{
			List<GridRow> newScenarioList = new List<GridRow>();
			foreach (GridRow row in selRows)
			{
				GridRow newRow = new GridRow(row);
				newScenarioList.Add(newRow);
			}

			return newScenarioList;
		}

		/// <summary>
		/// Tries strBaseName_0, strBaseName_1 and so on, and returns the first name no row has. For
		/// example, if "Scenario_0" exists, the next new scenario is "Scenario_1".
		/// </summary>
		public string GetUniqueName(string strBaseName)
		{
			string strNewName;
			for (int count = 0; count != Int32.MaxValue; ++count)
			{
				strNewName = strBaseName + "_" + count;
				if (Rows.Find(p => p.Name == strNewName) == null)
				{
					return strNewName;
				}
			}

			return string.Empty;
		}

		public void DeleteRow(int idx)
		{
			// Removes the whole block that starts at idx.
			Rows.RemoveRange(idx, RowsPerScenario);
		}

		public bool SwapShiftRows(int iFirstRow, int iSecondRow)
		{
			int iMaxRows = Rows.Count;
			bool bAreNotNegative = (iFirstRow >= 0 && iSecondRow >= 0);
			bool bAreInRange = (iFirstRow < iMaxRows && iSecondRow < iMaxRows);
			// Only the two start indices are checked. The method returns false and leaves the rows
			// unchanged when either is negative or not less than Count.
			if (bAreNotNegative && bAreInRange)
			{
				for (int i = 0; i < RowsPerScenario; ++i)
				{
					GridRow tmp = Rows[iFirstRow + i];
					Rows[iFirstRow + i] = Rows[iSecondRow + i];
					Rows[iSecondRow + i] = tmp;
				}
				return true;
			}

			return false;
		}

		public void AdjustNumDosesInScenarios(int numDoses)
		{
			// Returning when RowsPerScenario is 0 also keeps the division on the next line from
			// running.
			if (numDoses == RowsPerScenario || RowsPerScenario == 0)
			{
				return;
			}

			int iNumScenarios = Rows.Count / RowsPerScenario;

			//Add rows
			if (numDoses > RowsPerScenario)
			{
				int iNumNewRowsPerScenario = (numDoses - RowsPerScenario);
				//Add the required amount of rows to the scenario
				for (int iScenario = iNumScenarios; iScenario > 0; --iScenario)
				{
					//Iterate over the amount of new rows that are needed in each
					for (int newRows = 0; newRows < iNumNewRowsPerScenario; ++newRows)
					{
						GridRow row = new GridRow();
						row.Name = "";
						// Scenarios are walked from last to first, so inserting rows never shifts
						// the start of a scenario still to be visited. Adding newRows to the index
						// follows the rows already inserted, so each new row extends the latest
						// one. A scenario of one row has no preFinalRow.
						GridRow finalRow = Rows[RowsPerScenario * iScenario + newRows - 1];
						GridRow preFinalRow = (RowsPerScenario + newRows > 1) ? Rows[RowsPerScenario * iScenario + newRows - 2] : null;
						row.Dose = finalRow.Dose + 1;
						// The last step is extended, capped at 0.99. For example, 0.5 then 0.6
						// gives 0.7. After a single row the step is 0.10.
						double dRunningTotal = (finalRow.Probability) + ((preFinalRow == null) ? 0.10 : finalRow.Probability - preFinalRow.Probability);
						if (dRunningTotal > 0.99)
						{
							dRunningTotal = 0.99;
						}
						row.Probability = Math.Round(dRunningTotal, 2);
						int iInsertRow = iScenario * RowsPerScenario + newRows;
						Rows.Insert(iInsertRow, row);
					}
				}
			}
			else //Remove rows
			{
				int iNumRowsToRemovePerScenario = RowsPerScenario - numDoses;
				for (int iScenario = iNumScenarios; iScenario > 0; --iScenario)
				{
					// Each scenario loses its last rows. For example, going from 4 to 2 doses,
					// scenario 2 loses rows 6 and 7. Walking backward keeps earlier block starts
					// valid.
					int iFirstRowToDelete = iScenario * RowsPerScenario - iNumRowsToRemovePerScenario;
					Rows.RemoveRange(iFirstRowToDelete, iNumRowsToRemovePerScenario);
				}
			}

			// Updated last because every index computed above relies on the old block size.
			RowsPerScenario = numDoses;
		}
	}
}
