// Stand-in for Microsoft SQL Server, which can't run here: no part of the library.
// It listens on 127.0.0.1 (port SQLSERVER_PORT, 1433 unless set), speaks as much TDS 7.4 as the
// SqlClient that Mono ships needs for TDSV2.Common.DBTransfer, and hands every statement to
// MariaDB (MARIADB_HOST and MARIADB_PORT, 127.0.0.1:3306 unless set) through MySqlConnector.
// Each login opens a MariaDB connection with the login's user, password and database; every
// result comes from MariaDB. SQL is not translated: what is sent must be MariaDB's dialect.
using System.Data;
using System.Data.Common;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn;

static class Program
{
    static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : fallback;

    static async Task Main()
    {
        int port = int.Parse(Setting("SQLSERVER_PORT", "1433"));
        string mariaDb = Setting("MARIADB_HOST", "127.0.0.1");
        int mariaDbPort = int.Parse(Setting("MARIADB_PORT", "3306"));
        // Listens on the loopback address only, whereas SQL Server can take connections from other
        // hosts.
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, over MariaDB at {mariaDb}:{mariaDbPort}");
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => new Session(client, mariaDb, mariaDbPort).Run());
        }
    }
}

/// <summary>One client connection: one TDS session over one MariaDB connection.</summary>
sealed class Session
{
    const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    const int SelectCommand = 0xC1, InsertCommand = 0xC3;
    const int PacketSize = 4096;

    readonly TcpClient _client;
    readonly NetworkStream _stream;
    readonly string _mariaDb;
    readonly int _mariaDbPort;
    MySqlConnection _db;
    MySqlTransaction _transaction;
    long _transactionId;
    byte _packetId;

    public Session(TcpClient client, string mariaDb, int mariaDbPort)
    {
        _client = client;
        _stream = client.GetStream();
        _mariaDb = mariaDb;
        _mariaDbPort = mariaDbPort;
    }

    public void Run()
    {
        try
        {
            for (byte[] message = ReadMessage(out byte type, out bool reset); message != null; message = ReadMessage(out type, out reset))
            {
                if (reset && _transaction != null)
                {
                    // a pooled connection is reset before reuse: SQL Server rolls back what is open
                    _transaction.Rollback();
                    _transaction = null;
                }
                TdsWriter response = new TdsWriter();
                bool keepOpen = true;
                switch (type)
                {
                    case PreLogin:
                        AnswerPreLogin(response);
                        break;
                    case Login7:
                        keepOpen = Login(new TdsReader(message), response);
                        break;
                    case SqlBatch:
                        TdsReader batch = new TdsReader(message);
                        batch.SkipAllHeaders();
                        Execute(batch.Chars((message.Length - batch.Position) / 2), CommandType.Text, new List<Parameter>(), response, false);
                        break;
                    case Rpc:
                        CallRpc(new TdsReader(message), response);
                        break;
                    case TransactionManager:
                        ManageTransaction(new TdsReader(message), response);
                        break;
                    // Only acknowledged: requests are handled one at a time, so nothing is still
                    // running to be cancelled, whereas SQL Server stops the request in progress.
                    case Attention:
                        response.Done(Done, DoneAttention, 0, 0);
                        break;
                    default:
                        response.Error(40000, 16, $"The stand-in does not handle TDS packets of type 0x{type:X2}.");
                        response.Done(Done, DoneError, 0, 0);
                        break;
                }
                Send(response.ToArray());
                if (!keepOpen)
                {
                    break;
                }
            }
        }
        catch (IOException)
        {
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
        finally
        {
            _db?.Dispose();
            _client.Close();
        }
    }

    byte[] ReadMessage(out byte type, out bool reset)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        reset = false;
        while (true)
        {
            if (!ReadExactly(header))
            {
                return null;
            }
            type = header[0];
            reset |= (header[1] & 0x08) != 0;
            byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExactly(payload))
            {
                return null;
            }
            message.Write(payload);
            if ((header[1] & 0x01) != 0)
            {
                return message.ToArray();
            }
        }
    }

    bool ReadExactly(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
        {
            if ((n = _stream.Read(buffer, read, buffer.Length - read)) == 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>Sends a response as tabular result packets of at most PacketSize bytes.</summary>
    void Send(byte[] data)
    {
        int offset = 0;
        do
        {
            int length = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + length == data.Length;
            byte[] packet = new byte[8 + length];
            packet[0] = 0x04;
            packet[1] = last ? (byte)0x01 : (byte)0x00;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = ++_packetId;
            Array.Copy(data, offset, packet, 8, length);
            _stream.Write(packet);
            offset += length;
        }
        while (offset < data.Length);
    }

    /// <summary>VERSION, ENCRYPTION not supported, INSTOPT, THREADID and MARS off.</summary>
    static void AnswerPreLogin(TdsWriter w)
    {
        byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Bytes(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
            offset += options[i].Length;
        }
        w.U8(0xFF);
        foreach (byte[] option in options)
        {
            w.Bytes(option);
        }
    }

    bool Login(TdsReader login, TdsWriter w)
    {
        string Field(int at, bool password = false)
        {
            login.Position = at;
            int offset = login.U16(), length = login.U16();
            login.Position = offset;
            byte[] bytes = login.Bytes(length * 2);
            if (password)
            {
                // the wire encoding of LOGIN7's password: each byte XOR 0xA5, nibbles swapped
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            }
            return Encoding.Unicode.GetString(bytes);
        }
        // Only the user, password and database of the LOGIN7 message are read, and MariaDB checks
        // them rather than SQL Server logins; no language or packet size ENVCHANGE follows, as SQL
        // Server would send.
        string user = Field(40), password = Field(44, true), database = Field(68);
        MySqlConnectionStringBuilder settings = new MySqlConnectionStringBuilder
        {
            Server = _mariaDb,
            Port = (uint)_mariaDbPort,
            UserID = user,
            Password = password,
            Database = database,
            AllowUserVariables = true,
            IgnoreCommandTransaction = true,
            ConvertZeroDateTime = true
        };
        try
        {
            _db = new MySqlConnection(settings.ConnectionString);
            _db.Open();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"login of '{user}' refused: {ex.Message}");
            // Whatever MariaDB's reason, the client sees SQL Server's generic login failure.
            w.Error(18456, 14, $"Login failed for user '{user}'.");
            w.Done(Done, DoneError, 0, 0);
            return false;
        }
        w.EnvChange(1, Encoding.Unicode.GetBytes(_db.Database), Array.Empty<byte>());
        w.EnvChange(7, Tds.Collation, Array.Empty<byte>());
        w.Token(0xAD, t =>
        {
            t.U8(1);
            t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            t.BVarChar("Microsoft SQL Server");
            t.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        });
        w.Done(Done, 0, 0, 0);
        return true;
    }

    sealed class Parameter
    {
        public string Name;
        public bool IsOutput;
        public TypeInfo Type;
        public object Value;
        public int Ordinal;
    }

    /// <summary>sp_executesql (procedure id 10) or a stored procedure called by name.</summary>
    void CallRpc(TdsReader r, TdsWriter w)
    {
        r.SkipAllHeaders();
        int nameLength = r.U16();
        string procedure = nameLength == 0xFFFF ? null : r.Chars(nameLength);
        int procedureId = procedure == null ? r.U16() : 0;
        r.U16();
        List<Parameter> parameters = new List<Parameter>();
        while (!r.AtEnd && r.U8() is byte length)
        {
            Parameter p = new Parameter { Name = r.Chars(length), Ordinal = parameters.Count };
            p.IsOutput = (r.U8() & 0x01) != 0;
            p.Type = r.ReadTypeInfo();
            p.Value = r.ReadValue(p.Type);
            parameters.Add(p);
        }
        if (procedure == null && procedureId != 10)
        {
            w.Error(40000, 16, $"The stand-in does not handle procedure id {procedureId}.");
            w.Done(DoneProc, DoneError, 0, 0);
            return;
        }
        // The second sp_executesql parameter, the declarations of the others, is skipped: the
        // remaining values bind to MariaDB by name, with no check against those declarations.
        bool succeeded = procedure == null
            ? Execute((string)parameters[0].Value, CommandType.Text, parameters.Skip(2).ToList(), w, true)
            : Execute(procedure, CommandType.StoredProcedure, parameters, w, true);
        if (succeeded)
        {
            // MariaDB procedures have no return value; SQL Server returns 0 for one without RETURN
            w.U8(0x79);
            w.I32(0);
            foreach (Parameter p in parameters.Where(p => p.IsOutput))
            {
                w.U8(0xAC);
                w.U16(p.Ordinal);
                w.BVarChar(p.Name);
                w.U8(0x01);
                w.U32(0);
                w.U16(0x0001);
                w.TypeInfo(p.Type);
                w.Value(p.Type, p.Value);
            }
        }
        w.Done(DoneProc, succeeded ? 0 : DoneError, 0, 0);
    }

    /// <summary>
    /// Runs a statement or a procedure on MariaDB and writes its result sets and its row count.
    /// A MariaDB error becomes an ERROR token. Output parameters get their values.
    /// </summary>
    bool Execute(string text, CommandType commandType, List<Parameter> parameters, TdsWriter w, bool inProcedure)
    {
        byte done = inProcedure ? DoneInProc : Done;
        try
        {
            using MySqlCommand command = new MySqlCommand(text, _db, _transaction) { CommandType = commandType };
            foreach (Parameter p in parameters)
            {
                command.Parameters.AddWithValue(p.Name, p.Value).Direction = p.IsOutput ? ParameterDirection.Output : ParameterDirection.Input;
            }
            int affected;
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        WriteResultSet(reader, w, done);
                    }
                }
                while (reader.NextResult());
                affected = reader.RecordsAffected;
            }
            foreach (Parameter p in parameters.Where(p => p.IsOutput))
            {
                p.Value = command.Parameters[p.Name].Value;
            }
            // One DONE covers the whole text, always marked as an INSERT and carrying the reader's
            // RecordsAffected, whereas SQL Server sends a DONE for each statement with its own
            // command and count.
            w.Done(done, (inProcedure ? DoneMore : 0) | (affected >= 0 ? DoneCount : 0), InsertCommand, Math.Max(affected, 0));
            return true;
        }
        catch (Exception ex) when (ex is MySqlException || ex is InvalidOperationException || ex is InvalidCastException || ex is OverflowException || ex is NotSupportedException)
        {
            // The error number is MariaDB's own, or 50000 for a client-side exception, not the
            // number SQL Server uses for the same failure, and the severity is always 16.
            w.Error(ex is MySqlException my ? my.Number : 50000, 16, ex.Message);
            w.Done(done, (inProcedure ? DoneMore : 0) | DoneError, 0, 0);
            return false;
        }
    }

    static void WriteResultSet(MySqlDataReader reader, TdsWriter w, byte done)
    {
        System.Collections.ObjectModel.ReadOnlyCollection<DbColumn> schema = reader.GetColumnSchema();
        TypeInfo[] types = new TypeInfo[schema.Count];
        w.U8(0x81);
        w.U16(schema.Count);
        for (int i = 0; i < schema.Count; i++)
        {
            types[i] = Tds.TypeOf(schema[i].DataType, (byte)Math.Min(schema[i].NumericScale ?? 0, 38));
            if (schema[i].DataType == typeof(long) && string.IsNullOrEmpty(schema[i].BaseTableName))
            {
                // SQL Server types COUNT and integer literals as int; MariaDB as BIGINT
                types[i].MaxLength = 4;
            }
            // Every column is sent as nullable with user type 0, and strings and decimals take
            // TypeOf's nvarchar(max) and precision 38 whatever the MariaDB column's size, where
            // SQL Server describes each column as declared.
            w.U32(0);
            w.U16(0x0001);
            w.TypeInfo(types[i]);
            w.BVarChar(schema[i].ColumnName);
        }
        long rows = 0;
        while (reader.Read())
        {
            w.U8(0xD1);
            for (int i = 0; i < types.Length; i++)
            {
                w.Value(types[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
            }
            rows++;
        }
        w.Done(done, DoneMore | DoneCount, SelectCommand, rows);
    }

    /// <summary>Begin, commit and rollback of a MariaDB transaction that later statements use.</summary>
    void ManageTransaction(TdsReader r, TdsWriter w)
    {
        r.SkipAllHeaders();
        // Only begin, commit and rollback are served, and the isolation level and transaction name
        // a begin request carries are not read, whereas SQL Server applies them.
        int request = r.U16();
        byte[] descriptor = BitConverter.GetBytes(_transactionId);
        try
        {
            switch (request)
            {
                case 5:
                    _transaction = _db.BeginTransaction();
                    w.EnvChange(8, BitConverter.GetBytes(++_transactionId), Array.Empty<byte>());
                    break;
                case 7:
                case 8:
                    if (request == 7)
                    {
                        _transaction?.Commit();
                    }
                    else
                    {
                        _transaction?.Rollback();
                    }
                    _transaction = null;
                    w.EnvChange((byte)(request == 7 ? 9 : 10), Array.Empty<byte>(), descriptor);
                    break;
                default:
                    throw new NotSupportedException($"The stand-in does not handle transaction manager request {request}.");
            }
            w.Done(Done, 0, 0, 0);
        }
        catch (Exception ex) when (ex is MySqlException || ex is InvalidOperationException || ex is NotSupportedException)
        {
            w.Error(50000, 16, ex.Message);
            w.Done(Done, DoneError, 0, 0);
        }
    }
}
