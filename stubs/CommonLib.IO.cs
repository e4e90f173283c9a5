// Stand-in for CommonLib.IO of the maker's shared library CommonLib, which cannot be had:
// reads and writes a DataTable as CSV with a header line.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace CommonLib.IO
{
    public static class DBCSVFile
    {
        /// <summary>第一个表写成带表头的 CSV</summary>
        public static void SaveDataSetToCSVWithHeader(string fileName, DataSet dataSet)
        {
            DataTable dt = dataSet.Tables[0];
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName))));
            foreach (DataRow row in dt.Rows)
                sb.AppendLine(string.Join(",", row.ItemArray.Select(v => Quote(Convert.ToString(v)))));
            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>按列名把带表头的 CSV 读入表中</summary>
        public static void LoadDataTableFromCSVWithHeader(string fileName, DataTable dt)
        {
            List<List<string>> lines = Parse(File.ReadAllText(fileName, Encoding.UTF8));
            if (lines.Count == 0) return;
            List<string> header = lines[0];
            foreach (var fields in lines.Skip(1))
            {
                DataRow row = dt.NewRow();
                for (int i = 0; i < header.Count && i < fields.Count; i++)
                {
                    if (dt.Columns.Contains(header[i]))
                        row[header[i]] = fields[i] == string.Empty ? (object)DBNull.Value : fields[i];
                }
                dt.Rows.Add(row);
            }
        }

        static string Quote(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        static List<List<string>> Parse(string text)
        {
            var lines = new List<List<string>>();
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { fields.Add(field.ToString()); field.Clear(); }
                else if (c == '\n')
                {
                    fields.Add(field.ToString()); field.Clear();
                    lines.Add(fields);
                    fields = new List<string>();
                }
                else if (c != '\r') field.Append(c);
            }
            if (field.Length > 0 || fields.Count > 0) { fields.Add(field.ToString()); lines.Add(fields); }
            return lines;
        }
    }
}
