// Stands in for SQL Server, for the tests and the example only: a small server that speaks the
// TDS 7.4 protocol on 127.0.0.1 and does the work in one SQLite database for its run, shared by all
// its connections. Usage: SqlServer PORT SCRIPT...
// Scripts are batches separated by lines GO. A CREATE PROCEDURE batch is kept by name; any other
// batch runs in SQLite as written. Beside plain SQL, a procedure may hold only SET NOCOUNT ON; and
// IF NOT EXISTS (SELECT ...) THROW number, 'message', state;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

// Runs the scripts into a SQLite file named after the process and keeps each procedure's parameter
// names and body in memory. It then accepts loopback clients, each on a background thread with its
// own Session and SQLite connection, which answers one TDS message at a time from a buffered
// reply.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var connectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), $"sqlserver-standin-{Environment.ProcessId}.db");
var procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
using (var db = new SqliteConnection(connectionString))
{
    db.Open();
    new SqliteCommand("PRAGMA journal_mode=WAL", db).ExecuteNonQuery();
    foreach (var script in args.Skip(1))
    {
        foreach (var batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            var create = Regex.Match(batch, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\S+)(.*?)\bAS\s+BEGIN\b(.*)\bEND\s*;?\s*$",
                                     RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (create.Success)
                procedures[create.Groups[1].Value] = new Procedure(
                    Regex.Matches(create.Groups[2].Value, @"@\w+").Select(m => m.Value).ToList(), create.Groups[3].Value);
            else if (batch.Trim().Length > 0)
                new SqliteCommand(batch, db).ExecuteNonQuery();
        }
    }
}
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
while (true)
{
    var session = new Session(listener.AcceptTcpClient(), connectionString, procedures);
    new Thread(session.Serve) { IsBackground = true }.Start();
}

record Procedure(List<string> Parameters, string Body);

record Parameter(string Name, object Value, bool Default);

class SqlError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

class Session(TcpClient client, string connectionString, Dictionary<string, Procedure> procedures)
{
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly Encoding VarChar = Encoding.GetEncoding(1252);
    static long _transactionIds;
    readonly NetworkStream _net = client.GetStream();
    readonly SqliteConnection _db = new(connectionString);
    readonly BinaryWriter _reply = new(new MemoryStream(), Encoding.Unicode);
    SqliteTransaction _transaction;
    long _transactionId;

    public void Serve()
    {
        using (client)
        using (_db)
        {
            _db.Open();
            try
            {
                while (true) Handle();
            }
            catch (Exception e) when (e is IOException or EndOfStreamException)
            {
            }
        }
    }

    // Reads one client message, which may span several packets, and answers it.
    void Handle()
    {
        var header = new byte[8];
        var message = new MemoryStream();
        _net.ReadExactly(header);
        byte type = header[0];
        // A reset-connection flag only rolls back an open transaction here; SQL Server also resets
        // the rest of the session state.
        if ((header[1] & 0x08) != 0) EndTransaction(false);
        while (true)
        {
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            _net.ReadExactly(body);
            message.Write(body);
            if ((header[1] & 0x01) != 0) break;
            _net.ReadExactly(header);
        }
        message.Position = 0;
        var r = new BinaryReader(message, Encoding.Unicode);
        bool rpc = type == 3;
        try
        {
            switch (type)
            {
                case 0x12: // prelogin: version, no encryption, no MARS
                    _reply.Write(new byte[] { 0, 0, 16, 0, 6, 1, 0, 22, 0, 1, 4, 0, 23, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2, 0 });
                    break;
                case 0x10: // login: any credentials
                    Token(0xAD, w =>
                    {
                        w.Write((byte)1);
                        w.Write(new byte[] { 0x74, 0, 0, 4 });
                        BVarChar(w, "SQL Server stand-in");
                        w.Write(new byte[] { 16, 0, 0, 0 });
                    });
                    Token(0xE3, w =>
                    {
                        w.Write((byte)7);
                        w.Write((byte)Collation.Length);
                        w.Write(Collation);
                        w.Write((byte)0);
                    });
                    Done(0xFD, 0, 0);
                    break;
                case 1: // SQL batch
                    SkipHeaders(r);
                    Finish(0xFD, Query(Encoding.Unicode.GetString(r.ReadBytes((int)(message.Length - message.Position))), []));
                    break;
                case 3:
                    SkipHeaders(r);
                    Rpc(r);
                    break;
                case 14:
                    SkipHeaders(r);
                    // Only the request type is read, so the isolation level of a begin request is
                    // ignored, unlike SQL Server, which applies the level asked for.
                    Transaction(r.ReadUInt16());
                    break;
            }
        }
        catch (Exception e) when (e is not IOException)
        {
            Token(0xAA, w =>
            {
                // SQLite failures carry SQLite's result codes and other exceptions the number
                // 50000, all at severity 16, where SQL Server sends its own numbers and
                // severities.
                w.Write(e is SqlError error ? error.Number : e is SqliteException sqlite ? sqlite.SqliteErrorCode : 50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)e.Message.Length);
                w.Write(e.Message.ToCharArray());
                BVarChar(w, "standin");
                BVarChar(w, "");
                w.Write(1);
            });
            Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
        }
        Send();
    }

    static void SkipHeaders(BinaryReader r) => r.ReadBytes(r.ReadInt32() - 4);

    void Rpc(BinaryReader r)
    {
        int nameLength = r.ReadUInt16();
        string name = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : new string(r.ReadChars(nameLength));
        r.ReadUInt16();
        var parameters = new List<Parameter>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string parameterName = new(r.ReadChars(r.ReadByte()));
            bool isDefault = (r.ReadByte() & 0x02) != 0;
            parameters.Add(new Parameter(parameterName, ReadValue(r), isDefault));
        }
        if (name == "#10") // sp_executesql: the statement, its declarations, then the parameters
        {
            Finish(0xFE, Query((string)parameters[0].Value, parameters.Skip(2).ToList()));
            return;
        }
        if (!procedures.TryGetValue(name, out var procedure))
            throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        // Only the @names of the declaration are kept, so a parameter declared with a default must
        // still be sent; SQL Server lets a caller omit it.
        foreach (var declared in procedure.Parameters)
        {
            if (!parameters.Any(p => !p.Default && string.Equals(p.Name, declared, StringComparison.OrdinalIgnoreCase)))
                throw new SqlError(201, $"Procedure or function '{name}' expects parameter '{declared}', which was not supplied.");
        }
        bool noCount = false;
        int count = -1;
        foreach (var text in Regex.Split(procedure.Body, ";(?=(?:[^']*'[^']*')*[^']*$)").Select(s => s.Trim()).Where(s => s.Length > 0))
        {
            var check = Regex.Match(text, @"^IF\s+NOT\s+EXISTS\s*(\(.*\))\s*THROW\s+(\d+)\s*,\s*'((?:[^']|'')*)'\s*,\s*\d+$",
                                    RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (Regex.IsMatch(text, @"^SET\s+NOCOUNT\s+ON$", RegexOptions.IgnoreCase))
                noCount = true;
            else if (!check.Success)
                count = Query(text, parameters) is var changed && changed >= 0 ? Math.Max(count, 0) + changed : count;
            else if (Convert.ToInt64(Command("SELECT EXISTS " + check.Groups[1].Value, parameters).ExecuteScalar()) == 0)
                throw new SqlError(int.Parse(check.Groups[2].Value), check.Groups[3].Value.Replace("''", "'"));
        }
        Finish(0xFE, noCount ? -1 : count);
    }

    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        int length;
        switch (type)
        {
            case 0x26: // int
                r.ReadByte();
                length = r.ReadByte();
                return length == 0 ? null : length == 4 ? r.ReadInt32() : length == 8 ? r.ReadInt64() : length == 2 ? r.ReadInt16() : r.ReadByte();
            case 0x28: // date
                if (r.ReadByte() == 0) return null;
                var days = r.ReadBytes(3);
                return DateTime.MinValue.AddDays(days[0] | days[1] << 8 | days[2] << 16).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            case 0xA7: // varchar
            case 0xAF: // char
            case 0xE7: // nvarchar
                int maxLength = r.ReadUInt16();
                r.ReadBytes(Collation.Length);
                var bytes = new MemoryStream();
                if (maxLength == 0xFFFF) // sent in chunks
                {
                    if (r.ReadUInt64() == ulong.MaxValue) return null;
                    while ((length = r.ReadInt32()) != 0) bytes.Write(r.ReadBytes(length));
                }
                else if ((length = r.ReadUInt16()) == 0xFFFF) return null;
                else bytes.Write(r.ReadBytes(length));
                return (type == 0xE7 ? Encoding.Unicode : VarChar).GetString(bytes.ToArray());
            default:
                // Parameters of other types, such as bit or decimal, are refused here, while SQL
                // Server accepts them.
                throw new NotSupportedException($"The stand-in takes no parameter of TDS type 0x{type:X2}.");
        }
    }

    SqliteCommand Command(string text, List<Parameter> parameters)
    {
        var command = new SqliteCommand(text, _db, _transaction);
        foreach (var p in parameters) command.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
        return command;
    }

    // Runs the text in SQLite and writes each result set; returns the rows changed, -1 for none.
    int Query(string text, List<Parameter> parameters)
    {
        using var reader = Command(text, parameters).ExecuteReader();
        do
        {
            if (reader.FieldCount == 0) continue;
            var kinds = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetDataTypeName(i).ToUpperInvariant()).ToArray();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                rows.Add(new object[reader.FieldCount]);
                reader.GetValues(rows[^1]);
            }
            var w = _reply;
            w.Write((byte)0x81);
            w.Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                kinds[i] = kinds[i] == "DATE" ? "D"
                    : kinds[i] == "BIGINT" || rows.Any(row => row[i] is long l && l != (int)l) ? "L"
                    : kinds[i].Contains("INT") || rows.Any(row => row[i] is long) ? "I"
                    : kinds[i] is "REAL" or "FLOAT" || rows.Any(row => row[i] is double) ? "F" : "S";
                w.Write(0);
                w.Write((ushort)1); // nullable
                // Columns are described only as int, bigint, float, date or nvarchar(4000); SQL
                // Server reports each column's real type, so a varchar column arrives here as
                // nvarchar.
                w.Write(kinds[i] switch { "D" => new byte[] { 0x28 }, "L" => [0x26, 8], "I" => [0x26, 4], "F" => [0x6D, 8], _ => [0xE7, 0x40, 0x1F, .. Collation] });
                BVarChar(w, reader.GetName(i));
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    var value = row[i];
                    if (value is DBNull) w.Write(kinds[i] == "S" ? new byte[] { 0xFF, 0xFF } : [0]);
                    else if (kinds[i] == "D")
                    {
                        int days = (DateTime.Parse((string)value, CultureInfo.InvariantCulture).Date - DateTime.MinValue).Days;
                        w.Write(new byte[] { 3, (byte)days, (byte)(days >> 8), (byte)(days >> 16) });
                    }
                    else if (kinds[i] == "L") { w.Write((byte)8); w.Write(Convert.ToInt64(value)); }
                    else if (kinds[i] == "I") { w.Write((byte)4); w.Write(Convert.ToInt32(value)); }
                    else if (kinds[i] == "F") { w.Write((byte)8); w.Write(Convert.ToDouble(value)); }
                    else
                    {
                        var chars = Convert.ToString(value, CultureInfo.InvariantCulture);
                        w.Write((ushort)(chars.Length * 2));
                        w.Write(chars.ToCharArray());
                    }
                }
            }
            Done(0xFD, 0x11, rows.Count, 0xC1);
        }
        while (reader.NextResult());
        return reader.RecordsAffected;
    }

    void Transaction(ushort request)
    {
        if (request == 5) // begin
        {
            _transaction = _db.BeginTransaction();
            _transactionId = Interlocked.Increment(ref _transactionIds);
        }
        Token(0xE3, w =>
        {
            w.Write(request == 5 ? (byte)8 : request == 7 ? (byte)9 : (byte)10);
            if (request != 5) w.Write((byte)0);
            w.Write((byte)8);
            w.Write(_transactionId);
            if (request == 5) w.Write((byte)0);
        });
        if (request != 5) EndTransaction(request == 7);
        Done(0xFD, 0, 0);
    }

    void EndTransaction(bool commit)
    {
        if (commit) _transaction.Commit();
        else _transaction?.Rollback();
        _transaction = null;
    }

    void Finish(byte token, int count) => Done(token, count >= 0 ? (ushort)0x10 : (ushort)0, Math.Max(count, 0));

    void Done(byte token, ushort status, long count, ushort command = 0)
    {
        var w = _reply;
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    void Token(byte token, Action<BinaryWriter> body)
    {
        var content = new MemoryStream();
        body(new BinaryWriter(content, Encoding.Unicode));
        var w = _reply;
        w.Write(token);
        w.Write((ushort)content.Length);
        w.Write(content.ToArray());
    }

    static void BVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(text.ToCharArray());
    }

    // Sends the reply in packets of type 4, the last one marked end of message.
    void Send()
    {
        var reply = (MemoryStream)_reply.BaseStream;
        var bytes = reply.ToArray();
        reply.SetLength(0);
        int offset = 0;
        do
        {
            int length = Math.Min(bytes.Length - offset, 32000);
            bool last = offset + length == bytes.Length;
            _net.Write([4, last ? (byte)1 : (byte)0, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0]);
            _net.Write(bytes, offset, length);
            offset += length;
        }
        while (offset < bytes.Length);
    }
}
