/*
 * Builds an HTML report as text by appending fragments to a caller-owned StringBuilder, which no
 * method replaces. Order matters: OutputHTMLStyleHeader opens html, head with CSS, and body;
 * OpenTable or OpenTableWithBorders opens a div and table; the row writers
 * (OutputTableBodyWithColHeaders, OutputSummary, the OutputTable overload with row headers,
 * OutputTableWithSummary, OutputTableWithCols) add tr elements into that open table; CloseTable
 * and then EndHTML close what was opened. The other OutputTable overload and OutputParamTable
 * write a complete table themselves. Numbers are formatted by splicing a format suffix into a
 * composite format item.
 */
using System;
using System.Linq;
using System.Text;

namespace QUASARIX.Pelnovan.Utilities
{
    /// <summary>
    /// Holds no state of its own; everything lives in the builder passed to each call, so separate
    /// reports can be built side by side.
    /// </summary>
    public static class HTMLReportWriter
    {
        /// <summary>
        /// Writes the page preamble: html and head are opened, a style block sets 11pt body text
        /// and 18, 14 and 12pt bold Arial headings, and then body is opened. EndHTML must be called
        /// later to close body and html.
        /// </summary>
        public static void OutputHTMLStyleHeader(ref StringBuilder sbHTML)
        {
            sbHTML.Append("\n<html>");
            sbHTML.Append("\n<head>");
            sbHTML.Append("\n<meta http-equiv=\"Content-Language\" content=\"en-us\"> ");
            sbHTML.Append("\n<style>         ");
            sbHTML.Append("\nBODY, TH, TD, P ");
            sbHTML.Append("\n{\tFONT-SIZE: 11pt; }");
            sbHTML.Append("\nH1 ");
            sbHTML.Append("\n{   FONT-WEIGHT: 600; FONT-SIZE: 18pt; COLOR: #000000; FONT-FAMILY: Arial, Helvetica, Verdana, sans-serif } ");
            sbHTML.Append("\nH2 ");
            sbHTML.Append("\n{   FONT-WEIGHT: 600; FONT-SIZE: 14pt; COLOR: #000000; FONT-FAMILY: Arial, Helvetica, Verdana, sans-serif } ");
            sbHTML.Append("\nH3  ");
            sbHTML.Append("\n{   FONT-WEIGHT: 600; FONT-SIZE: 12pt; COLOR: #000000; FONT-FAMILY: Arial, Helvetica, Verdana, sans-serif } ");

            // Tables given the class center are offset 130px from the left and fixed at 500px
            // wide.
            sbHTML.Append("\ntable.center");
            sbHTML.Append("\n{");
            sbHTML.Append("\nmargin-left: 130px;");
            sbHTML.Append("\nwidth: 500px;");
            sbHTML.Append("\n}");
            sbHTML.Append("\n</style>");
            sbHTML.Append("\n</head>");
            sbHTML.Append("\n<body>");

        }
        /// <summary>
        /// Opens a full-width div and table with no borders. The caller adds rows and then calls
        /// CloseTable, which closes both the table and the div.
        /// </summary>
        public static void OpenTable(ref StringBuilder sbHTML)
        {
            sbHTML.Append("\n<div> \n<table style=\"width:100%\" cellpadding=\"6\" cellspacing=\"0\"> ");
        }
        /// <summary>
        /// Works like OpenTable but draws left, top and right borders and leaves 10px below the
        /// div. No bottom border is set on the table itself.
        /// </summary>
        public static void OpenTableWithBorders(ref StringBuilder sbHTML)
        {
            sbHTML.Append("\n<div style=\"margin-bottom:10px\"> \n<table style=\"width:100%;border-left:1px solid black; border-top:1px solid black; border-right:1px solid black\" cellpadding=\"6\" cellspacing=\"0\"> ");
        }
        public static void CloseTable(ref StringBuilder sbHTML)
        {
            sbHTML.Append("\n</table>\n</div> ");
        }
        /// <summary>
        /// Writes a self-contained bordered table: one bold header row from sColHeaders, then one
        /// row per first-dimension index of mData, with every value right-aligned. The header count
        /// and the data column count are independent. sColFormats needs at least as many entries as
        /// mData has columns.
        /// </summary>
        public static void OutputTable(string[] sColHeaders , string[] sColFormats, double[,] mData ,  ref StringBuilder sbHTML )
        {
            sbHTML.Append("\n<table  border=\"1\" cellpadding=\"3\" cellspacing=\"0\"> ");
            sbHTML.Append("\n\t<tr>                                                    ");
            for (int i = 0; i < sColHeaders.Length;i++)
            {
                sbHTML.Append("\n\t\t<td><b>" + sColHeaders[i] + "</b></td>");
            }
            sbHTML.Append("\n\t</tr>");

            // For a zero-based array, GetUpperBound plus one gives the length of each dimension;
            // e.g. a 3x4 array yields 3 rows and 4 columns.
            int numRows = mData.GetUpperBound(0) + 1;
            int numCol = mData.GetUpperBound(1) + 1;
            for (int row = 0; row < numRows; row++)
            {
                sbHTML.Append("\n<tr>   ");
                for (int col = 0; col < numCol; col++)
                {
                    // The format item is built as "{0" + suffix + "}", so each suffix must be
                    // empty or start with ':' or ','. For example, ":F2" turns 3.14159 into
                    // "3.14", while a suffix without that prefix makes an invalid format item and
                    // AppendFormat throws FormatException.
                    sbHTML.AppendFormat("\n  <td align=\"right\">{0" + sColFormats[col] + "}</td>", mData[row, col]);
                }
                sbHTML.Append("\n</tr>   ");
            }
            sbHTML.Append("\n</table> ");

        }
        /// <summary>
        /// Writes only tr elements, a centered bold header row followed by the data rows, into a
        /// table the caller has already opened. A cell equal to double.MaxValue counts as missing
        /// and is shown as "---" without applying its format.
        /// </summary>
        public static void OutputTableBodyWithColHeaders(string[] sColHeaders, string[] sColFormats, double[,] mData, ref StringBuilder sbHTML)
        {
            sbHTML.Append("\n\t<tr>                                                    ");
            for (int i = 0; i < sColHeaders.Length; i++)
            {
                sbHTML.Append("\n\t\t<td align=\"center\"><b>" + sColHeaders[i] + "</b></td>");
            }
            sbHTML.Append("\n\t</tr>");

            int numRows = mData.GetUpperBound(0) + 1;
            int numCol = mData.GetUpperBound(1) + 1;
            for (int row = 0; row < numRows; row++)
            {
                sbHTML.Append("\n<tr>   ");
                for (int col = 0; col < numCol; col++)
                {
                    // Only double.MaxValue is the missing marker. Any other value, NaN included,
                    // goes through the column format.
                    if (mData[row, col] != double.MaxValue )
                    {
                        // The first data row gets a top border and the last gets a bottom border,
                        // framing the block under the header. With a single row the row == 0
                        // branch wins, so only the top border is drawn.
                        if (row == 0)
                        {
                            sbHTML.AppendFormat("\n  <td align=\"center\" style = \"border-top-style:solid; border-width:thin; border-color:black\">{0" + sColFormats[col] + "}</td>", mData[row, col]);
                        }
                        else if (row == numRows - 1)
                        {
                            sbHTML.AppendFormat("\n  <td align=\"center\" style = \"border-bottom-style:solid; border-width:thin; border-color:black\">{0" + sColFormats[col] + "}</td>", mData[row, col]);
                        }
                        else
                        {
                            sbHTML.AppendFormat("\n  <td align=\"center\">{0" + sColFormats[col] + "}</td>", mData[row, col]);
                        }


                    }
                    else
                    {
                        // Missing cells follow the same border rules as formatted cells, so the
                        // frame stays continuous.
                        if (row == 0)
                        {
                            sbHTML.AppendFormat("\n  <td align=\"center\" style = \"border-top-style:solid; border-width:thin; border-color:black\">{0}</td>" , "---");
                        }
                        else if (row == numRows - 1)
                        {
                            sbHTML.AppendFormat("\n  <td align=\"center\" style = \"border-bottom-style:solid; border-width:thin; border-color:black\">{0}</td>",  "---");
                        }
                        else
                        {
                            sbHTML.AppendFormat("\n  <td align=\"center\">{0}</td>", "---");
                        }

                    }

                }
                sbHTML.Append("\n</tr>   ");
            }

        }
        /// <summary>
        /// Adds one row per label. Each row is a single cell spanning numTotalCols columns that
        /// shows the bold label, a colon, and the value formatted with the matching sRowFormats
        /// entry. vData and sRowFormats need at least as many entries as sRowLabels; e.g.
        /// numTotalCols of 5 stretches each cell across a five-column table.
        /// </summary>
        public static void OutputSummary(string[] sRowLabels, string[] sRowFormats, double [] vData , int numTotalCols, ref StringBuilder sbHTML)
        {
            string sBorder = " style=\"border-bottom-style:solid; border-width:thin; border-color:black\""; 
            int numRows = sRowLabels.Length;
            for (int i = 0; i < sRowLabels.Length; i++)
            {
                sbHTML.Append("\n<tr>   ");
                // Only the last summary row gets a bottom border, which closes the block.
                if (i == numRows - 1)
                {
                    // Item {0} is the colspan and item {1 plus suffix} is the value, so each
                    // suffix again must be empty or begin with ':' or ','.
                    sbHTML.AppendFormat("\n    <td colspan=\"{0}\"" + sBorder + "><b>" + sRowLabels[i] + ": </b>{1" + sRowFormats[i] + "}</td> ", numTotalCols, vData[i]);
                }
                else
                {
                    sbHTML.AppendFormat("\n    <td colspan=\"{0}\"><b>" + sRowLabels[i] + ": </b>{1" + sRowFormats[i] + "}</td> ", numTotalCols, vData[i]);
                }
                sbHTML.Append("\n</tr>   ");
            }

        }

        /// <summary>
        /// Writes a shaded, striped block of rows for data columns idxBegin up to but not including
        /// idxEnd. sRowHeaders[0] titles the row-header column and sRowHeaders[r + 1] labels data
        /// row r. sColHeaders[0] is a group title and sColHeaders[c + 1] heads data column c.
        /// boNumberIsValid has the same shape as mData and marks the cells to print. With
        /// boAppendRows true, both header rows are skipped so that more rows can follow an earlier
        /// call.
        /// </summary>
        public static void OutputTable(string[] sRowHeaders,  string[] sColHeaders, string[] sColFormats, double[,] mData, bool[,] boNumberIsValid ,  ref StringBuilder sbHTML, bool boAppendRows = false, int idxBegin = 0, int idxEnd = 0 , int iColBoldInterval = 1)
        {
            // handle default for indexes of columns to output 
            string sColsHeaderFormat = " style = \"border-bottom:1px solid black; width:15%\"";          
            string sEndRowFormat = " style = \"border-bottom:1px solid black;\"";
            // An idxEnd of 0 means all columns: with 7 column headers it becomes 6, covering data
            // columns 0 to 5. Passing 0 is therefore always read as this default.
            if (idxEnd == 0)
            {
                idxEnd = sColHeaders.Length - 1 ;
            }
            // The data columns share 85% of the width and the row-header column takes the other
            // 15%; e.g. 6 columns give round(85 / 6, 2) = 14.17% each.
            int numCols = idxEnd - idxBegin;

            // make a 85% total 
            double dWidthSize = System.Math.Round(85.0 / numCols, 2);

            // prepare default string for column format
            StringBuilder sbColFormat = new StringBuilder();
            sbColFormat.AppendFormat(" style = \"border-bottom:1px solid black; width:{0}%; background-color:{1}\"", dWidthSize,"white");
            string sColFormat = sbColFormat.ToString();

            // write headers only of option
            int numRows;
            if (! boAppendRows)
            {
                // write out column header in two rows
                sbHTML.Append("\n\t<tr>                                                    ");
                // The row-header title spans both header rows, and the group title spans all
                // numCols data columns above the individual headers.
                sbHTML.Append("\n\t\t<th align=\"center\" rowspan = 2 " + sColsHeaderFormat + " >" + sRowHeaders[0] + "</th>");
                sbHTML.Append("\n\t\t<th align=\"center\" colspan = " + numCols.ToString() + sEndRowFormat + " >" + sColHeaders[0] + "</th>");
                sbHTML.Append("\n\t</tr>");

                sbHTML.Append("\n\t<tr>                                                    ");
                int iCount = 0;
                // Header i sits above data column i - 1. That is why this loop runs from idxBegin
                // + 1 through idxEnd while the data loop runs from idxBegin to idxEnd - 1.
                for (int i = idxBegin + 1; i < idxEnd + 1; i++)
                {
                    //make formats 
                    sbColFormat.Clear();
                    string sBkgdColor = "white";
                    string sBoldType = "normal";
                    // Shading alternates by position within the slice, not by absolute column, so
                    // each call starts its first column white and its second grey.
                    if (iCount % 2 != 0)
                    {
                        sBkgdColor = "#D8D8D8";
                    }
                    // With iColBoldInterval above 1, each header whose index is a multiple of it
                    // is bold. For example, interval 3 bolds headers 3 and 6, which match data
                    // columns 2 and 5, because c + 1 passes the same test there. The default
                    // interval of 1 turns bolding off.
                    if (i % iColBoldInterval ==0 &(iColBoldInterval >1))
                    {
                        sBoldType = "bold";
                    }
                    sbColFormat.AppendFormat(" style = \"border-bottom:1px solid black; width:{0}%; background-color:{1}; font-weight:{2}\"", dWidthSize, sBkgdColor, sBoldType);
                    sColFormat = sbColFormat.ToString();
                    // output the results 
                    sbHTML.Append("\n\t\t<th align=\"center\" " + sColFormat + ">" + sColHeaders[i] + "</th>");
                    iCount += 1;
                }

                sbHTML.Append("\n\t</tr>");

            }

            numRows = sRowHeaders.Length - 1; // since first row label is reserved for colheader
            for (int r = 0; r < numRows; r++)
            {
                sbHTML.Append("\n<tr>   ");
                // first output row header 
                sbHTML.Append("\n\t\t<th" + sColsHeaderFormat + ">" + sRowHeaders[r+1] + "</th>");

                // loop over columns to output 
                int iCount = 0;
                // c indexes mData, boNumberIsValid and sColFormats directly, so those arrays must
                // have at least idxEnd columns.
                for (int c = idxBegin; c < idxEnd; c++)
                {
                    sbColFormat.Clear();
                    string sBkgdColor = "white";
                    string sBoldType = "normal";
                    if (iCount % 2 != 0) // flip color flag
                    {
                        sBkgdColor = "#D8D8D8";
                    }
                    if ((c+1) % iColBoldInterval == 0 & (iColBoldInterval > 1))
                    {
                        sBoldType = "bold";
                    }
                    sbColFormat.AppendFormat(" style = \"border-bottom:1px solid black; width:{0}%; background-color:{1}; font-weight:{2}\"", dWidthSize,sBkgdColor , sBoldType);
                    sColFormat = sbColFormat.ToString();


                    // Invalid cells print NA instead of a formatted value but keep the cell's
                    // stripe and bold styling.
                    if (boNumberIsValid[r, c])
                    {
                        sbHTML.AppendFormat("\n  <td align=\"center\" " + sColFormat + ">{0" + sColFormats[c] + "}</td>", mData[r, c]);
                    }
                    else
                    {
                        sbHTML.Append("\n  <td align=\"center\" " + sColFormat + ">NA</td>");
                    }
                    iCount += 1;
                }
                sbHTML.Append("\n</tr>   ");
            }
        }

        /// <summary>
        /// Writes the rows of one titled block: a label column, numCols data columns headed by
        /// sColHeaders[1..] under the group title sColHeaders[0], and one column per summary value.
        /// Unlike the other writers, each data row uses its own format, sRowFormats[r]. Passing
        /// boAppendRows true adds a further block under an existing header.
        /// </summary>
        public static void OutputTableWithSummary(string sTableName, string[] sRowHeaders, string[] sColHeaders, string[] sRowFormats, double[,] mData,  string[] sSummaryHeaders, string[] sSummaryFormats,string [] sSummaryValign , double[] vSummary,  ref StringBuilder sbHTML, bool boAppendRows = false)
        {
            int numCols = sColHeaders.Length - 1;

            if (!boAppendRows)
            {
                // write out column header in two rows
                sbHTML.Append("\n\t<tr>                                                    ");
                // A white 0 fills the corner cell above the row labels, so the cell has content
                // while showing nothing.
                sbHTML.Append("\n\t\t<td style = \"border-top-style:solid; border-width:thin; border-color:black\"><span style = \"color:white\">0</span></td>");
                sbHTML.Append("\n\t\t<td align=\"center\" colspan = " + numCols.ToString() + " style = \"border-bottom-style:solid; border-top-style:solid; border-width:thin; border-color:black\"><b>" + sColHeaders[0] + "</b></td>");
                for (int i = 0; i < sSummaryHeaders.Length; i++)
                {
                    // Each summary header spans both header rows, because summaries have no
                    // sub-headers.
                    sbHTML.Append("\n\t\t<td align=\"center\" rowspan = 2 style = \"border-bottom-style:solid; border-top-style:solid; border-width:thin; border-color:black\"><b>" + sSummaryHeaders[i] + "</b></td>");
                }
                sbHTML.Append("\n\t</tr>");

                sbHTML.Append("\n\t<tr>                                                    ");
                sbHTML.Append("\n\t\t<td style = \"border-bottom-style:solid; border-width:thin; border-color:black\"><span style = \"color:white\">0</span></td>");
                for (int i = 1; i < sColHeaders.Length; i++)
                {
                    sbHTML.Append("\n\t\t<td  align=\"center\" style = \"border-bottom-style:solid; border-width:thin; border-color:black\"><b>" + sColHeaders[i] + "</b></td>");
                }
                sbHTML.Append("\n\t</tr>");

            }

         

            int numRows = sRowHeaders.Length;
            string sEndRowFormat = " style = \"border-bottom-style:solid; border-width:thin; border-color:black\"";


            //output table name
            sbHTML.AppendLine("<tr>");
            // The title row spans every column (label, data and summaries); e.g. 1 + 4 + 2 = 7 for
            // four data columns and two summaries.
            sbHTML.AppendLine("<td colspan =" + (numCols + sSummaryHeaders.Length + 1).ToString() + sEndRowFormat + "><b><span style=\"text-decoration:underline\">" + sTableName + "</span></b></td>");
            sbHTML.AppendLine("</tr>");

            for (int r = 0; r < numRows; r++)
            {
                string sRowFormat = "";
                // Only the block's last row gets the bottom border.
                if (r == numRows - 1)
                {
                    sRowFormat = sEndRowFormat;
                }

                sbHTML.Append("\n<tr>   ");
                // first output row header 
                sbHTML.Append("\n\t\t<td " + sRowFormat + "><b>" + sRowHeaders[r] + "</b></td>");

                
                for (int c = 0; c < numCols; c++)
                {
                    sbHTML.AppendFormat("\n  <td align=\"center\" " + sRowFormat + ">{0" + sRowFormats[r] + "}</td>", mData[r, c]);
                }
                // add summary results
                if (r == 0)
                {
               
                    // Summary cells are written only in the first row, and each spans all rows of
                    // the block, so later rows leave those columns to them. The length of vSummary
                    // drives the loop, so sSummaryFormats and sSummaryValign need at least as many
                    // entries. These cells are written even when boAppendRows has skipped their
                    // headers.
                    for (int s = 0; s < vSummary.Length; s++)
                    {
                        sbHTML.AppendFormat("\n  <td rowspan = " + sRowHeaders.Length.ToString() + " align=\"center\"  valign=\"" + sSummaryValign[s] + "\" " + sEndRowFormat + ">{0" + sSummaryFormats[s] + "}</td>", vSummary[s]);
                    }
                
                }
                sbHTML.Append("\n</tr>   ");
            }
        }

        /// <summary>
        /// Writes a block of side-by-side groups. sSuperColHeaders[0] is the overall title, and
        /// each later entry names one group of sColHeaders.Length data columns preceded by a label
        /// or blank cell. mData holds the groups back to back along its second dimension, and
        /// sSuperColFormats[s] formats every value of group s. boAppendRows skips only the row of
        /// group names; the table name, overall title and column headers are always written.
        /// </summary>
        public static void OutputTableWithCols(string sTableName, string[] sSuperColHeaders, string[] sRowHeaders, string[] sColHeaders, string[] sSuperColFormats, double[,]  mData, ref StringBuilder sbHTML, bool boAppendRows = false )
        {
            int numCols = sColHeaders.Length;
            int numSuperCol = sSuperColHeaders.Length - 1;
            // Each group takes its data columns plus one leading cell; e.g. 2 groups of 4 columns
            // give 2 * 5 = 10.
            int numTotalCol = numSuperCol  *(numCols + 1);
            string sBlankCell = "\n\t\t<td>&nbsp</td>";
           string sEndRowFormat = " style = \"border-bottom-style:solid; border-width:thin; border-color:black\"";


            //output table name
            sbHTML.AppendLine("<tr>");
            sbHTML.AppendLine("<td colspan =" + numTotalCol.ToString() + sEndRowFormat + "><b>" + sTableName+ "</b></td>");
            sbHTML.AppendLine("</tr>");

            //output super headers 
            sbHTML.AppendLine("<tr>");
            sbHTML.Append(sBlankCell);
            // The overall title spans all but the first leading cell, 9 of 10 in the example
            // above.
            sbHTML.AppendLine("<td align=\"center\" colspan =" + (numTotalCol-1).ToString() + sEndRowFormat + "><b>" + sSuperColHeaders[0] + "</b></td>");
            sbHTML.AppendLine("</tr>");

            // output rest of super headers 
            if (!boAppendRows)
            {
                sbHTML.AppendLine("<tr>");

                for (int i = 1; i < numSuperCol+1; i++)
                {
                    sbHTML.AppendLine("<td align=\"center\" colspan =" + (numCols+1).ToString()   + "><b>" + sSuperColHeaders[i] + "</b></td>");
                }
                sbHTML.AppendLine("</tr>");
            }


            // create column header row
            sbHTML.Append("\n\t<tr>                                                    ");
            for (int i = 0; i < numSuperCol; i++)
            {
                sbHTML.Append(sBlankCell);
                for (int j = 0; j < sColHeaders.Length; j++)
                {
                    sbHTML.Append("\n\t\t<td  align=\"center\" style = \"border-bottom-style:solid; border-width:thin; border-color:black\"><b>" + sColHeaders[j] + "</b></td>");
                }
            }
            sbHTML.Append("\n\t</tr>");

            // output rows for each data row 
            int numRows = mData.GetLength(0);
            for (int r = 0; r < numRows; r++)
            {
                string sRowFormat = "";
                if (r == numRows - 1)
                {
                    sRowFormat = sEndRowFormat;
                }

                sbHTML.Append("\n<tr>   ");
                for (int s = 0; s < numSuperCol; s++)
                {
                    // output row label 
                    if (s == 0 )
                    {                
                        // Only the first group shows the row label, sRowHeaders[r + 1], so entry 0
                        // is skipped. The other groups start with a blank cell.
                        sbHTML.Append("\n\t\t<td><b>" + sRowHeaders[r + 1] + "</b></td>");
                    }
                    else
                    {
                        sbHTML.Append(sBlankCell);
                    }

                    // output data 
                    for (int c = 0; c < numCols; c++)
                    {
                        // Group s occupies mData columns s * numCols through s * numCols + numCols
                        // - 1; e.g. with 4 columns per group, s = 1 and c = 2 read column 6. The
                        // last row's bottom border is applied only to data cells, not to label or
                        // blank cells.
                        sbHTML.AppendFormat("\n  <td align=\"center\" " + sRowFormat + ">{0" + sSuperColFormats[s] + "}</td>", mData[r, s * numCols + c]);
                    }
                }
                sbHTML.Append("\n\t</tr>");

            }
        }

        /// <summary>
        /// Writes a self-contained two-column table: each row holds a bold label and one
        /// right-aligned value, vData[row] formatted with sRowFormats[row]. The header row has one
        /// cell per sColHeaders entry, but every data row always has exactly two cells.
        /// </summary>
        public static void OutputParamTable(string[] sRowHeaders, string[] sColHeaders, string[] sRowFormats, double[] vData, ref StringBuilder sbHTML)
        {
            sbHTML.Append("\n<table style=\"border-color:black\" border=\"1\" cellpadding=\"3\" cellspacing=\"0\"> ");
            sbHTML.Append("\n\t<tr>                                                    ");
            for (int i = 0; i < sColHeaders.Length; i++)
            {
                sbHTML.Append("\n\t\t<td><b>" + sColHeaders[i] + "</b></td>");
            }
            sbHTML.Append("\n\t</tr>");

            int numRows = sRowHeaders.Length;
            int numCol = sColHeaders.Length;
            for (int row = 0; row < numRows; row++)
            {
                sbHTML.Append("\n<tr>   ");
                //output rowheader
                sbHTML.Append("\n\t\t<td><b>" + sRowHeaders[row] + "</b></td>");
                //output data (assume only one column
                sbHTML.AppendFormat("\n  <td align=\"right\">{0" + sRowFormats[row] + "}</td>", vData[row]);
                sbHTML.Append("\n</tr>   ");
            }
            sbHTML.Append("\n</table> ");

        }
        /// <summary>
        /// Closes the body and html elements opened by OutputHTMLStyleHeader, so it belongs after
        /// all other output.
        /// </summary>
        public static void EndHTML(ref StringBuilder sbHTML)
        {
            sbHTML.Append("\n</body>");
            sbHTML.Append("\n</html>");
        }

    }
}
