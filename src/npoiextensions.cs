using System;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;

public static class NpoiExtensions
{
    /// <summary>
    /// Returns the cell's text as displayed; a null or blank cell gives an empty string.
    /// </summary>
    public static string GetFormattedCellValue(this ICell cell, IFormulaEvaluator eval = null)
    {
        if (cell != null)
        {
            // With an evaluator a formula cell is computed in place of its type: the result is
            // cached beside the formula, which stays, and formatted by its own type.
            switch (eval != null && cell.CellType == CellType.Formula ? eval.EvaluateFormulaCell(cell) : cell.CellType)
            {
                case CellType.String:
                    try
                    {
                        return cell.RichStringCellValue.ToString();
                    }
                    catch
                    {
                        return cell.StringCellValue;
                    }
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        DateTime date = cell.DateCellValue.Value;
                        ICellStyle cellStyle = cell.CellStyle;
                        // Excel uses lowercase m for month whereas .Net uses uppercase; an m right after
                        // an h or right before an s stands for minutes and stays lowercase.
                        string format = Regex.Replace(cellStyle.GetDataFormatString(), "(?<![hm][^a-zA-Z]*)(?>m+)(?![^a-zA-Z]*s)", x => x.Value.ToUpper());
                        return date.ToString(format);
                    }
                    else
                        return cell.NumericCellValue.ToString();
                case CellType.Boolean:
                    return (cell.BooleanCellValue ? "TRUE" : "FALSE");
                case CellType.Formula:
                    // Reached only without an evaluator: the formula text itself is returned.
                    return cell.CellFormula;
                case CellType.Error:
                    return FormulaError.ForInt(cell.ErrorCellValue).String;
            }
        }
        return string.Empty;
    }
}
