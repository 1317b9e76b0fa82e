// Stand-in for SQL Server: a small program that answers the TDS protocol that
// System.Data.SqlClient speaks, on loopback, and runs the SQL on SQLite files.
// A database name maps to its data file, which is the SQLite file; the mapping is made by
// "CREATE DATABASE [name] ON (FILENAME = N'file') [FOR ATTACH]" or by AttachDbFilename at login.
// Start: dotnet run --project stubs/SqlServer -- PORT   (prints "listening on PORT"; PORT 0 takes a free port)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs a TDS server that listens on loopback and gives each accepted client its own background
    /// thread running a Session. A Session reads whole messages, joining packets until the
    /// end-of-message bit, and handles pre-login, login, SQL batches and RPC requests. Batches and
    /// sp_executesql calls go through Execute, which handles CREATE DATABASE, sp_detach_db and USE
    /// itself and rewrites any other T-SQL for SQLite. Each reply is built in a TdsWriter and then
    /// cut into packets of the negotiated size. All sessions share the name-to-file map, locked on
    /// every use, and each session holds its own SQLite connection.
    /// </summary>
    static class Program
    {
        // database name -> data file (the SQLite file)
        public static readonly Dictionary<string, string> m_dicDBFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static int Main(string[] args)
        {
            int iPort = args.Length > 0 ? int.Parse(args[0]) : 1433;
            TcpListener hListener = new TcpListener(IPAddress.Loopback, iPort);
            hListener.Start();
            Console.WriteLine("listening on " + ((IPEndPoint)hListener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient hClient = hListener.AcceptTcpClient();
                Thread t = new Thread(() => new Session(hClient).Run());
                t.IsBackground = true;
                t.Start();
            }
        }

        public static string FindDBByFile(string sFile)
        {
            string sFull = Path.GetFullPath(sFile);
            lock (m_dicDBFiles)
            {
                foreach (KeyValuePair<string, string> kv in m_dicDBFiles)
                {
                    if (string.Equals(Path.GetFullPath(kv.Value), sFull, StringComparison.Ordinal))
                    {
                        return kv.Key;
                    }
                }
            }
            return null;
        }

        public static string GetDBFile(string sName)
        {
            lock (m_dicDBFiles)
            {
                string s;
                return m_dicDBFiles.TryGetValue(sName, out s) ? s : null;
            }
        }
    }

    class SqlError : Exception
    {
        public int Number;
        public SqlError(int iNumber, string sMsg) : base(sMsg) { Number = iNumber; }
    }

    /// <summary>One client connection.</summary>
    class Session
    {
        const byte PktSQLBatch = 0x01, PktRPC = 0x03, PktReply = 0x04, PktAttention = 0x06, PktLogin7 = 0x10, PktPreLogin = 0x12;
        const ushort DoneMore = 0x0001, DoneError = 0x0002, DoneCount = 0x0010, DoneAttn = 0x0020;

        TcpClient m_Client;
        NetworkStream m_Stream;
        int m_PacketSize = 4096;
        string m_DBName = "master";
        SqliteConnection m_cn;
        Dictionary<string, string> m_dicAttachedAlias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Session(TcpClient hClient)
        {
            m_Client = hClient;
            m_Stream = hClient.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    byte[] data = ReadMessage(out type);
                    if (data == null)
                    {
                        break;
                    }
                    switch (type)
                    {
                        case PktPreLogin: SendPreLogin(); break;
                        case PktLogin7: Login(data); break;
                        case PktSQLBatch: Batch(data); break;
                        case PktRPC: Rpc(data); break;
                        case PktAttention:
                            {
                                TdsWriter w = new TdsWriter();
                                w.Done(0xFD, DoneAttn, 0);
                                Send(w);
                                break;
                            }
                        default:
                            {
                                TdsWriter w = new TdsWriter();
                                w.Error(50000, "Request type " + type + " is not supported.");
                                w.Done(0xFD, DoneError, 0);
                                Send(w);
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is IOException) && !(ex is SocketException))
                {
                    Console.Error.WriteLine(ex.ToString());
                }
            }
            finally
            {
                CloseDB();
                m_Client.Close();
            }
        }

        // ---------------- packets ----------------

        bool ReadExact(byte[] buf, int n)
        {
            int got = 0;
            while (got < n)
            {
                int r = m_Stream.Read(buf, got, n - got);
                if (r <= 0)
                {
                    return false;
                }
                got += r;
            }
            return true;
        }

        byte[] ReadMessage(out byte type)
        {
            MemoryStream ms = new MemoryStream();
            byte[] hdr = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExact(hdr, 8))
                {
                    return null;
                }
                type = hdr[0];
                int len = (hdr[2] << 8) | hdr[3];
                byte[] body = new byte[len - 8];
                if (!ReadExact(body, body.Length))
                {
                    return null;
                }
                ms.Write(body, 0, body.Length);
                if ((hdr[1] & 0x01) != 0)
                {
                    return ms.ToArray();
                }
            }
        }

        void Send(TdsWriter w)
        {
            byte[] data = w.ToArray();
            int max = m_PacketSize - 8;
            int pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - pos);
                bool last = pos + n >= data.Length;
                byte[] pkt = new byte[n + 8];
                pkt[0] = PktReply;
                pkt[1] = (byte)(last ? 1 : 0);
                pkt[2] = (byte)((n + 8) >> 8);
                pkt[3] = (byte)(n + 8);
                pkt[6] = id++;
                Array.Copy(data, pos, pkt, 8, n);
                m_Stream.Write(pkt, 0, pkt.Length);
                pos += n;
            } while (pos < data.Length);
            m_Stream.Flush();
        }

        void SendPreLogin()
        {
            // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; terminator
            byte[][] vals = new byte[][] {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0 } };
            MemoryStream ms = new MemoryStream();
            int off = vals.Length * 5 + 1;
            for (int i = 0; i < vals.Length; i++)
            {
                ms.WriteByte((byte)i);
                ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off);
                ms.WriteByte((byte)(vals[i].Length >> 8)); ms.WriteByte((byte)vals[i].Length);
                off += vals[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] v in vals)
            {
                ms.Write(v, 0, v.Length);
            }
            TdsWriter w = new TdsWriter();
            w.Bytes(ms.ToArray());
            Send(w);
        }

        static string Login7String(byte[] d, int iPos)
        {
            int off = BitConverter.ToUInt16(d, iPos);
            int len = BitConverter.ToUInt16(d, iPos + 2);
            return Encoding.Unicode.GetString(d, off, len * 2);
        }

        /// <summary>
        /// The user name and password in the LOGIN7 record are never read, so any credentials log
        /// in, whereas SQL Server rejects an unknown login or a wrong password.
        /// </summary>
        void Login(byte[] d)
        {
            uint tdsVersion = BitConverter.ToUInt32(d, 4);
            int iPacketSize = (int)BitConverter.ToUInt32(d, 8);
            if (iPacketSize >= 512 && iPacketSize <= 32767)
            {
                m_PacketSize = iPacketSize;
            }
            string sDatabase = Login7String(d, 68);
            string sAttachFile = Login7String(d, 82);
            TdsWriter w = new TdsWriter();
            try
            {
                if (sAttachFile.Length > 0)
                {
                    if (!File.Exists(sAttachFile))
                    {
                        throw new SqlError(5120, "Unable to open the physical file \"" + sAttachFile + "\".");
                    }
                    string sName = Program.FindDBByFile(sAttachFile);
                    if (sName == null)
                    {
                        sName = sDatabase.Length > 0 ? sDatabase : Path.GetFullPath(sAttachFile);
                        lock (Program.m_dicDBFiles)
                        {
                            Program.m_dicDBFiles[sName] = sAttachFile;
                        }
                    }
                    sDatabase = sName;
                }
                if (sDatabase.Length > 0)
                {
                    UseDB(sDatabase);
                }
                else
                {
                    UseDB("master");
                }
            }
            catch (Exception ex)
            {
                w.Error(ex is SqlError ? ((SqlError)ex).Number : 4060, ex.Message);
                w.Done(0xFD, DoneError, 0);
                Send(w);
                return;
            }
            w.EnvChange(1, m_DBName, "master");
            w.EnvChangeCollation();
            w.EnvChange(2, "us_english", "");
            w.EnvChange(4, m_PacketSize.ToString(), "4096");
            // LOGINACK
            byte[] prog = Encoding.Unicode.GetBytes("SQL Server");
            w.Byte(0xAD);
            w.UShort((ushort)(1 + 4 + 1 + prog.Length + 4));
            w.Byte(1);
            w.Byte((byte)(tdsVersion >> 24)); w.Byte((byte)(tdsVersion >> 16)); w.Byte((byte)(tdsVersion >> 8)); w.Byte((byte)tdsVersion);
            w.Byte((byte)(prog.Length / 2));
            w.Bytes(prog);
            w.Byte(15); w.Byte(0); w.Byte(0x07); w.Byte(0xD0);
            w.Done(0xFD, 0, 0);
            Send(w);
        }

        // ---------------- databases ----------------

        void CloseDB()
        {
            if (m_cn != null)
            {
                m_cn.Dispose();
                m_cn = null;
            }
            m_dicAttachedAlias.Clear();
        }

        void UseDB(string sName)
        {
            string sFile;
            if (string.Equals(sName, "master", StringComparison.OrdinalIgnoreCase))
            {
                // Here master is a private in-memory SQLite database for each connection, empty
                // and lost when the connection closes, unlike SQL Server's master, which is shared
                // by all connections and holds the system tables.
                sFile = ":memory:";
            }
            else
            {
                sFile = Program.GetDBFile(sName);
                if (sFile == null)
                {
                    throw new SqlError(4060, "Cannot open database \"" + sName + "\" requested by the login. The login failed.");
                }
            }
            CloseDB();
            m_cn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = sFile, Pooling = false, DefaultTimeout = 30 }.ToString());
            m_cn.Open();
            m_DBName = sFile == ":memory:" ? "master" : sName;
        }

        // ---------------- requests ----------------

        static int SkipAllHeaders(byte[] d)
        {
            // TDS 7.2+: ALL_HEADERS starts with its total length
            return (int)BitConverter.ToUInt32(d, 0);
        }

        void Batch(byte[] d)
        {
            int pos = SkipAllHeaders(d);
            string sql = Encoding.Unicode.GetString(d, pos, d.Length - pos);
            TdsWriter w = new TdsWriter();
            Execute(sql, new List<KeyValuePair<string, object>>(), w, false);
            Send(w);
        }

        void Rpc(byte[] d)
        {
            TdsReader r = new TdsReader(d, SkipAllHeaders(d));
            TdsWriter w = new TdsWriter();
            ushort nameLen = r.UShort();
            string sProc;
            if (nameLen == 0xFFFF)
            {
                ushort procId = r.UShort();
                sProc = procId == 10 ? "sp_executesql" : "proc " + procId;
            }
            else
            {
                sProc = r.Unicode(nameLen);
            }
            r.UShort(); // option flags
            List<KeyValuePair<string, object>> lst = new List<KeyValuePair<string, object>>();
            while (r.Pos < d.Length && d[r.Pos] != 0x80 && d[r.Pos] != 0xFF && d[r.Pos] != 0xFE)
            {
                string sName = r.Unicode(r.Byte());
                r.Byte(); // status flags
                lst.Add(new KeyValuePair<string, object>(sName, r.ParamValue()));
            }
            // Only sp_executesql is run. Any other procedure, system ones included, gets error
            // 2812 here, where SQL Server would run it.
            if (!string.Equals(sProc, "sp_executesql", StringComparison.OrdinalIgnoreCase) || lst.Count < 1)
            {
                w.Error(2812, "Could not find stored procedure '" + sProc + "'.");
                w.Done(0xFE, DoneError, 0);
            }
            else
            {
                string sql = lst[0].Value as string;
                List<KeyValuePair<string, object>> lstParams = lst.GetRange(Math.Min(2, lst.Count), lst.Count - Math.Min(2, lst.Count));
                Execute(sql, lstParams, w, true);
            }
            Send(w);
        }

        static readonly Regex s_reCreateDB = new Regex(@"^\s*CREATE\s+DATABASE\s+\[((?:[^\]]|\]\])+)\]\s+ON\s*(?:PRIMARY\s*)?\((?:[^']|'(?:[^']|'')*')*?FILENAME\s*=\s*N?'((?:[^']|'')*)'", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex s_reForAttach = new Regex(@"\bFOR\s+ATTACH\s*;?\s*$", RegexOptions.IgnoreCase);
        static readonly Regex s_reDetach = new Regex(@"^\s*EXEC(?:UTE)?\s+(?:master\.dbo\.)?sp_detach_db\s+(?:@dbname\s*=\s*)?(?:N?'((?:[^']|'')*)'|(@\w+))\s*;?\s*$", RegexOptions.IgnoreCase);
        static readonly Regex s_reUse = new Regex(@"^\s*USE\s+\[((?:[^\]]|\]\])+)\]\s*;?\s*$", RegexOptions.IgnoreCase);

        void Execute(string sql, List<KeyValuePair<string, object>> lstParams, TdsWriter w, bool bRpc)
        {
            byte doneTok = bRpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                Match m;
                if ((m = s_reCreateDB.Match(sql)).Success)
                {
                    CreateDatabase(m.Groups[1].Value.Replace("]]", "]"), m.Groups[2].Value.Replace("''", "'"), s_reForAttach.IsMatch(sql));
                    w.Done(doneTok, 0, 0);
                }
                else if ((m = s_reDetach.Match(sql)).Success)
                {
                    // An unknown name is removed without error, and a database still open in
                    // another session is detached anyway. SQL Server reports an error in both
                    // cases.
                    string sName = m.Groups[1].Success ? m.Groups[1].Value.Replace("''", "'") : Convert.ToString(FindParam(lstParams, m.Groups[2].Value));
                    lock (Program.m_dicDBFiles)
                    {
                        Program.m_dicDBFiles.Remove(sName);
                    }
                    w.Done(doneTok, 0, 0);
                }
                else if ((m = s_reUse.Match(sql)).Success)
                {
                    string sOld = m_DBName;
                    UseDB(m.Groups[1].Value.Replace("]]", "]"));
                    w.EnvChange(1, m_DBName, sOld);
                    w.Done(doneTok, 0, 0);
                }
                else
                {
                    RunSqlite(Translate(sql), lstParams, w, doneTok);
                }
            }
            catch (Exception ex)
            {
                w.Error(ex is SqlError ? ((SqlError)ex).Number : 50000, ex.Message);
                w.Done(doneTok, DoneError, 0);
            }
            if (bRpc)
            {
                // The return status is always 0, whatever the statement did.
                w.Byte(0x79); w.Int(0); // RETURNSTATUS
                w.Done(0xFE, 0, 0);
            }
        }

        static object FindParam(List<KeyValuePair<string, object>> lst, string sName)
        {
            foreach (KeyValuePair<string, object> kv in lst)
            {
                if (string.Equals(kv.Key, sName, StringComparison.OrdinalIgnoreCase))
                {
                    return kv.Value;
                }
            }
            throw new SqlError(137, "Must declare the scalar variable \"" + sName + "\".");
        }

        void CreateDatabase(string sName, string sFile, bool bAttach)
        {
            lock (Program.m_dicDBFiles)
            {
                string sOld;
                if (Program.m_dicDBFiles.TryGetValue(sName, out sOld))
                {
                    // Attaching the same file under a name already mapped to it returns quietly.
                    // SQL Server raises 1801 for any existing name, even with FOR ATTACH.
                    if (Path.GetFullPath(sOld) == Path.GetFullPath(sFile) && bAttach)
                    {
                        return;
                    }
                    throw new SqlError(1801, "Database '" + sName + "' already exists. Choose a different database name.");
                }
                if (bAttach && !File.Exists(sFile))
                {
                    throw new SqlError(5120, "Unable to open the physical file \"" + sFile + "\".");
                }
                if (!bAttach)
                {
                    if (File.Exists(sFile))
                    {
                        throw new SqlError(5170, "Cannot create file '" + sFile + "' because it already exists.");
                    }
                    using (SqliteConnection cn = new SqliteConnection("Data Source=" + sFile + ";Pooling=False"))
                    {
                        cn.Open();
                        using (SqliteCommand cmd = new SqliteCommand("PRAGMA user_version = 1", cn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                Program.m_dicDBFiles[sName] = sFile;
            }
        }

        // ---------------- T-SQL -> SQLite ----------------

        static readonly Regex s_reThreePart = new Regex(@"\[((?:[^\]]|\]\])+)\]\s*\.\s*\[?dbo\]?\s*\.", RegexOptions.IgnoreCase);
        static readonly Regex s_reDbo = new Regex(@"(?<![\w\]\.])\[?dbo\]?\s*\.(?=\s*[\[\w])", RegexOptions.IgnoreCase);
        static readonly Regex s_reMax = new Regex(@"\(\s*max\s*\)", RegexOptions.IgnoreCase);
        /// <summary>
        /// Only a TOP placed right after the batch's first SELECT becomes LIMIT. A TOP in a
        /// subquery or a later statement is passed on unchanged, although SQL Server accepts it
        /// there.
        /// </summary>
        static readonly Regex s_reTop = new Regex(@"^(\s*SELECT\s+)TOP\s*\(?\s*(\d+)\s*\)?\s+(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex s_reGetDate = new Regex(@"\bGETDATE\s*\(\s*\)", RegexOptions.IgnoreCase);
        static readonly Regex s_reCreateTable = new Regex(@"\bCREATE\s+TABLE\b", RegexOptions.IgnoreCase);
        static readonly Regex s_reTextType = new Regex(@"\b(n?varchar|n?char|n?text)\b(\s*\(\s*\d+\s*\))?", RegexOptions.IgnoreCase);

        /// <summary>
        /// Rewrites the parts outside string literals and comments; N'..' becomes '..'.
        /// Bracketed names stay in the code parts (they may hold quotes or dashes).
        /// </summary>
        string Translate(string sql)
        {
            StringBuilder sb = new StringBuilder();
            bool bCreateTable = s_reCreateTable.IsMatch(sql);
            int i = 0;
            while (i < sql.Length)
            {
                // the code part runs to the next literal or comment outside brackets
                int q = i;
                while (q < sql.Length && sql[q] != '\'' && !(sql[q] == '-' && q + 1 < sql.Length && sql[q + 1] == '-')
                    && !(sql[q] == '/' && q + 1 < sql.Length && sql[q + 1] == '*'))
                {
                    if (sql[q] == '[')
                    {
                        int b = sql.IndexOf(']', q + 1);
                        while (b >= 0 && b + 1 < sql.Length && sql[b + 1] == ']')
                        {
                            b = sql.IndexOf(']', b + 2);
                        }
                        q = b < 0 ? sql.Length : b + 1;
                        continue;
                    }
                    q++;
                }
                string code = sql.Substring(i, q - i);
                if (q < sql.Length && sql[q] == '\'' && code.Length > 0 && (code[code.Length - 1] == 'N' || code[code.Length - 1] == 'n')
                    && (code.Length == 1 || !(char.IsLetterOrDigit(code[code.Length - 2]) || code[code.Length - 2] == '_')))
                {
                    code = code.Substring(0, code.Length - 1);
                }
                code = s_reThreePart.Replace(code, mm => SchemaPrefix(mm.Groups[1].Value.Replace("]]", "]")));
                code = s_reDbo.Replace(code, "");
                code = s_reMax.Replace(code, "(1073741823)");
                // Gives local time as text with whole seconds. SQL Server's GETDATE returns a
                // datetime value with milliseconds.
                code = s_reGetDate.Replace(code, "datetime('now','localtime')");
                if (bCreateTable)
                {
                    // NOCASE folds only ASCII letters. SQL Server's case-insensitive collations
                    // also ignore case in other letters, such as accented ones.
                    code = s_reTextType.Replace(code, mm => mm.Value + " COLLATE NOCASE");
                }
                sb.Append(code);
                if (q >= sql.Length)
                {
                    break;
                }
                // literal or comment: copied as it is
                int e;
                if (sql[q] == '\'')
                {
                    e = q + 1;
                    while (e < sql.Length)
                    {
                        if (sql[e] == '\'')
                        {
                            if (e + 1 < sql.Length && sql[e + 1] == '\'')
                            {
                                e += 2;
                                continue;
                            }
                            e++;
                            break;
                        }
                        e++;
                    }
                }
                else if (sql[q] == '-')
                {
                    e = sql.IndexOf('\n', q);
                    e = e < 0 ? sql.Length : e + 1;
                }
                else
                {
                    e = sql.IndexOf("*/", q + 2, StringComparison.Ordinal);
                    e = e < 0 ? sql.Length : e + 2;
                }
                sb.Append(sql, q, Math.Min(e, sql.Length) - q);
                i = e;
            }
            string s = sb.ToString();
            Match m = s_reTop.Match(s);
            if (m.Success)
            {
                s = m.Groups[1].Value + m.Groups[3].Value + " LIMIT " + m.Groups[2].Value;
            }
            return s;
        }

        string SchemaPrefix(string sDB)
        {
            if (string.Equals(sDB, m_DBName, StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }
            string sAlias;
            if (!m_dicAttachedAlias.TryGetValue(sDB, out sAlias))
            {
                string sFile = Program.GetDBFile(sDB);
                if (sFile == null)
                {
                    throw new SqlError(911, "Database '" + sDB + "' does not exist. Make sure that the name is entered correctly.");
                }
                sAlias = "db" + m_dicAttachedAlias.Count;
                using (SqliteCommand cmd = new SqliteCommand("ATTACH DATABASE @f AS " + sAlias, m_cn))
                {
                    cmd.Parameters.AddWithValue("@f", sFile);
                    cmd.ExecuteNonQuery();
                }
                m_dicAttachedAlias[sDB] = sAlias;
            }
            return sAlias + ".";
        }

        // ---------------- running and results ----------------

        void RunSqlite(string sql, List<KeyValuePair<string, object>> lstParams, TdsWriter wOut, byte doneTok)
        {
            // written to wOut only when the whole statement succeeded, so that an error never follows half a result
            TdsWriter w = new TdsWriter();
            using (SqliteCommand cmd = new SqliteCommand(sql, m_cn))
            {
                foreach (KeyValuePair<string, object> kv in lstParams)
                {
                    object v = kv.Value;
                    if (v is bool) v = (bool)v ? 1L : 0L;
                    else if (v is DateTime) v = ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    else if (v is decimal) v = (double)(decimal)v;
                    if (sql.IndexOf(kv.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        cmd.Parameters.AddWithValue(kv.Key, v ?? DBNull.Value);
                    }
                }
                using (SqliteDataReader rdr = cmd.ExecuteReader())
                {
                    do
                    {
                        if (rdr.FieldCount > 0)
                        {
                            WriteResultSet(rdr, w, doneTok);
                        }
                    } while (rdr.NextResult());
                    int n = rdr.RecordsAffected;
                    w.Done(doneTok, n >= 0 ? DoneCount : (ushort)0, n >= 0 ? n : 0);
                }
            }
            wOut.Bytes(w.ToArray());
        }

        // column kinds
        const int KInt = 4, KSmall = 2, KTiny = 1, KBig = 8, KBit = 10, KFloat = 20, KReal = 21, KDate = 30, KText = 40;

        static int KindOfDeclType(string sDecl)
        {
            if (string.IsNullOrEmpty(sDecl)) return 0;
            string s = sDecl.Trim().ToLowerInvariant();
            int p = s.IndexOf('(');
            if (p >= 0) s = s.Substring(0, p).Trim();
            switch (s)
            {
                case "int": case "integer": return KInt;
                case "smallint": return KSmall;
                case "tinyint": return KTiny;
                case "bigint": return KBig;
                case "bit": return KBit;
                // Decimal, numeric and money columns are sent as float, so SqlClient returns
                // double where SQL Server would give decimal.
                case "float": case "double": case "numeric": case "decimal": case "money": return KFloat;
                case "real": return KReal;
                // Date, time and datetime2 columns are all sent as datetime. SQL Server keeps
                // these types distinct, for instance returning time as a TimeSpan.
                case "datetime": case "smalldatetime": case "date": case "time": case "datetime2": return KDate;
                case "nvarchar": case "varchar": case "nchar": case "char": case "text": case "ntext": return KText;
            }
            return 0;
        }

        void WriteResultSet(SqliteDataReader rdr, TdsWriter w, byte doneTok)
        {
            int nCols = rdr.FieldCount;
            string[] decl = new string[nCols];
            List<object[]> rows = new List<object[]>();
            for (int i = 0; i < nCols; i++)
            {
                try { decl[i] = rdr.GetDataTypeName(i); } catch { decl[i] = null; }
            }
            while (rdr.Read())
            {
                object[] vals = new object[nCols];
                rdr.GetValues(vals);
                rows.Add(vals);
            }
            int[] kind = new int[nCols];
            for (int i = 0; i < nCols; i++)
            {
                kind[i] = KindOfDeclType(decl[i]);
                if (kind[i] == 0)
                {
                    // expression: from the values
                    bool bAnyInt = false, bAnyReal = false, bAnyText = false, bBig = false;
                    foreach (object[] r in rows)
                    {
                        if (r[i] is long) { bAnyInt = true; if ((long)r[i] > int.MaxValue || (long)r[i] < int.MinValue) bBig = true; }
                        else if (r[i] is double) bAnyReal = true;
                        else if (!(r[i] is DBNull)) bAnyText = true;
                    }
                    kind[i] = bAnyText ? KText : bAnyReal ? KFloat : bAnyInt ? (bBig ? KBig : KInt) : (decl[i] == "INTEGER" ? KInt : decl[i] == "REAL" ? KFloat : KText);
                }
            }
            // COLMETADATA
            w.Byte(0x81);
            w.UShort((ushort)nCols);
            for (int i = 0; i < nCols; i++)
            {
                w.Int(0);          // user type
                w.UShort(0x0009);  // nullable, updateable unknown
                switch (kind[i])
                {
                    case KInt: case KSmall: case KTiny: case KBig: w.Byte(0x26); w.Byte((byte)kind[i]); break;
                    case KBit: w.Byte(0x68); w.Byte(1); break;
                    case KFloat: w.Byte(0x6D); w.Byte(8); break;
                    case KReal: w.Byte(0x6D); w.Byte(4); break;
                    case KDate: w.Byte(0x6F); w.Byte(8); break;
                    default: w.Byte(0xE7); w.UShort(0xFFFF); w.Collation(); break;
                }
                w.BVarChar(rdr.GetName(i));
            }
            foreach (object[] r in rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < nCols; i++)
                {
                    w.Value(kind[i], r[i]);
                }
            }
            w.Done(doneTok, (ushort)(DoneCount | DoneMore), rows.Count, 0xC1);
        }
    }

    class TdsReader
    {
        byte[] m_d;
        public int Pos;
        public TdsReader(byte[] d, int iPos) { m_d = d; Pos = iPos; }
        public byte Byte() { return m_d[Pos++]; }
        public ushort UShort() { ushort v = BitConverter.ToUInt16(m_d, Pos); Pos += 2; return v; }
        public uint UInt() { uint v = BitConverter.ToUInt32(m_d, Pos); Pos += 4; return v; }
        public byte[] Bytes(int n) { byte[] b = new byte[n]; Array.Copy(m_d, Pos, b, 0, n); Pos += n; return b; }
        public string Unicode(int nChars) { string s = Encoding.Unicode.GetString(m_d, Pos, nChars * 2); Pos += nChars * 2; return s; }

        byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(m_d, Pos); Pos += 8;
            if (total == ulong.MaxValue) return null;
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                int n = (int)UInt();
                if (n == 0) break;
                ms.Write(m_d, Pos, n); Pos += n;
            }
            return ms.ToArray();
        }

        /// <summary>TYPE_INFO followed by the value of an RPC parameter.</summary>
        public object ParamValue()
        {
            byte t = Byte();
            switch (t)
            {
                case 0x26: // INTN
                    {
                        Byte(); int n = Byte();
                        if (n == 0) return null;
                        byte[] b = Bytes(n);
                        switch (n) { case 1: return (long)b[0]; case 2: return (long)BitConverter.ToInt16(b, 0); case 4: return (long)BitConverter.ToInt32(b, 0); default: return BitConverter.ToInt64(b, 0); }
                    }
                case 0x68: // BITN
                    {
                        Byte(); int n = Byte();
                        if (n == 0) return null;
                        return Byte() != 0;
                    }
                case 0x6D: // FLTN
                    {
                        Byte(); int n = Byte();
                        if (n == 0) return null;
                        byte[] b = Bytes(n);
                        return n == 4 ? (double)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                    }
                case 0x6F: // DATETIMN
                    {
                        Byte(); int n = Byte();
                        if (n == 0) return null;
                        byte[] b = Bytes(n);
                        if (n == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10.0 / 3.0);
                    }
                case 0x6A: case 0x6C: // DECIMALN / NUMERICN
                    {
                        Byte(); Byte(); int scale = Byte();
                        int n = Byte();
                        if (n == 0) return null;
                        int sign = Byte();
                        byte[] b = Bytes(n - 1);
                        double dv = 0;
                        for (int i = b.Length - 1; i >= 0; i--) dv = dv * 256 + b[i];
                        dv = dv / Math.Pow(10, scale);
                        return sign == 0 ? -dv : dv;
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR NCHAR VARCHAR CHAR
                    {
                        ushort max = UShort(); Bytes(5);
                        byte[] b;
                        if (max == 0xFFFF) b = Plp();
                        else { ushort n = UShort(); b = n == 0xFFFF ? null : Bytes(n); }
                        if (b == null) return null;
                        return (t == 0xE7 || t == 0xEF) ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding("iso-8859-1").GetString(b);
                    }
                case 0xA5: case 0xAD: // VARBINARY BINARY
                    {
                        ushort max = UShort();
                        if (max == 0xFFFF) return Plp();
                        ushort n = UShort();
                        return n == 0xFFFF ? null : Bytes(n);
                    }
                case 0x24: // GUID
                    {
                        Byte(); int n = Byte();
                        if (n == 0) return null;
                        return new Guid(Bytes(n)).ToString();
                    }
                case 0x63: // NTEXT
                    {
                        UInt(); Bytes(5);
                        int n = (int)UInt();
                        if (n == -1) return null;
                        return Encoding.Unicode.GetString(Bytes(n));
                    }
            }
            throw new SqlError(8016, "Parameter type 0x" + t.ToString("X2") + " is not supported.");
        }
    }

    class TdsWriter
    {
        MemoryStream m_ms = new MemoryStream();
        public byte[] ToArray() { return m_ms.ToArray(); }
        public void Byte(byte b) { m_ms.WriteByte(b); }
        public void Bytes(byte[] b) { m_ms.Write(b, 0, b.Length); }
        public void UShort(ushort v) { Bytes(BitConverter.GetBytes(v)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Collation() { Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); }
        public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { UShort((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>curCmd 0xC1 (SELECT) for result sets; any other makes the client count the rows as affected.</summary>
        public void Done(byte tok, ushort status, long rows, ushort curCmd = 0)
        {
            Byte(tok); UShort(status); UShort(curCmd); Long(rows);
        }

        public void EnvChange(byte type, string sNew, string sOld)
        {
            byte[] a = Encoding.Unicode.GetBytes(sNew), b = Encoding.Unicode.GetBytes(sOld);
            Byte(0xE3); UShort((ushort)(3 + a.Length + b.Length)); Byte(type);
            Byte((byte)sNew.Length); Bytes(a); Byte((byte)sOld.Length); Bytes(b);
        }

        public void EnvChangeCollation()
        {
            Byte(0xE3); UShort(8); Byte(7); Byte(5); Collation(); Byte(0);
        }

        public void Error(int number, string msg)
        {
            if (msg.Length > 4000) msg = msg.Substring(0, 4000);
            byte[] m = Encoding.Unicode.GetBytes(msg);
            byte[] srv = Encoding.Unicode.GetBytes("SQLSTANDIN");
            Byte(0xAA);
            UShort((ushort)(4 + 1 + 1 + 2 + m.Length + 1 + srv.Length + 1 + 4));
            Int(number); Byte(1); Byte(16);
            UsVarChar(msg);
            Byte((byte)(srv.Length / 2)); Bytes(srv);
            Byte(0);
            Int(1);
        }

        public void Value(int kind, object v)
        {
            bool bNull = v == null || v is DBNull;
            switch (kind)
            {
                case 1: case 2: case 4: case 8:
                    {
                        if (bNull) { Byte(0); return; }
                        long l = v is string ? long.Parse((string)v, CultureInfo.InvariantCulture) : Convert.ToInt64(v, CultureInfo.InvariantCulture);
                        Byte((byte)kind);
                        if (kind == 1) Byte((byte)l);
                        else if (kind == 2) Bytes(BitConverter.GetBytes((short)l));
                        else if (kind == 4) Int((int)l);
                        else Long(l);
                        return;
                    }
                case 10:
                    {
                        if (bNull) { Byte(0); return; }
                        bool b = v is string ? (((string)v).Equals("true", StringComparison.OrdinalIgnoreCase) || ((string)v) == "1") : Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
                        Byte(1); Byte((byte)(b ? 1 : 0));
                        return;
                    }
                case 20: case 21:
                    {
                        if (bNull) { Byte(0); return; }
                        double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                        if (kind == 21) { Byte(4); Bytes(BitConverter.GetBytes((float)d)); }
                        else { Byte(8); Bytes(BitConverter.GetBytes(d)); }
                        return;
                    }
                case 30:
                    {
                        if (bNull) { Byte(0); return; }
                        DateTime dt = v is string ? DateTime.Parse((string)v, CultureInfo.InvariantCulture) : DateTime.FromOADate(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                        // A date before 1900 is replaced by 1900-01-01 with the same time of day.
                        // SQL Server's datetime reaches back to 1753.
                        if (dt.Year < 1900) dt = new DateTime(1900, 1, 1).Add(dt.TimeOfDay);
                        TimeSpan ts = dt - new DateTime(1900, 1, 1);
                        Byte(8); Int(ts.Days); Int((int)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                        return;
                    }
                default:
                    {
                        if (bNull) { Long(-1); return; }
                        // A blob is sent as base64 text in an nvarchar column. SQL Server would
                        // return varbinary bytes.
                        string s = v is byte[] ? Convert.ToBase64String((byte[])v) : Convert.ToString(v, CultureInfo.InvariantCulture);
                        byte[] b = Encoding.Unicode.GetBytes(s);
                        Long(b.Length);
                        if (b.Length > 0) { Int(b.Length); Bytes(b); }
                        Int(0);
                        return;
                    }
            }
        }
    }
}
