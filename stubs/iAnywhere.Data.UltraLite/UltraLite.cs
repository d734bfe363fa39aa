// STAND-IN for SAP's UltraLite.NET provider (iAnywhere.Data.UltraLite), which no package registry serves.
// It holds only the members that AlraTo calls and hands the work to SQLite through Mono.Data.Sqlite:
// the database is the SQLite file named by "dbf" in the connection string.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace iAnywhere.Data.UltraLite
{
	public class ULConnection
	{
		internal SqliteConnection Conn;
		internal ULTransaction Trans;

		public string ConnectionString { get; set; }
		public ConnectionState State { get { return Conn == null ? ConnectionState.Closed : Conn.State; } }
		// Раздел глобального автоинкремента UltraLite; в SQLite его нет
		public int DatabaseID { set { } }

		public void Open()
		{
			Conn = new SqliteConnection("Data Source=" + ULConnectionParms.Get(ConnectionString, "dbf"));
			Conn.Open();
		}
		// Незафиксированная транзакция откатывается
		public void Close()
		{
			if (Conn != null) Conn.Close();
			Conn = null;
		}
		public ULTransaction BeginTransaction()
		{
			return Trans = new ULTransaction(Conn.BeginTransaction());
		}
		public ULCommand CreateCommand()
		{
			return new ULCommand(null, this);
		}
	}

	public class ULTransaction
	{
		internal SqliteTransaction Trans;

		internal ULTransaction(SqliteTransaction Trans) { this.Trans = Trans; }
		public void Commit() { Trans.Commit(); }
		public void Rollback() { Trans.Rollback(); }
	}

	public class ULCommand : IDisposable
	{
		private readonly ULConnection Conn;
		private readonly SqliteCommand Cmd;
		private SqliteDataReader Reader;

		public string CommandText { get; set; }
		public ULTransaction Transaction { get; set; }
		public ULParameterCollection Parameters { get; private set; }

		public ULCommand(string strCommand, ULConnection Conn)
		{
			CommandText = strCommand;
			this.Conn = Conn;
			Cmd = Conn.Conn.CreateCommand();
			Parameters = new ULParameterCollection(Cmd);
		}
		// Диалект UltraLite -> SQLite
		internal SqliteCommand Prepare()
		{
			string strSql = Regex.Replace(CommandText, @"\s+WITH\s+MAX\s+HASH\s+SIZE\s+\d+", "", RegexOptions.IgnoreCase);
			Cmd.CommandText = Regex.Replace(strSql, @"^\s*TRUNCATE\s+TABLE\s+", "DELETE FROM ", RegexOptions.IgnoreCase);
			return Cmd;
		}
		public int ExecuteNonQuery()
		{
			// В UltraLite изменение схемы фиксируется сразу, вместе с открытой транзакцией
			ULTransaction T = Conn.Trans;
			bool bSchema = T != null && T.Trans.Connection != null && Regex.IsMatch(CommandText, @"^\s*CREATE\s", RegexOptions.IgnoreCase);
			if (bSchema) T.Trans.Commit();
			try
			{
				return Prepare().ExecuteNonQuery();
			}
			catch (SqliteException ex) when (ex.Message.Contains("UNIQUE constraint failed: "))
			{
				string strColumns = ex.Message.Substring(ex.Message.LastIndexOf(": ") + 2).Trim();
				string strTable = strColumns.Substring(0, strColumns.IndexOf('.'));
				SqliteCommand cmd = Conn.Conn.CreateCommand();
				cmd.CommandText = "SELECT group_concat(? || '.' || name, ', ') FROM (SELECT name FROM pragma_table_info(?) WHERE pk > 0 ORDER BY pk)";
				cmd.Parameters.Add(new SqliteParameter { Value = strTable });
				cmd.Parameters.Add(new SqliteParameter { Value = strTable });
				if (strColumns == cmd.ExecuteScalar().ToString())
					throw new ConstraintException(string.Format("Primary key for table '{0}' is not unique", strTable), ex);
				throw;
			}
			finally
			{
				if (bSchema) T.Trans = Conn.Conn.BeginTransaction();
			}
		}
		public ULDataReader ExecuteReader()
		{
			Reader = Prepare().ExecuteReader();
			return new ULDataReader(Reader);
		}
		// Читатель, оставленный открытым, закрывается вместе с командой
		public void Dispose()
		{
			if (Reader != null) Reader.Close();
			Cmd.Dispose();
		}
	}

	public class ULParameterCollection
	{
		private readonly SqliteCommand Cmd;

		internal ULParameterCollection(SqliteCommand Cmd) { this.Cmd = Cmd; }
		// Параметры связываются с метками ? по порядку
		public void Add(string strName, object value)
		{
			Cmd.Parameters.Add(new SqliteParameter { Value = value });
		}
	}

	public class ULDataReader : IDisposable
	{
		private readonly SqliteDataReader Reader;

		internal ULDataReader(SqliteDataReader Reader) { this.Reader = Reader; }
		public bool Read() { return Reader.Read(); }
		public object this[string strName] { get { return Reader[strName]; } }
		public void Close() { Reader.Close(); }
		public void Dispose() { Close(); }
	}

	public class ULDataAdapter
	{
		public ULCommand SelectCommand { get; set; }

		public int Fill(DataTable DT)
		{
			return new SqliteDataAdapter(SelectCommand.Prepare()).Fill(DT);
		}
	}

	public class ULConnectionParms
	{
		public string DatabaseOnDevice { get; set; }
		public string DatabaseOnDesktop { get; set; }
		public string UserID { get; set; }
		public string Password { get; set; }

		// Здесь программа работает как на настольной машине
		public override string ToString()
		{
			return string.Format("UID={0};PWD={1};DBF={2}", UserID, Password, DatabaseOnDesktop);
		}
		internal static string Get(string strParms, string strKey)
		{
			return (string)new DbConnectionStringBuilder { ConnectionString = strParms }[strKey];
		}
	}

	public class ULCreateParms
	{
		public bool UTF8Encoding { get; set; }

		public override string ToString()
		{
			return "UTF8_ENCODING=" + (UTF8Encoding ? "ON" : "OFF");
		}
	}

	public static class ULDatabaseManager
	{
		// Создаёт пустой файл базы; SQLite хранит текст в UTF-8 всегда
		public static void CreateDatabase(string strConnParms, string strCreateParms)
		{
			// strCreateParms is ignored in this stub, so the UTF8_ENCODING setting that UltraLite
			// applies when creating a database has no effect here; only the dbf file is made.
			SqliteConnection.CreateFile(ULConnectionParms.Get(strConnParms, "dbf"));
		}
	}
}
