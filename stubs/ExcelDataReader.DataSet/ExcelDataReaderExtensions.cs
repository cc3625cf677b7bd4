// Stand-in for the package ExcelDataReader.DataSet (not served by the NuGet registry here), written
// from its one caller, ExcelSchemaService: only AsDataSet() without options.
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// One DataTable per sheet, every row of the sheet as a data row; no header handling.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader self)
        {
            DataSet result = new DataSet();
            do
            {
                DataTable table = new DataTable();
                while (self.Read())
                {
                    while (table.Columns.Count < self.FieldCount)
                    {
                        table.Columns.Add(null, typeof(object));
                    }
                    object[] values = new object[self.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = self.GetValue(i);
                    }
                    table.Rows.Add(values);
                }
                result.Tables.Add(table);
            } while (self.NextResult());
            return result;
        }
    }
}
