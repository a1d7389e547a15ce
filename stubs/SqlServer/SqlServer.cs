// Stands in for Microsoft SQL Server as DBComm reaches it through System.Data.SqlClient: a plain TDS 7.4
// endpoint (Microsoft's MS-TDS) on 127.0.0.1 that passes each login on to MariaDB and runs each RPC
// request as the MariaDB stored procedure of the same name (through MySqlConnector).
// Usage: mono SqlServer.exe PORT [MARIADB_HOST [MARIADB_PORT]]   (MariaDB defaults to 127.0.0.1 3306)
// A procedure's return status is its OUT parameter `return_value` when it has one, else 0.
namespace SqlServer
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using MySqlConnector;

	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = int.Parse(args[0]);
			string dbHost = args.Length > 1 ? args[1] : "127.0.0.1";
			uint dbPort = args.Length > 2 ? uint.Parse(args[2]) : 3306;
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("TDS stand-in on 127.0.0.1:" + port + ", MariaDB at " + dbHost + ":" + dbPort);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread t = new Thread(() => new Session(client, dbHost, dbPort).Run());
				t.IsBackground = true;
				t.Start();
			}
		}
	}

	/// <summary>TYPE_INFO of a parameter or column: the token type, its length and its raw bytes.</summary>
	class TypeInfo
	{
		public byte Type;
		public int Len;
		public byte[] Raw;

		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General, CI_AS, code page 1252
		public static readonly Encoding Ansi = Encoding.GetEncoding(1252);

		public const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, DATETIMN = 0x6F, TEXT = 0x23, NTEXT = 0x63,
			BIGVARCHAR = 0xA7, BIGCHAR = 0xAF, NVARCHAR = 0xE7, NCHAR = 0xEF;

		public static TypeInfo Of(byte type, int len)
		{
			TypeInfo ti = new TypeInfo { Type = type, Len = len };
			ti.Raw = type == NVARCHAR ? new byte[] { type, (byte)len, (byte)(len >> 8), 0x09, 0x04, 0xD0, 0x00, 0x34 } : new byte[] { type, (byte)len };
			return ti;
		}

		/// <summary>The TDS type a MariaDB column is sent as, from the .NET type MySqlConnector reads it into.</summary>
		public static TypeInfo ForColumn(Type t)
		{
			if (t == typeof(int) || t == typeof(short) || t == typeof(ushort)) return Of(INTN, 4);
			if (t == typeof(sbyte) || t == typeof(byte)) return Of(INTN, 1);
			if (t == typeof(long) || t == typeof(uint) || t == typeof(ulong)) return Of(INTN, 8);
			// decimal is sent as an 8-byte float, so the client gets a double rather than the
			// decimal value a SQL Server decimal column would give.
			if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) return Of(FLTN, 8);
			if (t == typeof(DateTime)) return Of(DATETIMN, 8);
			if (t == typeof(bool)) return Of(BITN, 1);
			return Of(NVARCHAR, 0xFFFF);
		}

		public static TypeInfo Read(byte[] m, ref int p)
		{
			int start = p;
			TypeInfo ti = new TypeInfo { Type = m[p++] };
			switch (ti.Type)
			{
				case INTN: case BITN: case FLTN: case DATETIMN:
					ti.Len = m[p++]; break;
				case BIGVARCHAR: case BIGCHAR: case NVARCHAR: case NCHAR:
					ti.Len = m[p] | m[p + 1] << 8; p += 2 + 5; break;
				case TEXT: case NTEXT:
					ti.Len = BitConverter.ToInt32(m, p); p += 4 + 5; break;
				default:
					throw new NotSupportedException("TDS type 0x" + ti.Type.ToString("X2") + " is not supported by this stand-in");
			}
			ti.Raw = new byte[p - start];
			Array.Copy(m, start, ti.Raw, 0, ti.Raw.Length);
			return ti;
		}

		bool Unicode { get { return Type == NVARCHAR || Type == NCHAR || Type == NTEXT; } }

		public object ReadValue(byte[] m, ref int p)
		{
			byte[] b;
			if (Type == TEXT || Type == NTEXT)
			{
				int n = BitConverter.ToInt32(m, p); p += 4;
				if (n < 0) return DBNull.Value;
				b = Take(m, ref p, n);
			}
			else if (Len == 0xFFFF) // PLP: total length, then chunks ended by an empty one
			{
				if (BitConverter.ToUInt64(m, p) == ulong.MaxValue) { p += 8; return DBNull.Value; }
				p += 8;
				MemoryStream ms = new MemoryStream();
				for (int n; (n = BitConverter.ToInt32(m, p)) != 0; p += n) { p += 4; ms.Write(m, p, n); }
				p += 4;
				b = ms.ToArray();
			}
			else if (Type == BIGVARCHAR || Type == BIGCHAR || Type == NVARCHAR || Type == NCHAR)
			{
				int n = m[p] | m[p + 1] << 8; p += 2;
				if (n == 0xFFFF) return DBNull.Value;
				b = Take(m, ref p, n);
			}
			else
			{
				int n = m[p++];
				if (n == 0) return DBNull.Value;
				b = Take(m, ref p, n);
				switch (Type)
				{
					case INTN: return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b, 0) : n == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
					case BITN: return b[0] != 0;
					case FLTN: return n == 4 ? BitConverter.ToSingle(b, 0) : (object)BitConverter.ToDouble(b, 0);
					default:
						if (n != 8) throw new NotSupportedException("smalldatetime is not supported by this stand-in");
						return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToInt32(b, 4) * 10.0 / 3));
				}
			}
			return (Unicode ? Encoding.Unicode : Ansi).GetString(b);
		}

		static byte[] Take(byte[] m, ref int p, int n)
		{
			byte[] b = new byte[n];
			Array.Copy(m, p, b, 0, n);
			p += n;
			return b;
		}

		public void WriteValue(BinaryWriter w, object v)
		{
			bool isNull = v == null || v is DBNull;
			switch (Type)
			{
				case INTN: case BITN: case FLTN: case DATETIMN:
					if (isNull) { w.Write((byte)0); return; }
					w.Write((byte)Len);
					if (Type == FLTN && Len == 8) w.Write(Convert.ToDouble(v));
					else if (Type == FLTN) w.Write(Convert.ToSingle(v));
					else if (Type == BITN) w.Write(Convert.ToBoolean(v));
					else if (Type == DATETIMN && Len == 8)
					{
						DateTime d = Convert.ToDateTime(v);
						int days = (d.Date - new DateTime(1900, 1, 1)).Days, ticks = (int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
						if (ticks == 300 * 86400) { days++; ticks = 0; }
						w.Write(days); w.Write(ticks);
					}
					else if (Type == DATETIMN) throw new NotSupportedException("smalldatetime is not supported by this stand-in");
					else if (Len == 1) w.Write(unchecked((byte)Convert.ToInt64(v)));
					else if (Len == 2) w.Write(Convert.ToInt16(v));
					else if (Len == 4) w.Write(Convert.ToInt32(v));
					else w.Write(Convert.ToInt64(v));
					return;
				case BIGVARCHAR: case BIGCHAR: case NVARCHAR: case NCHAR:
					byte[] b = isNull ? null : (Unicode ? Encoding.Unicode : Ansi).GetBytes(v is byte[] ? Encoding.UTF8.GetString((byte[])v) : Convert.ToString(v, CultureInfo.InvariantCulture));
					if (Len != 0xFFFF) { w.Write((ushort)(isNull ? 0xFFFF : b.Length)); if (!isNull) w.Write(b); return; }
					if (isNull) { w.Write(ulong.MaxValue); return; }
					w.Write((ulong)b.Length);
					if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
					w.Write(0);
					return;
				default:
					throw new NotSupportedException("TDS type 0x" + Type.ToString("X2") + " cannot be returned by this stand-in");
			}
		}
	}

	/// <summary>One client connection: its TDS messages in and out, and its own MariaDB connection.</summary>
	class Session
	{
		readonly TcpClient client;
		readonly NetworkStream net;
		readonly string dbHost;
		readonly uint dbPort;
		MySqlConnection db;
		int packetSize = 4096;
		byte packetId;

		public Session(TcpClient client, string dbHost, uint dbPort)
		{
			this.client = client;
			net = client.GetStream();
			this.dbHost = dbHost;
			this.dbPort = dbPort;
		}

		public void Run()
		{
			try
			{
				byte type;
				for (byte[] msg; (msg = Receive(out type)) != null; )
				{
					// Only prelogin, login, RPC after a successful login and attention are
					// handled. A SQL batch or any other request type gets error 50000, where SQL
					// Server would run the batch.
					if (type == 0x12) PreLogin();
					else if (type == 0x10) { if (!Login(msg)) break; }
					else if (type == 0x03 && db != null) Rpc(msg);
					else if (type == 0x06) Send(w => Done(w, 0xFD, 0x20, 0));
					else Send(w => { Error(w, 50000, "TDS request type 0x" + type.ToString("X2") + " is not supported by this stand-in"); Done(w, 0xFD, 0x02, 0); });
				}
			}
			catch (IOException) { }
			catch (Exception e) { Console.Error.WriteLine(e); }
			finally
			{
				if (db != null) db.Dispose();
				client.Close();
			}
		}

		/// <summary>Reads one message (packets up to the one with the end-of-message bit); null at end of stream.</summary>
		byte[] Receive(out byte type)
		{
			MemoryStream ms = new MemoryStream();
			byte[] head = new byte[8];
			type = 0;
			while (true)
			{
				if (!Fill(head, 8)) return null;
				type = head[0];
				int len = (head[2] << 8 | head[3]) - 8;
				byte[] body = new byte[len];
				if (!Fill(body, len)) return null;
				ms.Write(body, 0, len);
				// Of the packet status only the end-of-message bit is read, so a request to reset
				// the connection leaves the MariaDB session as it was, unlike SQL Server, which
				// resets the session.
				if ((head[1] & 0x01) != 0) return ms.ToArray();
			}
		}

		bool Fill(byte[] b, int n)
		{
			for (int got = 0, r; got < n; got += r)
				if ((r = net.Read(b, got, n - got)) == 0) return false;
			return true;
		}

		/// <summary>Sends a tabular response, cut into packets of the agreed size.</summary>
		void Send(Action<BinaryWriter> write)
		{
			MemoryStream ms = new MemoryStream();
			write(new BinaryWriter(ms, Encoding.Unicode));
			byte[] data = ms.ToArray();
			int chunk = packetSize - 8, at = 0;
			do
			{
				int n = Math.Min(chunk, data.Length - at);
				byte[] packet = new byte[n + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(at + n == data.Length ? 0x01 : 0x00);
				packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
				// Every session sends the same SPID in the packet header, where SQL Server gives
				// each session its own.
				packet[5] = 0x33;
				packet[6] = ++packetId;
				Array.Copy(data, at, packet, 8, n);
				net.Write(packet, 0, packet.Length);
				at += n;
			} while (at < data.Length);
		}

		void PreLogin()
		{
			// options VERSION, ENCRYPTION (ENCRYPT_NOT_SUP: the session stays in clear), INSTOPT, MARS, then their data
			Send(w =>
			{
				byte[] opts = { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF };
				w.Write(opts);
				w.Write(new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }); // 12.0.2000
				w.Write(new byte[] { 2, 0, 0 });
			});
		}

		static string LoginField(byte[] m, int at)
		{
			return Encoding.Unicode.GetString(m, m[at] | m[at + 1] << 8, 2 * (m[at + 2] | m[at + 3] << 8));
		}

		bool Login(byte[] m)
		{
			string user = LoginField(m, 40), database = LoginField(m, 68);
			byte[] pwd = new byte[2 * (m[46] | m[47] << 8)];
			for (int i = 0, at = m[44] | m[45] << 8; i < pwd.Length; i++)
			{
				int b = m[at + i] ^ 0xA5;
				pwd[i] = (byte)((b << 4 | b >> 4) & 0xFF);
			}
			MySqlConnectionStringBuilder cs = new MySqlConnectionStringBuilder
			{
				Server = dbHost, Port = dbPort, UserID = user, Password = Encoding.Unicode.GetString(pwd), Database = database,
				SslMode = MySqlSslMode.None, Pooling = false, TreatTinyAsBoolean = false, CharacterSet = "utf8mb4",
			};
			try
			{
				db = new MySqlConnection(cs.ConnectionString);
				db.Open();
			}
			catch (MySqlException e)
			{
				db.Dispose();
				db = null;
				Send(w => { Error(w, 18456, "Login failed for user '" + user + "'. " + e.Message, 14); Done(w, 0xFD, 0x02, 0); });
				return false;
			}
			int requested = BitConverter.ToInt32(m, 8);
			Send(w =>
			{
				EnvChange(w, 1, database, "master");
				w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(TypeInfo.Collation); w.Write((byte)0);
				EnvChange(w, 4, requested.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
				// The reported program name and version 12.0.2000 are fixed, whatever MariaDB
				// server answers behind it.
				string prog = "SqlServer stand-in";
				w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + 2 * prog.Length + 4));
				w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 0x04 }); BVarChar(w, prog); w.Write(new byte[] { 12, 0, 0x07, 0xD0 });
				Done(w, 0xFD, 0, 0);
			});
			// Any requested size of 512 or more is taken as it is, while SQL Server accepts packet
			// sizes only up to 32767.
			if (requested >= 512) packetSize = requested;
			return true;
		}

		class Param
		{
			public string Name;
			public bool Output;
			public TypeInfo Type;
			public object Value;
			public MySqlParameter Db;
		}

		void Rpc(byte[] m)
		{
			int p = BitConverter.ToInt32(m, 0); // past ALL_HEADERS
			int nameLen = m[p] | m[p + 1] << 8;
			p += 2;
			string proc = null;
			List<Param> pars = new List<Param>();
			Exception bad = null;
			try
			{
				if (nameLen == 0xFFFF) throw new NotSupportedException("RPC by procedure id is not supported by this stand-in");
				proc = Encoding.Unicode.GetString(m, p, 2 * nameLen);
				p += 2 * nameLen + 2; // name, option flags
				while (p < m.Length && m[p] != 0xFF && m[p] != 0x80)
				{
					Param par = new Param();
					int n = m[p++];
					par.Name = Encoding.Unicode.GetString(m, p, 2 * n);
					p += 2 * n;
					par.Output = (m[p++] & 0x01) != 0;
					par.Type = TypeInfo.Read(m, ref p);
					par.Value = par.Type.ReadValue(m, ref p);
					pars.Add(par);
				}
			}
			catch (Exception e) { bad = e; }
			Send(w =>
			{
				try
				{
					if (bad != null) throw bad;
					Execute(w, proc, pars);
				}
				catch (Exception e)
				{
					MySqlException me = e as MySqlException;
					Error(w, me != null ? me.Number : 50000, e.Message);
					Done(w, 0xFE, 0x02, 0);
				}
			});
		}

		void Execute(BinaryWriter w, string proc, List<Param> pars)
		{
			MySqlCommand cmd = new MySqlCommand(proc, db);
			cmd.CommandType = CommandType.StoredProcedure;
			foreach (Param par in pars)
				par.Db = cmd.Parameters.AddWithValue(par.Name.TrimStart('@'), par.Value);
			MySqlParameter status = cmd.Parameters.Add("return_value", MySqlDbType.Int32);
			status.Direction = ParameterDirection.Output;
			using (MySqlDataReader r = cmd.ExecuteReader())
			{
				do
				{
					if (r.FieldCount == 0) continue;
					TypeInfo[] cols = new TypeInfo[r.FieldCount];
					w.Write((byte)0x81); w.Write((ushort)cols.Length);
					for (int i = 0; i < cols.Length; i++)
					{
						cols[i] = TypeInfo.ForColumn(r.GetFieldType(i));
						// Every column is sent as nullable with user type 0 and no other flags,
						// whatever MariaDB reports about it.
						w.Write(0); w.Write((ushort)0x0001); w.Write(cols[i].Raw); BVarChar(w, r.GetName(i));
					}
					long rows = 0;
					object[] values = new object[cols.Length];
					for (; r.Read(); rows++)
					{
						r.GetValues(values);
						w.Write((byte)0xD1);
						for (int i = 0; i < cols.Length; i++) cols[i].WriteValue(w, values[i]);
					}
					Done(w, 0xFF, 0x11, rows);
				} while (r.NextResult());
			}
			w.Write((byte)0x79);
			w.Write(status.Value == null || status.Value is DBNull ? 0 : Convert.ToInt32(status.Value));
			for (int i = 0; i < pars.Count; i++)
			{
				if (!pars[i].Output) continue;
				w.Write((byte)0xAC); w.Write((ushort)i); BVarChar(w, pars[i].Name); w.Write((byte)0x01);
				w.Write(0); w.Write((ushort)0x0001); w.Write(pars[i].Type.Raw);
				pars[i].Type.WriteValue(w, pars[i].Db.Value);
			}
			Done(w, 0xFE, 0, 0);
		}

		static void BVarChar(BinaryWriter w, string s)
		{
			w.Write((byte)s.Length);
			w.Write(Encoding.Unicode.GetBytes(s));
		}

		static void EnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
		{
			w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
			w.Write(type); BVarChar(w, newValue); BVarChar(w, oldValue);
		}

		static void Done(BinaryWriter w, byte token, ushort status, long rows)
		{
			w.Write(token); w.Write(status); w.Write((ushort)0); w.Write(rows);
		}

		static void Error(BinaryWriter w, int number, string message, byte severity = 16)
		{
			string server = "SqlServer";
			w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
			w.Write(number); w.Write((byte)1); w.Write(severity);
			w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
			BVarChar(w, server); w.Write((byte)0); w.Write(0);
		}
	}
}
