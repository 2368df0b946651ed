// Stand-in for System.Data.OleDb with the vfpoledb provider (Windows only), working on the DBF file itself.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly string Folder;

        public OleDbConnection(string connectionString)
        {
            Folder = Path.GetDirectoryName(Regex.Match(connectionString, "(?i)Data Source=([^;]*)").Groups[1].Value.Replace('\\', '/'));
        }

        /// <summary>
        /// This does nothing in the stub, unlike OleDbConnection.Open, which opens a provider
        /// connection; the commands here read and write the DBF file directly.
        /// </summary>
        public void Open()
        {
        }

        public void Dispose()
        {
        }
    }

    public class OleDbParameter
    {
        public string ParameterName, SourceColumn;
        public DbType DbType;
        internal object Value;

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }
    }

    public class OleDbCommand
    {
        public readonly List<OleDbParameter> Parameters = new List<OleDbParameter>();
        internal readonly string CommandText;
        internal readonly OleDbConnection Connection;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        /// <summary>
        /// The real command hands any SQL to the provider and returns the number of affected rows.
        /// This stub handles only two cases: a delete statement marks as deleted the records whose
        /// named column matches the first parameter, and anything else appends one record.
        /// </summary>
        internal void ExecuteNonQuery()
        {
            DbfTable table = new DbfTable(this);
            byte[] bytes = table.Bytes;
            Match delete = Regex.Match(CommandText, @"(?i)^delete .+ where\s+(\w+)");
            if (delete.Success)
            {
                DbfField field = table.Fields.First(f => f.Name == delete.Groups[1].Value);
                string key = field.Format(Parameters[0].Value);
                foreach (int record in table.LiveRecords.Where(r => table.Text(r, field) == key))
                {
                    bytes[record] = (byte)'*';
                }
            }
            else
            {
                string text = " " + string.Concat(table.Fields.Select((f, i) => f.Format(Parameters[i].Value)));
                bytes = bytes[..table.End].Concat(Encoding.Latin1.GetBytes(text)).Append((byte)0x1A).ToArray();
                BitConverter.GetBytes(table.Count + 1).CopyTo(bytes, 4);
            }
            File.WriteAllBytes(table.Path, bytes);
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        internal readonly OleDbCommand SelectCommand;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, connection);
        }

        public OleDbCommand InsertCommand, DeleteCommand;

        public void Fill(DataTable dataTable)
        {
            DbfTable table = new DbfTable(SelectCommand);
            dataTable.Columns.AddRange(table.Fields.Select(f => new DataColumn(f.Name, f.Type == 'N' ? typeof(decimal) : typeof(string))).ToArray());
            foreach (int record in table.LiveRecords)
            {
                dataTable.LoadDataRow(table.Fields.Select(f => f.Type == 'N'
                    ? decimal.Parse(table.Text(record, f), CultureInfo.InvariantCulture)
                    : (object)table.Text(record, f)).ToArray(), true);
            }
        }

        /// <summary>
        /// Rows in the Modified state are skipped here and never written, unlike the real adapter,
        /// which sends them through UpdateCommand. This stub also returns nothing instead of a row
        /// count.
        /// </summary>
        public void Update(DataTable dataTable)
        {
            foreach (DataRow row in dataTable.Select("", "", DataViewRowState.Deleted | DataViewRowState.Added))
            {
                bool deleted = row.RowState == DataRowState.Deleted;
                OleDbCommand command = deleted ? DeleteCommand : InsertCommand;
                foreach (OleDbParameter parameter in command.Parameters)
                {
                    parameter.Value = row[parameter.SourceColumn, deleted ? DataRowVersion.Original : DataRowVersion.Current];
                }
                command.ExecuteNonQuery();
            }
            dataTable.AcceptChanges();
        }

        public void Dispose()
        {
        }
    }

    public class OleDbCommandBuilder
    {
        private readonly OleDbDataAdapter adapter;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            this.adapter = adapter;
        }

        public OleDbCommand GetInsertCommand()
        {
            DbfTable table = new DbfTable(adapter.SelectCommand);
            OleDbCommand command = new OleDbCommand("insert into " + table.Name, adapter.SelectCommand.Connection);
            command.Parameters.AddRange(table.Fields.Select(f => new OleDbParameter(f.Name, null) { SourceColumn = f.Name }));
            return command;
        }
    }

    internal record DbfField(string Name, char Type, int Offset, int Length, int Decimals)
    {
        internal string Format(object value)
        {
            return Type == 'N'
                ? Convert.ToDecimal(value).ToString("F" + Decimals, CultureInfo.InvariantCulture).PadLeft(Length)
                : Convert.ToString(value).PadRight(Length)[..Length];
        }
    }

    internal class DbfTable
    {
        internal string Name, Path;
        internal byte[] Bytes;
        internal int Count, End;
        internal List<DbfField> Fields = new List<DbfField>();
        internal List<int> LiveRecords;

        internal DbfTable(OleDbCommand command)
        {
            Name = Regex.Match(command.CommandText, @"(?i)(?:from|into)\s+(\S+)").Groups[1].Value;
            Path = System.IO.Path.Combine(command.Connection.Folder, Name);
            Bytes = File.ReadAllBytes(Path);
            Count = BitConverter.ToInt32(Bytes, 4);
            int header = BitConverter.ToUInt16(Bytes, 8), length = BitConverter.ToUInt16(Bytes, 10);
            End = header + Count * length;
            LiveRecords = Enumerable.Range(0, Count).Select(r => header + r * length).Where(r => Bytes[r] != '*').ToList();
            for (int at = 32, offset = 1; Bytes[at] != 0x0D; offset += Bytes[at + 16], at += 32)
            {
                string name = Encoding.Latin1.GetString(Bytes, at, 11).TrimEnd('\0');
                Fields.Add(new DbfField(name, (char)Bytes[at + 11], offset, Bytes[at + 16], Bytes[at + 17]));
            }
        }

        internal string Text(int record, DbfField field)
        {
            return Encoding.Latin1.GetString(Bytes, record + field.Offset, field.Length);
        }
    }
}
