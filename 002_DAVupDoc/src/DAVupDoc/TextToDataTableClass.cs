/*
 * Reads a delimited text file whose first line names the fields. Convert builds a table of string
 * columns from that header, cleaning and de-duplicating the names, then adds each non-empty later
 * line as a row. GetFieldNames instead lists the header's fields as rows of a two-column table.
 * Each call opens its own reader and keeps no state between calls.
 */
using System;
using System.IO;
using System.Data;

namespace DAVupDoc
{
    public class TextToDataTableClass
    {
        public TextToDataTableClass()
        {
        }

        public DataTable Convert(string File, string TableName, string delimiter)
        {
            DataSet resultDS = new DataSet();
            StreamReader SR = new StreamReader(File);
            //first line read for table structure
            string[] TableFields = (SR.ReadLine() ?? "").Split(delimiter.ToCharArray());

            // TableFields was split on every character of delimiter, e.g. ",;" splits at both
            // commas and semicolons. An empty file gives a single empty field.
            resultDS.Tables.Add(TableName);

            foreach (string Field in TableFields)
            {
                bool ColumnCreated = false;
                string Increment = "";
                int IncrementNo = 0;

                // Example: the header Id,Id,Id yields Id, Id_1 and Id_2, since the third field
                // tries Id and then Id_1 before Id_2 is free. The characters #, ' and & are
                // stripped after the suffix is added.
                while (!ColumnCreated)
                {
                    string ColumnName = Field + Increment;
                    ColumnName = ColumnName.Replace("#", "");
                    ColumnName = ColumnName.Replace("'", "");
                    ColumnName = ColumnName.Replace("&", "");

                    if (!resultDS.Tables[TableName].Columns.Contains(ColumnName))
                    {
                        resultDS.Tables[TableName].Columns.Add(ColumnName);
                        ColumnCreated = true;
                    }
                    else
                    {
                        IncrementNo += 1;
                        Increment = "_" + IncrementNo.ToString();
                    }
                }
            }

            //then each line is added as a row to the datatable; fields beyond the header's are dropped
            string[] Rows = SR.ReadToEnd().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            SR.Close();
            foreach (string Row in Rows)
            {
                string[] Fields = Row.Split(delimiter.ToCharArray());
                // Rows.Add throws when given more values than there are columns, so extra fields
                // are cut off. A short line such as "a" in a 3-column table leaves the other two
                // cells DBNull.
                Array.Resize(ref Fields, Math.Min(Fields.Length, resultDS.Tables[TableName].Columns.Count));
                resultDS.Tables[TableName].Rows.Add(Fields);
            }

           return resultDS.Tables[TableName];
        }

        public DataTable GetFieldNames(string File, string TableName, string delimiter)
        {
            DataSet resultDS = new DataSet();
            StreamReader SR = new StreamReader(File);
            //first line read for table structure

            string[] TableFields = (SR.ReadLine() ?? "").Split(delimiter.ToCharArray());
            SR.Close();

            resultDS.Tables.Add(TableName);
            resultDS.Tables[TableName].Columns.Add("Field Name");
            resultDS.Tables[TableName].Columns.Add("Data Type");
            
            foreach (string Field in TableFields)
            {
                // Field no longer holds a delimiter after the split above, so this yields one
                // value. Each row gets a Field Name and no Data Type.
                string[] Fields = Field.Split(delimiter.ToCharArray());
                resultDS.Tables[TableName].Rows.Add(Fields);
            }

            return resultDS.Tables[TableName];
        }
    }
}
