// Replacement for LinqToExcel, the spreadsheet query library that 007 (RegTable) reads its
// register maps with (its own engine needs Windows OLEDB, and the package is not served). Only
// the members 007 calls; the reading of .xls/.xlsx is handed on to ExcelDataReader. The first row
// of a sheet names the columns; each cell comes out as the text the sheet shows (18, not 18.0),
// an empty cell as null. Compiled into RegTable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExcelDataReader;
using LinqToExcel.Attributes;
using LinqToExcel.Domain;
using LinqToExcel.Query;

namespace LinqToExcel
{
    /// <summary>
    /// Queries the worksheets of one workbook.
    /// </summary>
    public class ExcelQueryFactory
    {
        private readonly string fileName;

        public ExcelQueryFactory(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// The OLEDB provider the original engine would use; the reading here does not depend on it.
        /// </summary>
        public DatabaseEngine DatabaseEngine { get; set; }

        /// <summary>
        /// Rows of the named worksheet, one T per row below the header, mapped by column name.
        /// </summary>
        public ExcelQueryable<T> Worksheet<T>(string worksheetName) where T : new()
        {
            return new ExcelQueryable<T>(this, worksheetName);
        }

        public IEnumerable<string> GetWorksheetNames()
        {
            List<string> names = new List<string>();
            Read(reader => names.Add(reader.Name));
            return names;
        }

        /// <summary>
        /// Every row of the named worksheet, header included, as cell text; none if it is missing.
        /// </summary>
        internal List<string[]> ReadRows(string worksheetName)
        {
            List<string[]> rows = new List<string[]>();
            Read(reader =>
            {
                if (reader.Name != worksheetName)
                    return;
                while (reader.Read())
                {
                    string[] row = new string[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        object value = reader.GetValue(i);
                        row[i] = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                    rows.Add(row);
                }
            });
            return rows;
        }

        /// <summary>
        /// Opens the workbook and hands each worksheet in turn to the action.
        /// </summary>
        private void Read(Action<IExcelDataReader> sheetAction)
        {
            using (FileStream stream = File.OpenRead(fileName))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                    sheetAction(reader);
                while (reader.NextResult());
            }
        }
    }
}

namespace LinqToExcel.Query
{
    /// <summary>
    /// The rows of one worksheet; the workbook is read again on each enumeration.
    /// </summary>
    public class ExcelQueryable<T> : IEnumerable<T> where T : new()
    {
        private readonly ExcelQueryFactory factory;
        private readonly string worksheetName;

        internal ExcelQueryable(ExcelQueryFactory factory, string worksheetName)
        {
            this.factory = factory;
            this.worksheetName = worksheetName;
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<string[]> rows = factory.ReadRows(worksheetName);
            if (rows.Count == 0)
                yield break;

            // A property takes the column its ExcelColumn attribute names, else its own name.
            string[] header = rows[0];
            var columns = typeof(T).GetProperties()
                .Select(p => new
                {
                    Property = p,
                    Index = Array.IndexOf(header, ((ExcelColumnAttribute)Attribute.GetCustomAttribute(p, typeof(ExcelColumnAttribute)))?.ColumnName ?? p.Name)
                })
                .Where(c => c.Index >= 0)
                .ToList();

            foreach (string[] row in rows.Skip(1))
            {
                T item = new T();
                foreach (var column in columns)
                    column.Property.SetValue(item, row[column.Index]);
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace LinqToExcel.Attributes
{
    /// <summary>
    /// Names the worksheet column a property is read from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelColumnAttribute : Attribute
    {
        public ExcelColumnAttribute(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; private set; }
    }
}

namespace LinqToExcel.Domain
{
    public enum DatabaseEngine
    {
        Jet,
        Ace
    }
}
