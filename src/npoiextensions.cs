using System;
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
            switch (cell.CellType)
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
                        // Excel uses lowercase m for month whereas .Net uses uppercase
                        string format = cellStyle.GetDataFormatString().Replace('m', 'M');
                        return date.ToString(format);
                    }
                    else
                        return cell.NumericCellValue.ToString();
                case CellType.Boolean:
                    return (cell.BooleanCellValue ? "TRUE" : "FALSE");
                case CellType.Formula:
                    // With an evaluator the formula is computed and the result cell formatted;
                    // without one the formula text itself is returned.
                    if (eval != null)
                        return GetFormattedCellValue(eval.EvaluateInCell(cell));
                    else
                        return cell.CellFormula;
                case CellType.Error:
                    return FormulaError.ForInt(cell.ErrorCellValue).String;
            }
        }
        return string.Empty;
    }
}
