/*
 * Runs the program's entry point twice against a fresh copy of prlist_all.dbf in a new temporary
 * working directory. It then reads the table back and checks that exactly one live row remains,
 * with the expected schema, title prefix and format values.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Xunit;

namespace OleDbTest.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void TwoRunsLeaveOneLiveTestRow()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            Directory.CreateDirectory("Data");
            File.Copy(AppContext.BaseDirectory + "Data/prlist_all.dbf", "Data/prlist_all.dbf");
            for (int run = 0; run < 2; run++)
            {
                // The stubs file has no overview because its first line of code has no number.
                typeof(OleDbConnection).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }

            DataTable tab = new DataTable();
            using (OleDbDataAdapter adap = new OleDbDataAdapter("select * from prlist_all.dbf", new OleDbConnection(@"Data Source=Data\prlist_all.dbf")))
            {
                adap.Fill(tab);
            }
            Assert.Equal(1, tab.Rows.Count);
            // DQSCHEMA is read as a fixed-width character field, so the value keeps its trailing
            // padding spaces.
            Assert.Equal("Test_Kunde_0    ", tab.Rows[0]["DQSCHEMA"]);
            Assert.StartsWith("ArtNr;Preis ", (string)tab.Rows[0]["DQTITEL"]);
            Assert.Equal(2m, tab.Rows[0]["DQFORMAT"]);
        }
    }
}
