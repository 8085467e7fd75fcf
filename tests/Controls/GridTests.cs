/*
 * Tests the scenario grids: GridTable, held in a DataTable, and GridList, a list of rows with
 * Name, Dose and Probability. A scenario spans RowsPerScenario consecutive rows, one per dose of
 * drug A, and only its first row carries the name. The tests add, duplicate, delete and swap whole
 * scenarios, change the number of doses (new doses follow the trend of the last existing ones),
 * and check that stored probabilities are clamped to 0..1, also when the host supplies its own
 * DataTable.
 */
using System;
using System.Data;
using System.Linq;
using UserControlLibrary;
using Xunit;

namespace Tests.Controls
{
    public class GridTests
    {
        // The host's layout: name, UInt32 dose, then one double column per dose of drug B.
        static GridTable HostTable()
        {
            // Each scenario takes two rows, one for each drug A dose.
            var gt = new GridTable { RowsPerScenario = 2 };
            gt.GridData.Columns.Add("Scenario Name", typeof(string));
            // The dose is a uint, so expected rows must use 1u; a boxed int would not be equal.
            gt.GridData.Columns.Add("Dose", typeof(uint));
            gt.GridData.Columns.Add("1", typeof(double));
            gt.GridData.Columns.Add("2", typeof(double));
            return gt;
        }

        static object[] Row(GridTable gt, int i) => gt.GridData.Rows[i].ItemArray;

        [Fact]
        public void GridTable_ScenarioOperationsOnHostTable()
        {
            GridTable gt = HostTable();
            gt.AddNewScenario();
            gt.SetupDefaultScenarios(new double[,] { { 0.1, 0.2 }, { 0.3, 0.4 }, { 0.05, 0.15 }, { 0.25, 0.35 } });
            // 4 rows are 2 scenarios of 2 rows each. The scenario added first is gone, not kept in
            // front.
            Assert.Equal(4, gt.GridData.Rows.Count);   // replaced, not appended
            Assert.Equal(new object[] { "Scenario_0", 1u, 0.1, 0.2 }, Row(gt, 0));
            Assert.Equal(new object[] { "", 2u, 0.3, 0.4 }, Row(gt, 1));
            Assert.Equal(new object[] { "Scenario_1", 1u, 0.05, 0.15 }, Row(gt, 2));

            gt.AddNewScenario();
            // The new scenario is appended at row 4, named after the existing count, with zero
            // probabilities.
            Assert.Equal(new object[] { "Scenario_2", 1u, 0.0, 0.0 }, Row(gt, 4));
            gt.AddDuplicateScenario(0);
            // The copy is inserted right after its source and named with a _0 suffix.
            Assert.Equal(new object[] { "Scenario_0_0", 1u, 0.1, 0.2 }, Row(gt, 2));
            Assert.Equal(new object[] { "", 2u, 0.3, 0.4 }, Row(gt, 3));
            // Row 6 is the first row of Scenario_2; both of its rows are removed.
            gt.DeleteScenario(6);
            Assert.Equal(new[] { "Scenario_0", "", "Scenario_0_0", "", "Scenario_1", "" },
                gt.GridData.Rows.Cast<DataRow>().Select(r => (string)r[0]));

            // Both rows of each scenario move together.
            Assert.True(gt.SwapShiftRows(0, 4));
            // Scenario_1 (rows 4–5) and Scenario_0 (rows 0–1) have swapped places; Scenario_0_0
            // stays at rows 2–3.
            Assert.Equal(new object[] { "Scenario_1", 1u, 0.05, 0.15 }, Row(gt, 0));
            Assert.Equal(new object[] { "", 2u, 0.25, 0.35 }, Row(gt, 1));
            Assert.Equal(new object[] { "Scenario_0", 1u, 0.1, 0.2 }, Row(gt, 4));
            Assert.Equal(new object[] { "", 2u, 0.3, 0.4 }, Row(gt, 5));
            // With 6 rows, index 6 is past the end, so nothing moves.
            Assert.False(gt.SwapShiftRows(0, 6));

            gt.AdjustNumDosesAInScenarios(3);
            Assert.Equal(9, gt.GridData.Rows.Count);
            // A third dose repeats the step between the last two rows: 0.25 − 0.05 = 0.2, so 0.25
            // + 0.2 = 0.45.
            Assert.Equal(new object[] { "", 3u, 0.45, 0.55 }, Row(gt, 2));
            Assert.Equal(new object[] { "", 3u, 0.5, 0.6 }, Row(gt, 8));
            gt.AdjustNumDosesBInScenarios(3);
            // A new drug B column is named after its dose number.
            Assert.Equal("3", gt.GridData.Columns[4].ColumnName);
            // The new column repeats the step across a row: 0.15 − 0.05 = 0.1, so 0.25. Row 8: 0.6
            // + 0.1 = 0.7.
            Assert.Equal(0.25, (double)gt.GridData.Rows[0][4], 10);
            Assert.Equal(0.7, (double)gt.GridData.Rows[8][4], 10);
            gt.AdjustNumDosesAInScenarios(2);
            gt.AdjustNumDosesBInScenarios(1);
            // Back to 2 doses of A and 1 of B: 3 scenarios × 2 rows, with only the first B column
            // left.
            Assert.Equal(6, gt.GridData.Rows.Count);
            Assert.Equal(new object[] { "Scenario_0", 1u, 0.1 }, Row(gt, 4));

            // Edits by the user are clamped to 0..1.
            gt.GridData.Rows[0][2] = 1.5;
            gt.GridData.Rows[1][2] = -0.2;
            // Out-of-range values read back clamped, 1.5 as 1 and −0.2 as 0.
            Assert.Equal(new[] { 1.0, 0.0 }, new[] { (double)gt.GridData.Rows[0][2], (double)gt.GridData.Rows[1][2] });
        }

        [Fact]
        public void Grids_OneRowPerScenarioGrowsAndTheHostsOwnTableIsClamped()
        {
            // Clone copies the columns without rows; using it as GridData shows that clamping
            // works on a table the host owns.
            DataTable host = HostTable().GridData.Clone();
            var gt = new GridTable { RowsPerScenario = 1, GridData = host };
            gt.SetupDefaultScenarios(new double[,] { { 0.1, 0.2 }, { 0.3, 0.4 } });
            // A single row steps by 0.10, each scenario from its own row.
            gt.AdjustNumDosesAInScenarios(3);
            // With one row per scenario there is no second row to give a trend, so each dose adds
            // 0.10: 0.1 → 0.2 → 0.3.
            Assert.Equal(new object[] { "", 2u, 0.2, 0.3 }, Row(gt, 1));
            Assert.Equal(new object[] { "", 3u, 0.3, 0.4 }, Row(gt, 2));
            // Scenario 1 starts at 0.3/0.4 and rises to 0.5/0.6 at row 5.
            Assert.Equal(new object[] { "", 3u, 0.5, 0.6 }, Row(gt, 5));
            host.Rows[0][2] = 1.5;
            Assert.Equal(1.0, (double)host.Rows[0][2]);

            var gl = new GridList { RowsPerScenario = 1 };
            gl.AddNewRow();
            gl.AddNewRow();
            gl.Rows[1].Probability = 0.3;
            gl.AdjustNumDosesInScenarios(3);
            // A new single-row scenario starts at 0.7 and steps by 0.1; the edited one starts from
            // its own 0.3.
            Assert.Equal(new[] { 0.7, 0.8, 0.9, 0.3, 0.4, 0.5 }, gl.Rows.Select(r => r.Probability));
            Assert.Equal(new[] { 1, 2, 3, 1, 2, 3 }, gl.Rows.Select(r => r.Dose));
        }

        [Fact]
        public void GridList_ScenarioOperations()
        {
            var gl = new GridList { RowsPerScenario = 3 };
            gl.AddNewRow();
            gl.AddNewRow();
            // The running sum is rounded only for display: 0.233.., 0.466.., 0.7.
            Assert.Equal(new[] { 0.23, 0.47, 0.7 }, gl.Rows.Take(3).Select(r => r.Probability));
            Assert.Equal(new[] { "Scenario_0", "", "", "Scenario_1", "", "" }, gl.Rows.Select(r => r.Name));

            gl.AddDuplicateRow(0);
            // The copy of Scenario_0 comes right after it, so Scenario_1 moves down to row 6.
            Assert.Equal(new[] { "Scenario_0", "", "", "Scenario_0_0", "", "", "Scenario_1", "", "" }, gl.Rows.Select(r => r.Name));
            // Row 3 begins Scenario_0_0, so all three of its rows go.
            gl.DeleteRow(3);
            Assert.True(gl.SwapShiftRows(0, 3));
            Assert.Equal(new[] { "Scenario_1", "", "", "Scenario_0", "", "" }, gl.Rows.Select(r => r.Name));
            // Dose numbers restart at 1 within each scenario after the swap.
            Assert.Equal(new[] { 1, 2, 3, 1, 2, 3 }, gl.Rows.Select(r => r.Dose));
            // A negative index is rejected.
            Assert.False(gl.SwapShiftRows(-1, 3));

            // Extends the last step (0.7 + 0.23 = 0.93), then caps at 0.99.
            gl.AdjustNumDosesInScenarios(5);
            // 2 scenarios × 5 doses.
            Assert.Equal(10, gl.Rows.Count);
            Assert.Equal(new[] { 4, 5 }, gl.Rows.Skip(8).Select(r => r.Dose));
            Assert.Equal(0.93, gl.Rows[3].Probability, 10);
            // The next step would give 0.93 + 0.23 = 1.16, which is capped at 0.99.
            Assert.Equal(0.99, gl.Rows[4].Probability, 10);
            gl.AdjustNumDosesInScenarios(2);
            Assert.Equal(new[] { "Scenario_1", "", "Scenario_0", "" }, gl.Rows.Select(r => r.Name));
            // Shrinking drops the last doses of each scenario and keeps the names and the
            // remaining values.
            Assert.Equal(new[] { 0.23, 0.47, 0.23, 0.47 }, gl.Rows.Select(r => r.Probability));
        }
    }
}
