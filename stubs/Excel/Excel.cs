// Stands in for the ExcelDataReader 2.x API (namespace Excel: IExcelDataReader,
// ExcelReaderFactory, AsDataSet) that NorreTra.Common calls. ExcelDataReader 3.6.0 is served
// but moved to the namespace ExcelDataReader and took AsDataSet out into a package that is not
// served, so these members hand the reading on to 3.6.0 and build the DataSet themselves.
using System;
using System.Data;
using System.IO;

namespace Excel
{
    public interface IExcelDataReader : IDisposable
    {
        /// <summary>
        /// Every sheet as a table, every row as data (no header row), empty cells as DBNull,
        /// columns named Column0, Column1, ...
        /// </summary>
        DataSet AsDataSet();

        void Close();
    }

    public static class ExcelReaderFactory
    {
        /// <summary>
        /// A reader of an .xlsx (Office Open XML) workbook.
        /// </summary>
        public static IExcelDataReader CreateOpenXmlReader(Stream fileStream)
        {
            return new ExcelDataReaderAdapter(ExcelDataReader.ExcelReaderFactory.CreateOpenXmlReader(fileStream));
        }
    }

    internal sealed class ExcelDataReaderAdapter : IExcelDataReader
    {
        private readonly ExcelDataReader.IExcelDataReader reader;

        public ExcelDataReaderAdapter(ExcelDataReader.IExcelDataReader reader)
        {
            this.reader = reader;
        }

        public DataSet AsDataSet()
        {
            DataSet dataSet = new DataSet();
            reader.Reset();
            do
            {
                DataTable table = new DataTable(reader.Name);
                while (reader.Read())
                {
                    while (table.Columns.Count < reader.FieldCount)
                    {
                        table.Columns.Add("Column" + table.Columns.Count, typeof(object));
                    }
                    object[] values = new object[table.Columns.Count];
                    for (int i = 0; i < values.Length; ++i)
                    {
                        object value = i < reader.FieldCount ? reader.GetValue(i) : null;
                        values[i] = value ?? DBNull.Value;
                    }
                    table.Rows.Add(values);
                }
                dataSet.Tables.Add(table);
            }
            while (reader.NextResult());
            return dataSet;
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
