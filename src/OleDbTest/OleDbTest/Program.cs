/*
 * Replaces the contents of the Visual FoxPro table prlist_all.dbf with a single fixed record. The
 * program reads every existing row into a DataTable, marks each one deleted, adds one row built
 * from a hard-coded value list, and sends all of these changes in one DataAdapter Update call.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace OleDbTest
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Values are matched to the table's columns by position, so their order and types must
            // follow the column order that Fill produces; ItemArray throws if there are more
            // values than columns. Many strings are space-padded to fixed widths.
            object[] values = {

"Test_Kunde_0    "
,"I",
1,
0,
2,
"test_Kunde_0.csv                                                                                                                                                                              "
,"                                                                                                                                                                                                        "
,"                                                                                                    "
,"                    "
,"                    "
,"                                                                                                                                                                                                        "
,0.0,
"          "
,"                                                                                                                                                                                                        "
,0,
1,
0,
"      "
,0.0,
""
,"                                                                                                                                                                                                                                                              "
,0,
"                                                                                                                                                                                                                                                              "
,1,
0,
""
,"{aranummer};{vkpreis}                                                                                                                                                                                                                                         "
,"ArtNr;Preis                                                                                                                                                                                                                                                   "
,0,
0,
"                                                  "
,"                    "
,0,
0,
"c:\\temp                                                                                                                                                                                  "
,0,
"          "
,"   "
,0,
0,
"                                                                                                                                                               "
,0,
0,
"                                                                                                                                                                                                                                                              "
};
            // The Data Source path is relative, so it is resolved against the process's current
            // directory and not the executable's folder.
            string connectionString = @"Provider=vfpoledb;Data Source=.\Data\prlist_all.dbf;Collating Sequence = machine;";
             using (OleDbConnection conn = new OleDbConnection(connectionString))
             {
                 // The connection is opened here, so Fill and Update use it as it is and leave it
                 // open until the using block disposes it.
                 conn.Open();
                 string select = @"select * from prlist_all.dbf";

                 using (OleDbDataAdapter adap = new OleDbDataAdapter(select, conn))
                 {
                     // The builder derives the INSERT statement from the schema of the select
                     // query and the table's columns, so no SQL for it is written by hand.
                     OleDbCommandBuilder  builder = new OleDbCommandBuilder(adap);
                     adap.InsertCommand = builder.GetInsertCommand();

                    // The DELETE is written by hand and matches on DQSCHEMA alone, so one deleted
                    // DataRow removes every record in the file that has the same DQSCHEMA value.
                    adap.DeleteCommand = new OleDbCommand(@"delete from prlist_all.dbf where DQSCHEMA = ?", conn);
                    adap.DeleteCommand.Parameters.Add(new OleDbParameter("DQSCHEMA", String.Empty) { DbType = DbType.String, SourceColumn = "DQSCHEMA", ParameterName = "DQSCHEMA" });

                    DataTable tab = new DataTable();


                     adap.Fill(tab);

                    // Rows loaded by Fill are Unchanged, so Delete only marks them as Deleted and
                    // leaves them in the collection; Count stays the same and the index loop
                    // reaches every row.
                    for (int i = 0; i < tab.Rows.Count; i++)
                    {
                        tab.Rows[i].Delete();
                    }


                    DataRow ins = tab.NewRow();
                    ins.ItemArray = values;
                    tab.Rows.Add(ins);
                    Console.WriteLine("Starte Update");
                    // Update runs the DELETE command for each row marked Deleted and the INSERT
                    // command for the one Added row.
                    adap.Update(tab);
                     Console.WriteLine("ende Update");
                     }
             }
        }
    }
}
