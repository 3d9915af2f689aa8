using System.Data;
using System.IO;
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
                int count = row == null ? 0 : row.LastCellNum;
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
    }
}
