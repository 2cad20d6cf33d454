/*
 * Turns a delimited text file into a DataTable, taking the columns from the first line and the
 * rows from every later non-empty line. Convert, GetFieldNames and ProcessCSV_String all split
 * their lines with SplitFields, a one-pass scanner that tracks whether it is inside double quotes,
 * so all three follow the same quoting rules.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Collections.Generic;

namespace DAVupDoc
{
    /// <summary>
    /// Reads a delimited file into the same tables as TextToDataTableClass, but with CSV fields: a
    /// field in double quotes may hold the delimiter, and "" inside it stands for one quote.
    /// </summary>
    public class CSVToDataTableClass
    {
        public CSVToDataTableClass()
        {
        }

        public DataTable Convert(string File, string TableName, string delimiter)
        {
            DataSet resultDS = new DataSet();
            resultDS.Tables.Add(TableName);
            using (StreamReader SR = new StreamReader(File))
            {
                //first line read for table structure
                foreach (string Field in SplitFields(SR.ReadLine() ?? "", delimiter))
                {
                    string ColumnName = Field.Replace("#", "").Replace("'", "").Replace("&", "");
                    string Unique = ColumnName;
                    // Repeated names get _1, _2 and so on: a header a,a,a gives columns a, a_1 and
                    // a_2, because the third a finds both a and a_1 already taken.
                    for (int IncrementNo = 1; resultDS.Tables[TableName].Columns.Contains(Unique); IncrementNo++)
                    {
                        Unique = ColumnName + "_" + IncrementNo.ToString();
                    }
                    resultDS.Tables[TableName].Columns.Add(Unique);
                }

                //then each line is added as a row to the datatable; fields beyond the header's are dropped
                string Row;
                while ((Row = SR.ReadLine()) != null)
                {
                    if (Row.Length > 0)
                    {
                        string[] Fields = SplitFields(Row, delimiter);
                        // A row longer than the header is cut to the column count, so x,y,z,w
                        // under three columns loses w. A shorter row is added as it is, and its
                        // missing columns keep their default.
                        Array.Resize(ref Fields, Math.Min(Fields.Length, resultDS.Tables[TableName].Columns.Count));
                        resultDS.Tables[TableName].Rows.Add(Fields);
                    }
                }
            }
            return resultDS.Tables[TableName];
        }

        /// <summary>
        /// Gives one row per header field with only Field Name set; unlike Convert, it neither
        /// strips nor renames the names.
        /// </summary>
        public DataTable GetFieldNames(string File, string TableName, string delimiter)
        {
            DataSet resultDS = new DataSet();
            resultDS.Tables.Add(TableName);
            resultDS.Tables[TableName].Columns.Add("Field Name");
            resultDS.Tables[TableName].Columns.Add("Data Type");
            using (StreamReader SR = new StreamReader(File))
            {
                foreach (string Field in SplitFields(SR.ReadLine() ?? "", delimiter))
                {
                    resultDS.Tables[TableName].Rows.Add(new object[] { Field });
                }
            }
            return resultDS.Tables[TableName];
        }

        /// <summary>
        /// Returns the fields of one comma-separated line joined by tabs, quotes removed.
        /// </summary>
        public string ProcessCSV_String(string line)
        {
            // For example, a,"b,c",d becomes a, b,c and d joined by tabs.
            return String.Join("\t", SplitFields(line, ","));
        }

        /// <summary>
        /// Any character of delimiter splits fields. A quote anywhere outside quotes opens quoting,
        /// so ab"c,d"e is the single field abc,de, and an unclosed quote takes the rest of the
        /// line. At least one field always comes back: "" gives one empty field, and "a," gives a
        /// and an empty field.
        /// </summary>
        private static string[] SplitFields(string line, string delimiter)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (delimiter.IndexOf(c) >= 0)
                {
                    fields.Add(field.ToString());
                    field.Length = 0;
                }
                else if (c != '\r')
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }
}
