/*
 * Writes a list of objects into a one-sheet xls held in a new MemoryStream that the caller owns.
 * The dictionary's keys pick properties by reflection, and its values become the header row.
 */
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Solrania.WebUI.untils
{
    /// <summary>
    /// Excel导出
    /// </summary>
    public static class ExcelHandler
    {
        /// <summary>
        /// 导出为xls：首行为表头（columns的值），其后每个对象一行（columns的键为属性名）
        /// </summary>
        /// <param name="startRow">数据开始的行号，表头在第0行</param>
        public static void Export<T>(List<T> list, string sheetName, Dictionary<string, string> columns, out MemoryStream ms, int startRow)
        {
            var workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet(sheetName);
            IRow header = sheet.CreateRow(0);
            // Column order follows the order in which the dictionary gives its keys.
            var keys = new List<string>(columns.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                header.CreateCell(i).SetCellValue(columns[keys[i]]);
            }
            for (int r = 0; r < list.Count; r++)
            {
                IRow row = sheet.CreateRow(startRow + r);
                for (int i = 0; i < keys.Count; i++)
                {
                    // A key with no matching public property gives an empty cell. Every value is
                    // written as text, so numbers land as string cells.
                    var value = typeof(T).GetProperty(keys[i])?.GetValue(list[r], null);
                    row.CreateCell(i).SetCellValue(value == null ? "" : value.ToString());
                }
            }
            ms = new MemoryStream();
            workbook.Write(ms);
        }
    }
}
