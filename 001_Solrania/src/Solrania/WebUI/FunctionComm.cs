/*
 * Reads the first sheet of an old-format xls stream into a table of display strings, and tells
 * whether a file name carries an extension the site would run.
 */
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Solrania.WebUI
{
    public static class FunctionComm
    {
        /// <summary>
        /// 读取xls的第一个工作表，每行（含首行）为DataTable的一行，列数取最宽的行
        /// </summary>
        public static DataTable RenderFromExcel(Stream excelFileStream)
        {
            var dt = new DataTable();
            ISheet sheet = new HSSFWorkbook(excelFileStream).GetSheetAt(0);
            var formatter = new DataFormatter();
            for (int r = 0; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                // LastCellNum is one past the last cell index, so a row with cells A to C gives 3;
                // a missing row gives 0 and becomes an empty table row.
                int count = row == null ? 0 : row.LastCellNum;
                // Columns grow as wider rows appear, so earlier, narrower rows keep DBNull in the
                // extra columns.
                while (dt.Columns.Count < count)
                {
                    dt.Columns.Add();
                }
                DataRow dataRow = dt.NewRow();
                for (int i = 0; i < count; i++)
                {
                    dataRow[i] = formatter.FormatCellValue(row.GetCell(i));
                }
                dt.Rows.Add(dataRow);
            }
            return dt;
        }

        /// <summary>
        /// 文件名的扩展名是否会被站点当作程序或配置执行（上传文件不可保存为此类文件）
        /// </summary>
        public static bool IsServerScript(string fileName)
        {
            // Trailing dots and spaces are cut first, so "a.ASPX. " yields ".aspx" and matches.
            var extension = Path.GetExtension(fileName.TrimEnd('.', ' ')).ToLowerInvariant();
            return new[] { ".asp", ".aspx", ".ashx", ".asmx", ".asax", ".ascx", ".axd", ".svc", ".soap", ".rem", ".cshtml", ".vbhtml", ".config" }.Contains(extension);
        }
    }
}
