/*
 * Writes string tables to .xlsx files with EPPlus. The first SaveExcel looks up EPPlus licensing
 * members by reflection. It then builds a formatted sheet in which the second data row holds
 * hidden per-column type descriptors, and these decide whether later cells are stored as numbers
 * or text. Finally it deletes the first column and saves under the sheet title in the given
 * folder. The second SaveExcel writes every cell as plain text with thin borders, sets column
 * widths and saves to the given path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using OfficeOpenXml;
using OfficeOpenXml.Style;
namespace LightningProtection;
public static class ExportToXLS
{
    public static void SaveExcel(string folder, string specTitle, List<string> columnTitles, List<List<string>> data,
        List<double> widths)
    {
        // Looking members up by name means no licensing member is referenced at compile time; any
        // lookup that finds nothing yields null and its branch is skipped.
        Type licenseContextType = typeof(ExcelPackage).GetNestedType("License", BindingFlags.Public | BindingFlags.Static);
        if (licenseContextType != null)
        {
            MethodInfo setNonCommercial = licenseContextType.GetMethod("SetNonCommercialPersonal", BindingFlags.Public | BindingFlags.Static);
            if (setNonCommercial != null)
            {
                setNonCommercial.Invoke(null, new object[] { "VeltetecBimUser" });
                return;
            }
        }

        // Fallback: если метод не найден напрямую, попробуем через свойство
        PropertyInfo licenseProp = typeof(ExcelPackage).GetProperty("LicenseContext", BindingFlags.Public | BindingFlags.Static);
        if (licenseProp != null)
        {
            // Enum.Parse converts the text into the property's own enum type, whatever that type
            // is.
            licenseProp.SetValue(null, Enum.Parse(licenseProp.PropertyType, "NonCommercial"));
        }


        using (ExcelPackage package = new())
        {
            ExcelWorksheet firstWorksheet =
                package.Workbook.Worksheets.Add(specTitle ?? "");
            // Column titles go into row 1, one per column, starting at column 1.
            int col = 1;
            foreach (string item in columnTitles)
            {
                firstWorksheet.Cells[1, col].Value = item;
                col++;
            }

            // Data also starts at row 1, so the cells of data[0] overwrite the titles just
            // written.
            int row = 1;
            foreach (List<string> dataRow in data)
            {
                int column = 1;
                foreach (string dataCell in dataRow)
                {
                    // data[1] lands in row 2 and serves as the type row: each of its cells is read
                    // below as "first|second|third" for its column. The row is set small, italic
                    // and to height 0, which hides it, and it gets no borders.
                    if (row == 2)
                    {
                        firstWorksheet.Cells[2, column].Value = dataCell;
                        firstWorksheet.Cells[2, column].Style.Font.Size = 8;
                        firstWorksheet.Cells[2, column].Style.HorizontalAlignment =
                            ExcelHorizontalAlignment.Center;
                        firstWorksheet.Cells[2, column].Style.Font.Italic = true;
                        firstWorksheet.Cells[2, column].Style.Font.Color.SetColor(100, 50, 100, 50);
                        firstWorksheet.Row(2).Height = 0;
                    }
                    else
                    {
                        // Column 1 is always stored as text.
                        if (column == 1)
                        {
                            firstWorksheet.Cells[row, column].Value = dataCell;
                        }

                        else if (column != 1)
                        {
                            try
                            {
                                // These are the tokens of this column's type cell in data[1]. Any
                                // missing token leaves its string empty because the failed index
                                // is swallowed, e.g. "Число|Integer" gives type1 "Число", type2
                                // "Integer" and type3 "".
                                string type1 = string.Empty;
                                string type2 = string.Empty;
                                string type3 = string.Empty;
                                try
                                {
                                    type1 = data[1][column - 1].Split('|')[0];
                                }
                                catch
                                {
                                }

                                try
                                {
                                    type2 = data[1][column - 1].Split('|')[1];
                                }
                                catch
                                {
                                }

                                try
                                {
                                    type3 = data[1][column - 1].Split('|')[2];
                                }
                                catch
                                {
                                }


                                // The second token is checked first: Double or Integer cells store
                                // a parsed number, and text that fails to parse is kept as the
                                // original string.
                                if (type2.Equals("Double"))
                                {
                                    // Commas are swapped for points and parsed with the invariant
                                    // culture, so "1,5" and "1.5" both read as 1.5 under any culture.
                                    bool success =
                                        double.TryParse(dataCell.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double resultDouble);
                                    if (success)
                                    {
                                        firstWorksheet.Cells[row, column].Value = resultDouble;
                                    }
                                    else
                                    {
                                        firstWorksheet.Cells[row, column].Value = dataCell;
                                    }
                                }
                                else if (type2.Equals("Integer"))
                                {
                                    // int.TryParse uses the current culture and rejects a decimal
                                    // point, so "12.0" stays text.
                                    bool success =
                                        int.TryParse(dataCell, out int resultInt);
                                    if (success)
                                    {
                                        firstWorksheet.Cells[row, column].Value = resultInt;
                                    }
                                    else
                                    {
                                        firstWorksheet.Cells[row, column].Value = dataCell;
                                    }
                                }
                                else
                                {
                                    // With no recognised second token, a first token of Число
                                    // still stores integers; any other type keeps the cell as
                                    // text.
                                    if (type1.Equals("Число"))
                                    {
                                        bool success =
                                            int.TryParse(dataCell, out int resultInt);
                                        if (success)
                                        {
                                            firstWorksheet.Cells[row, column].Value = resultInt;
                                        }
                                        else
                                        {
                                            firstWorksheet.Cells[row, column].Value = dataCell;
                                        }
                                    }
                                    else
                                    {
                                        firstWorksheet.Cells[row, column].Value = dataCell;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        if (row != 2)
                        {
                            // Columns 1 and 3 are centred, 2 and 4 to 9 are left-aligned, and
                            // columns after 9 keep the default; every cell is vertically centred
                            // and wraps.
                            if (column == 1)
                                firstWorksheet.Cells[row, column].Style.HorizontalAlignment =
                                    ExcelHorizontalAlignment.Center;
                            if (column == 2)
                                firstWorksheet.Cells[row, column].Style.HorizontalAlignment =
                                    ExcelHorizontalAlignment.Left;
                            if (column == 3)
                                firstWorksheet.Cells[row, column].Style.HorizontalAlignment =
                                    ExcelHorizontalAlignment.Center;
                            if (column == 4)
                                firstWorksheet.Cells[row, column].Style.HorizontalAlignment =
                                    ExcelHorizontalAlignment.Left;
                            if (column == 5)
                                firstWorksheet.Cells[row, column].Style.HorizontalAlignment =
                                    ExcelHorizontalAlignment.Left;
                            if (column == 6)
                                firstWorksheet.Cells[row, column].Style.HorizontalAlignment =
                                    ExcelHorizontalAlignment.Left;
                            if (column == 7)
                                firstWorksheet.Cells[row, column].Style.HorizontalAlignment =
                                    ExcelHorizontalAlignment.Left;
                            if (column == 8)
                                firstWorksheet.Cells[row, column].Style.HorizontalAlignment =
                                    ExcelHorizontalAlignment.Left;
                            if (column == 9)
                                firstWorksheet.Cells[row, column].Style.HorizontalAlignment =
                                    ExcelHorizontalAlignment.Left;
                            firstWorksheet.Cells[row, column].Style.VerticalAlignment =
                                ExcelVerticalAlignment.Center;
                            firstWorksheet.Cells[row, column].Style.WrapText = true;
                        }


                        // Thin borders go on all four sides of every cell except those in the type
                        // row.
                        firstWorksheet.Cells[row, column].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                        firstWorksheet.Cells[row, column].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                        firstWorksheet.Cells[row, column].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                        firstWorksheet.Cells[row, column].Style.Border.Right.Style =
                            ExcelBorderStyle.Thin;
                    }

                    column++;
                }

                row++;
            }

            col = 1;
            foreach (double width in widths)
            {
                // Widths are scaled by 200, so 0.05 gives a column 10 wide; row 1 is bolded for
                // each column that has a width entry.
                firstWorksheet.Column(col).Width = width * 200;

                firstWorksheet.Cells[1, col].Style.Font.Bold = true;
                col++;
            }


            // Removing column 1 after formatting drops that column's values, and the remaining
            // columns shift left, so the first width entry belongs to the removed column.
            firstWorksheet.DeleteColumn(1);

            string fileName = Path.Combine(folder, specTitle + ".xlsx");
            package.SaveAs(new FileInfo(fileName));
        }
    }

    public static void SaveExcel(string fileName, List<List<string>> data, List<double> widths)
    {
        using (ExcelPackage package = new())
        {
            ExcelWorksheet firstWorksheet =
                package.Workbook.Worksheets.Add(Path.GetFileName(fileName).Replace(".xlsx", "") ?? "");

            int row = 1;
            foreach (List<string> dataRow in data)
            {
                int column = 1;
                foreach (string dataCell in dataRow)
                {
                    // Every value is written as text with thin borders on all four sides, with no
                    // type parsing or alignment.
                    firstWorksheet.Cells[row, column].Value = dataCell;
                    firstWorksheet.Cells[row, column].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                    firstWorksheet.Cells[row, column].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                    firstWorksheet.Cells[row, column].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    firstWorksheet.Cells[row, column].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    column++;
                }

                row++;
            }

            int col = 1;
            foreach (double width in widths)
            {
                // Uses the same ×200 width scaling as the other overload, e.g. 0.1 gives 20.
                firstWorksheet.Column(col).Width = width * 200;
                col++;
            }

            package.SaveAs(new FileInfo(fileName));
        }
    }
}
