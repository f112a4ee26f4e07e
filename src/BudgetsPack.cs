/*
 * Holds the four thread scopes of one frame group in the fixed order main, helper, GPU, lazy. It
 * also exports one or more such packs to an Excel workbook for side-by-side comparison. LoadData
 * fills both the collection and the named properties from the budget settings file. ExportToExcel
 * indexes each pack by position 0 to 3, so the add order here decides which sheet each scope lands
 * on.
 */
using Profiler.Controls;
using Profiler.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Profiler
{
    public class BudgetsPack : System.Collections.ObjectModel.ObservableCollection<BudgetView.ThreadScope>
    {
        public BudgetView.ThreadScope MainCore { get; set; }
        public BudgetView.ThreadScope HelperCore { get; set; }
        public BudgetView.ThreadScope LazyCore { get; set; }
        public BudgetView.ThreadScope GPUCore { get; set; }

        /// <summary>
        /// LoadData never sets this property.
        /// </summary>
        public BudgetView.ThreadScope StreamingCore { get; set; }

        public FrameGroup Group { get; set; }

        public void LoadData(FrameGroup group, EventFrame frame = null)
        {
            Group = group;
            var budgets = BudgetSettings.Create("PerformanceBudgetsTotal.xml");
            {
                // Clearing first lets LoadData run again without duplicating scopes.
                this.Clear();
                this.Add(MainCore = BudgetView.ThreadScope.Create(group, frame, budgets.MainCoreScope));
                this.Add(HelperCore = BudgetView.ThreadScope.Create(group, frame, budgets.HelperCoresScope));
                this.Add(GPUCore = BudgetView.ThreadScope.Create(group, frame, budgets.GPUCoreScope));
                this.Add(LazyCore = BudgetView.ThreadScope.Create(group, frame, budgets.LazyCoresScope));
            }
        }
        /// <summary>
        /// Returns before starting Excel when the list is empty. Every pack must hold four scopes,
        /// and sheets take the names of the first pack's scopes.
        /// </summary>
        public static void ExportToExcel(List<BudgetsPack> packs, string path = null)
        {
            if (packs.Count == 0)
            {
                return;
            }
            var app = new Microsoft.Office.Interop.Excel.Application();
            app.Visible = true;
            app.WindowState = Microsoft.Office.Interop.Excel.XlWindowState.xlMaximized;
            Microsoft.Office.Interop.Excel.Workbook wb = app.Workbooks.Add(Microsoft.Office.Interop.Excel.XlWBATemplate.xlWBATWorksheet);
            {
                // Worksheets.Add with no arguments inserts before the active sheet, so counting
                // down from 3 leaves the sheets in scope order with main first.
                for (int i = 3; i >= 0; i--)
                {
                    Microsoft.Office.Interop.Excel.Worksheet worksheet = wb.Worksheets.Add();
                    worksheet.Name = packs[0][i].Name;

                    int column = 1;
                    worksheet.Cells[2, column++] = "Name";
                    worksheet.Cells[2, column++] = "Category";
                    // Records each pack's Work, Wait and Total columns for Subtotal; with two
                    // packs they are 3 to 5 and 6 to 8.
                    List<int> index = new List<int>();
                    foreach (var pack in packs)
                    {
                        index.Add(column);
                        index.Add(column + 1);
                        index.Add(column + 2);

                        worksheet.Cells[1, column] = pack.Group.Description;
                        worksheet.Range[worksheet.Cells[1, column], worksheet.Cells[1, column + 2]].Merge();

                        worksheet.Cells[2, column++] = "Work";
                        worksheet.Cells[2, column++] = "Wait";
                        worksheet.Cells[2, column++] = "Total";
                    }

                    // The set merges functions across packs, so a function appears on one row even
                    // if only some packs recorded it.
                    HashSet<EventDescription> bag = new HashSet<EventDescription>();
                    foreach(var pack in packs)
                    {
                        pack[i].Functions.ForEach(func =>
                        {
                            bag.Add(func.Function.Description);
                        });
                    }
                    List<EventDescription> list = new List<EventDescription>(bag);
                    // Subtotal groups adjacent rows by column 2, so rows are sorted by category.
                    // Order inside a category is not fixed because List.Sort is not stable.
                    list.Sort((a, b) => a.Category.CompareTo(b.Category));

                    int rowsOffset = 2;
                    int rows = list.Count;
                    // Two label columns plus three per pack, e.g. 8 for two packs.
                    int columns = 2 + packs.Count * 3;

                    object[,] values = new object[rows, columns];
                    for (int row = 0; row < list.Count; ++row)
                    {
                        var desc = list[row];
                        int c = 0;
                        values[row, c++] = desc.Name;
                        values[row, c++] = desc.Category.Name;
                        foreach (var pack in packs)
                        {
                            var line = pack[i].Functions.Find(l => l.Function.Description.Equals(desc));
                            // A pack lacking the function gets zeros. Wait is the part of the
                            // average time not spent working.
                            values[row, c++] = line != null ? line.AverageWorkTime : 0;
                            values[row, c++] = line != null ? line.AverageTime - line.AverageWorkTime : 0;
                            values[row, c++] = line != null ? line.AverageTime : 0;
                        }
                    }

                    if (list.Count > 0)
                    {
                        // Data starts at row 3, below the two header rows. Five functions span
                        // rows 3 to 7, all written by one Value2 assignment.
                        Microsoft.Office.Interop.Excel.Range start = worksheet.Cells[1 + rowsOffset, 1] as Microsoft.Office.Interop.Excel.Range;
                        Microsoft.Office.Interop.Excel.Range end = worksheet.Cells[rowsOffset + rows, columns] as Microsoft.Office.Interop.Excel.Range;

                        worksheet.Range[start, end].Value2 = values;

                        // The range starts at header row 2 so AutoFilter and Subtotal see the
                        // column titles.
                        Microsoft.Office.Interop.Excel.Range range = worksheet.Range[worksheet.Cells[rowsOffset, 1], end];

                        range.AutoFilter(1, System.Type.Missing, Microsoft.Office.Interop.Excel.XlAutoFilterOperator.xlAnd, System.Type.Missing, true);

                        // Sums every Work, Wait and Total column per category. ShowLevels(2, 1)
                        // then collapses the outline to the category subtotals and the grand
                        // total.
                        range.Subtotal(2, Microsoft.Office.Interop.Excel.XlConsolidationFunction.xlSum, index.ToArray());
                        worksheet.Outline.ShowLevels(2, 1);

                        worksheet.Columns.AutoFit();
                    }
                }
            }
        }
    }
}
