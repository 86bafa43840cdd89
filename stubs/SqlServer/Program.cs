// Stand-in for SQL Server, which can't be had here. A TDS 7.4 listener on 127.0.0.1 that speaks as much of
// the protocol as Mono's System.Data.SqlClient needs for RunCommandFromDB.RunStoredProcedure: PRELOGIN (no
// encryption), LOGIN7 (any login is taken) and RPC by procedure name with INT, NVARCHAR (also PLP) and NULL
// parameters. Each RPC runs the PostgreSQL function of the same name, with the parameters by name (without
// '@', in lower case as PostgreSQL folds unquoted names) and their values as untyped literals, so that
// PostgreSQL converts them to the function's types as SQL Server would. The rows go back with their
// columns' types; a PostgreSQL error goes back as a TDS ERROR token, so that SqlClient throws.
// Settings (environment): STANDIN_PORT (default 1433) and STANDIN_PG, the Npgsql connection string
// (default Host=127.0.0.1;Port=5433;Username=postgres;Database=sabaddb).
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

int port = int.Parse(Environment.GetEnvironmentVariable("STANDIN_PORT") ?? "1433");
string pg = Environment.GetEnvironmentVariable("STANDIN_PG") ?? "Host=127.0.0.1;Port=5433;Username=postgres;Database=sabaddb";
await using var db = NpgsqlDataSource.Create(pg);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, PostgreSQL: {pg}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, db).RunAsync());
}

/// <summary>One client connection: a request message in, a tabular result message out, until the client closes.</summary>
sealed class TdsSession(TcpClient client, NpgsqlDataSource db)
{
    const int PacketSize = 4096;
    // Collation sent for text: LCID 1033, case insensitive, sort id 52 (SQL_Latin1_General_CP1_CI_AS)
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly NetworkStream stream = client.GetStream();

    public async Task RunAsync()
    {
        using (client)
        {
            try
            {
                while (true)
                {
                    var (type, data) = await ReadMessageAsync();
                    var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    try
                    {
                        switch (type)
                        {
                            case 0x12: PreLogin(reply); break;
                            case 0x10: Login(reply, data); break;
                            case 0x03: await RpcAsync(reply, data); break;
                            default: throw new NotSupportedException($"TDS message type {type} is not supported: only stored procedures run here");
                        }
                    }
                    catch (Exception ex) when (ex is not IOException)
                    {
                        reply.BaseStream.SetLength(0);
                        Error(reply, ex.Message);
                    }
                    await SendAsync(((MemoryStream)reply.BaseStream).ToArray());
                }
            }
            catch (IOException)
            {
                // the client closed the connection
            }
        }
    }

    async Task<(byte Type, byte[] Data)> ReadMessageAsync()
    {
        var data = new MemoryStream();
        var header = new byte[8];
        do
        {
            await stream.ReadExactlyAsync(header);
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            await stream.ReadExactlyAsync(body);
            data.Write(body);
        } while ((header[1] & 0x01) == 0); // end of message
        return (header[0], data.ToArray());
    }

    async Task SendAsync(byte[] data)
    {
        int pos = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - pos);
            var packet = new byte[n + 8];
            packet[0] = 0x04; // tabular result
            packet[1] = (byte)(pos + n == data.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            packet[6] = packetId++;
            Array.Copy(data, pos, packet, 8, n);
            await stream.WriteAsync(packet);
            pos += n;
        } while (pos < data.Length);
    }

    static void PreLogin(BinaryWriter w)
    {
        // options (token, offset and length big endian), then their data: VERSION, ENCRYPTION not supported, INSTOPT, MARS off
        byte[][] options = [[16, 0, 0, 0, 0, 0], [0x02], [0x00], [0x00]];
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Write((byte)i);
            w.Write(BinaryPrimitives.ReverseEndianness((ushort)offset));
            w.Write(BinaryPrimitives.ReverseEndianness((ushort)options[i].Length));
            offset += options[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (var option in options) w.Write(option);
    }

    static void Login(BinaryWriter w, byte[] login)
    {
        string database = Encoding.Unicode.GetString(login, BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(68)), BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(70)) * 2);
        Token(w, 0xAD, b => // LOGINACK: SQL interface, TDS 7.4, program name and version
        {
            b.Write((byte)1);
            b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(b, "Microsoft SQL Server");
            b.Write(new byte[] { 12, 0, 0x07, 0xD0 });
        });
        Token(w, 0xE3, b => { b.Write((byte)1); BVarChar(b, database); BVarChar(b, "master"); });
        Token(w, 0xE3, b => { b.Write((byte)4); BVarChar(b, PacketSize.ToString()); BVarChar(b, PacketSize.ToString()); });
        Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)Collation.Length); b.Write(Collation); b.Write((byte)0); });
        Done(w, 0xFD, 0x0000, 0, 0);
    }

    async Task RpcAsync(BinaryWriter w, byte[] p)
    {
        int pos = BinaryPrimitives.ReadInt32LittleEndian(p); // past ALL_HEADERS
        int nameLength = ReadUInt16(p, ref pos);
        if (nameLength == 0xFFFF) throw new NotSupportedException("procedures by id are not supported");
        string procedure = ReadUnicode(p, ref pos, nameLength);
        pos += 2; // option flags
        var arguments = new List<string>();
        await using var cmd = db.CreateCommand();
        while (pos < p.Length)
        {
            string name = ReadUnicode(p, ref pos, p[pos++]).TrimStart('@').ToLowerInvariant();
            pos++; // status flags
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = ReadValue(p, ref pos) });
            arguments.Add($"{Quote(name)} => ${arguments.Count + 1}");
        }
        cmd.CommandText = $"SELECT * FROM {Quote(procedure.ToLowerInvariant())}({string.Join(", ", arguments)})";

        var rows = new List<object[]>();
        Type[] types;
        string[] names;
        await using (var reader = await cmd.ExecuteReaderAsync())
        {
            // date and time come as DateOnly and TimeOnly: SqlClient's DateTime and TimeSpan
            types = Enumerable.Range(0, reader.FieldCount).Select(reader.GetFieldType)
                .Select(t => t == typeof(DateOnly) ? typeof(DateTime) : t == typeof(TimeOnly) ? typeof(TimeSpan) : t).ToArray();
            names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            while (await reader.ReadAsync())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row.Select(v => v switch { DateOnly d => d.ToDateTime(TimeOnly.MinValue), TimeOnly t => t.ToTimeSpan(), _ => v }).ToArray());
            }
        }
        // decimal columns get the largest scale of their values
        var scales = types.Select((t, i) => rows.Select(r => r[i] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max()).ToArray();
        var typeInfos = types.Select((t, i) => TypeInfo(t, scales[i])).ToArray();

        w.Write((byte)0x81); // COLMETADATA
        w.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            w.Write(0u); // user type
            w.Write((ushort)0x0001); // nullable
            w.Write(typeInfos[i]);
            BVarChar(w, names[i]);
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1); // ROW
            for (int i = 0; i < row.Length; i++) WriteValue(w, typeInfos[i][0] == 0xE7, row[i], scales[i]);
        }
        Done(w, 0xFF, 0x0010, 0xC1, rows.Count); // DONEINPROC with the row count of the SELECT
        w.Write((byte)0x79); // RETURNSTATUS
        w.Write(0);
        Done(w, 0xFE, 0x0000, 0xE0, 0);
    }

    static object ReadValue(byte[] p, ref int pos)
    {
        byte type = p[pos++];
        switch (type)
        {
            case 0x1F: // NULL
                return DBNull.Value;
            case 0x26: // INTN
                {
                    pos++; // maximum length
                    int length = p[pos++];
                    var bytes = p.AsSpan(pos, length);
                    pos += length;
                    return length switch
                    {
                        0 => DBNull.Value,
                        1 => bytes[0].ToString(),
                        2 => BinaryPrimitives.ReadInt16LittleEndian(bytes).ToString(),
                        4 => BinaryPrimitives.ReadInt32LittleEndian(bytes).ToString(),
                        _ => BinaryPrimitives.ReadInt64LittleEndian(bytes).ToString(),
                    };
                }
            case 0xE7: // NVARCHAR
                {
                    int maxLength = ReadUInt16(p, ref pos);
                    pos += Collation.Length;
                    if (maxLength != 0xFFFF)
                    {
                        int length = ReadUInt16(p, ref pos);
                        return length == 0xFFFF ? DBNull.Value : ReadUnicode(p, ref pos, length / 2);
                    }
                    // PLP: total length (all ones for NULL), then chunks up to a zero length
                    ulong total = BinaryPrimitives.ReadUInt64LittleEndian(p.AsSpan(pos));
                    pos += 8;
                    if (total == ulong.MaxValue) return DBNull.Value;
                    var text = new StringBuilder();
                    for (int chunk; (chunk = BinaryPrimitives.ReadInt32LittleEndian(p.AsSpan(pos))) != 0; pos += chunk)
                    {
                        pos += 4;
                        text.Append(Encoding.Unicode.GetString(p, pos, chunk));
                    }
                    pos += 4;
                    return text.ToString();
                }
            default:
                throw new NotSupportedException($"parameter type 0x{type:X2} is not supported");
        }
    }

    static byte[] TypeInfo(Type t, int scale) =>
        t == typeof(int) ? [0x26, 4] :
        t == typeof(long) ? [0x26, 8] :
        t == typeof(short) ? [0x26, 2] :
        t == typeof(bool) ? [0x68, 1] :
        t == typeof(double) ? [0x6D, 8] :
        t == typeof(float) ? [0x6D, 4] :
        t == typeof(decimal) ? [0x6A, 17, 38, (byte)scale] :
        t == typeof(DateTime) ? [0x2A, 7] : // DATETIME2N with 100 ns units
        t == typeof(TimeSpan) ? [0x29, 7] : // TIMEN
        [0xE7, 0xFF, 0xFF, .. Collation]; // NVARCHAR(MAX) for text and every other type

    static void WriteValue(BinaryWriter w, bool text, object value, int scale)
    {
        if (text)
        {
            if (value is DBNull)
            {
                w.Write(ulong.MaxValue);
                return;
            }
            var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
            w.Write((ulong)bytes.Length);
            if (bytes.Length > 0)
            {
                w.Write(bytes.Length);
                w.Write(bytes);
            }
            w.Write(0); // PLP terminator
            return;
        }
        switch (value)
        {
            case DBNull: w.Write((byte)0); break;
            case int i: w.Write((byte)4); w.Write(i); break;
            case long l: w.Write((byte)8); w.Write(l); break;
            case short s: w.Write((byte)2); w.Write(s); break;
            case bool b: w.Write((byte)1); w.Write(b); break;
            case double d: w.Write((byte)8); w.Write(d); break;
            case float f: w.Write((byte)4); w.Write(f); break;
            case decimal m:
                {
                    int[] bits = decimal.GetBits(m);
                    var magnitude = ((BigInteger)(uint)bits[2] << 64 | (BigInteger)(uint)bits[1] << 32 | (uint)bits[0]) * BigInteger.Pow(10, scale - m.Scale);
                    var bytes = new byte[16];
                    magnitude.TryWriteBytes(bytes, out _, isUnsigned: true);
                    w.Write((byte)17);
                    w.Write((byte)(m < 0 ? 0 : 1));
                    w.Write(bytes);
                    break;
                }
            case DateTime dt:
                w.Write((byte)8);
                w.Write(BitConverter.GetBytes(dt.TimeOfDay.Ticks), 0, 5);
                w.Write(BitConverter.GetBytes(dt.Date.Ticks / TimeSpan.TicksPerDay), 0, 3);
                break;
            case TimeSpan ts:
                w.Write((byte)5);
                w.Write(BitConverter.GetBytes(ts.Ticks), 0, 5);
                break;
        }
    }

    static void Error(BinaryWriter w, string message)
    {
        Token(w, 0xAA, b => // ERROR: number, state, class 16 (a user error SqlClient throws), message, server, procedure, line
        {
            b.Write(50000);
            b.Write((byte)1);
            b.Write((byte)16);
            b.Write((ushort)message.Length);
            b.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(b, "SqlServerStandIn");
            BVarChar(b, "");
            b.Write(1);
        });
        Done(w, 0xFE, 0x0002, 0, 0); // DONEPROC with the error flag
    }

    static void Done(BinaryWriter w, byte token, ushort status, ushort command, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }

    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
    {
        var buffer = new MemoryStream();
        body(new BinaryWriter(buffer, Encoding.Unicode));
        w.Write(token);
        w.Write((ushort)buffer.Length);
        w.Write(buffer.ToArray());
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }

    static int ReadUInt16(byte[] p, ref int pos)
    {
        pos += 2;
        return BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(pos - 2));
    }

    static string ReadUnicode(byte[] p, ref int pos, int chars)
    {
        pos += chars * 2;
        return Encoding.Unicode.GetString(p, pos - chars * 2, chars * 2);
    }

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
}
