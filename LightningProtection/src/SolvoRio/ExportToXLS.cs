/*
 * Writes lists of strings to .xlsx files with EPPlus through two SaveExcel overloads. The first
 * builds a specification sheet: titles go in row 1 and each data list on its own row, with row 2
 * hidden. The "a|b|c" cells of data[1] describe each column's type, and those types decide which
 * cells are stored as numbers. It then sets borders, alignment, widths and bold titles, deletes
 * the first column, and saves to folder\specTitle.xlsx. The second overload writes every value as
 * text with borders and widths only and saves to the given file name. Both set the EPPlus license
 * context on each call before creating a package.
 */
using Autodesk.Revit.DB;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SolvoRio
{
    public static class ExportToXLS
    {

        /// <summary>
        /// data[i] goes to Excel row i+1, so data[0] shares row 1 with columnTitles and replaces
        /// titles in the columns it fills. data[1] lands in the hidden row 2. widths[i] sizes
        /// column i+1, before the first column is removed.
        /// </summary>
        public static void SaveExcel(string folder,string specTitle, List<string> columnTitles, List<List<string>> data,List<double> widths)
        {

            // EPPlus requires a license context before an ExcelPackage is created.
            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            using (var excelPackage = new ExcelPackage())
            {
                // A null specTitle gives the worksheet an empty name.
                var worksheet = excelPackage.Workbook.Worksheets.Add(specTitle ?? string.Empty);
                int col = 1;
                foreach (var title in columnTitles)
                {
                    worksheet.Cells[1, col].Value = title;
                    col++;
                }

                int row = 1;
                foreach (List<string> valuesList in data)
                {
                    int localCol = 1;
                    foreach (var value in valuesList)
                    {
                        // The type row is written as small italic text. Height 0 hides it, but it
                        // stays in the file. Other rows read the type from the data[1] list
                        // itself, not from the sheet.
                        if (row == 2)
                        {
                            worksheet.Cells[2, localCol].Value = value;
                            worksheet.Cells[2, localCol].Style.Font.Size = 8;
                            worksheet.Cells[2, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            worksheet.Cells[2, localCol].Style.Font.Italic = true;
                            worksheet.Cells[2, localCol].Style.Font.Color.SetColor(100, 50, 100, 50);
                            worksheet.Row(2).Height = 0;
                        }
                        else
                        {
                            // Column 1 is always stored as text, with no type lookup.
                            if (localCol == 1)
                            {
                                worksheet.Cells[row, localCol].Value = value;
                            }                              
                            else if(localCol != 1)
                            {
                                // Any other failure in this block is swallowed, leaving the cell
                                // unset.
                                try
                                {
                                    var type_par = string.Empty;
                                    var type = string.Empty;
                                    var unit = string.Empty;

                                    try
                                    {
                                        // Each part is read in its own try so that missing parts
                                        // stay empty. For "A|Double", type_par is "A", type is
                                        // "Double" and unit stays empty. If data has fewer than
                                        // two lists or data[1] is shorter than this row, all three
                                        // stay empty and the value falls through to plain text.
                                        type_par = data[1][localCol-1].Split('|')[0];

                                    }
                                    catch { }
                                    try
                                    {
                                        type = data[1][localCol - 1].Split('|')[1];
                                    }
                                    catch { }
                                    try
                                    {
                                        unit = data[1][localCol - 1].Split('|')[2];
                                    }
                                    catch { }
                                  

                                    // type is tested first, and type_par is consulted only when
                                    // type is neither "Double" nor "Integer".
                                    if(type.Equals("Double"))
                                    {
                                        // The comma is turned into a dot and parsed with the
                                        // invariant culture, so it works under any culture.
                                        // "1,5" becomes "1.5" and parses to 1.5.
                                        if(double.TryParse(value.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double res_double))
                                            worksheet.Cells[row, localCol].Value = res_double;
                                        else 
                                            worksheet.Cells[row, localCol].Value = value;
                                    }
                                    else if (type.Equals("Integer"))
                                    {
                                        // int.TryParse uses the current culture with integer
                                        // style, so "12" becomes 12 while "12.5" fails and is kept
                                        // as text.
                                        if (int.TryParse(value, out int res_int))
                                            worksheet.Cells[row, localCol].Value = res_int;
                                        else
                                            worksheet.Cells[row, localCol].Value = value;
                                    }
                                    else if(type_par.Equals("Число"))
                                    {
                                        // Reached for a cell like "Число|Text": the type part
                                        // matches neither branch above, but the first part still
                                        // triggers integer parsing.
                                        if (int.TryParse(value, out int res_int))
                                            worksheet.Cells[row, localCol].Value = res_int;
                                        else
                                            worksheet.Cells[row, localCol].Value = value;
                                    }
                                    else
                                    {
                                        // Any other type stores the raw string.
                                        worksheet.Cells[row, localCol].Value = value;
                                    }
                                }
                                catch (Exception) { }
                            }
                                
                            



                        }
                        // Row 2 gets no alignment or wrapping, though it still receives the
                        // borders below.
                        if (row != 2)
                        {
                            // Columns 1 and 3 are left-aligned and columns 2 and 4 to 9 centered.
                            // Column 10 onward keeps the default horizontal alignment.
                            if (localCol == 1)
                            {
                                worksheet.Cells[row, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            if (localCol == 2)
                            {
                                worksheet.Cells[row, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            }
                            if (localCol == 3)
                            {
                                worksheet.Cells[row, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                            }
                            if (localCol == 4)
                            {
                                worksheet.Cells[row, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            }
                            if (localCol == 5)
                            {
                                worksheet.Cells[row, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            }
                            if (localCol == 6)
                            {
                                worksheet.Cells[row, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            }
                            if (localCol == 7)
                            {
                                worksheet.Cells[row, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            }
                            if (localCol == 8)
                            {
                                worksheet.Cells[row, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            }
                            if (localCol == 9)
                            {
                                worksheet.Cells[row, localCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            }

                            worksheet.Cells[row, localCol].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                            worksheet.Cells[row, localCol].Style.WrapText = true;
                        }
                       
                        // Borders are applied to every written cell, including the hidden row.
                        worksheet.Cells[row, localCol].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                        worksheet.Cells[row, localCol].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                        worksheet.Cells[row, localCol].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                        worksheet.Cells[row, localCol].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                        
                        localCol++;
                    }
                    row++;
                }
                int columnIndex1 = 1;
                
                // Widths are scaled by 200, so 0.05 becomes 10. Only row-1 cells of columns that
                // have a width entry are made bold.
                foreach (var width in widths)
                {
                    worksheet.Column(columnIndex1).Width = width * 200;
                    worksheet.Cells[1, columnIndex1].Style.Font.Bold = true;
                    columnIndex1++;
                }
                // Deleting column 1 after all writing drops the first title and the first value of
                // every list from the saved sheet, and the other columns move one place left.
                worksheet.DeleteColumn(1);



                // The file name is specTitle plus ".xlsx" inside folder.
                string PathXLS = Path.Combine(folder, specTitle + ".xlsx");
                excelPackage.SaveAs(PathXLS);


            }
        }
        /// <summary>
        /// Writes data[i] to row i+1 as plain strings, with no title row, no type row and no column
        /// deletion.
        /// </summary>
        public static void SaveExcel(string fileName, List<List<string>> data, List<double> widths)
        {

            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            using (var excelPackage = new ExcelPackage())
            {
                // The sheet is named after the file with ".xlsx" removed: "Spec.xlsx" gives
                // "Spec".
                var worksheet = excelPackage.Workbook.Worksheets.Add(Path.GetFileName(fileName).Replace(".xlsx","") ?? string.Empty);

                int row = 1;
                foreach (List<string> valuesList in data)
                {
                    int localCol = 1;
                    foreach (var value in valuesList)
                    {
                        
                        worksheet.Cells[row, localCol].Value = value;
                        worksheet.Cells[row, localCol].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                        worksheet.Cells[row, localCol].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                        worksheet.Cells[row, localCol].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                        worksheet.Cells[row, localCol].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                        localCol++;
                    }
                    row++;
                }
                int columnIndex1 = 1;

                // Same width scale as above, with no bold applied.
                foreach (var width in widths)
                {
                    worksheet.Column(columnIndex1).Width = width * 200;
                    columnIndex1++;
                }

                // Saves to fileName exactly as passed, so the caller supplies folder and
                // extension.
                excelPackage.SaveAs(fileName);


            }
        }
    }
}
