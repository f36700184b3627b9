// Stand-in for System.Data.SqlClient (the .NET client of SQL Server), called members only, over the
// SQL Server stand-in in SqlServer.cs. The connection string is the one MngDataAccess builds:
// "server=<folder>; User ID=..; Password=..; database=<db>; ...".
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SqlServerStandIn;

namespace System.Data.SqlClient
{
	public sealed class SqlException : Exception
	{
		public int Number { get; }

		internal SqlException(TSqlError e) : base(e.Message, e)
		{
			Number = e.Number;
		}
	}

	public sealed class SqlConnection
	{
		private readonly string _server;
		private readonly string _database;
		private TSqlSession _session;

		public SqlConnection(string connectionString)
		{
			var cs = new DbConnectionStringBuilder { ConnectionString = connectionString };
			_server = ((string)cs["server"]).Trim();
			_database = ((string)cs["database"]).Trim();
		}

		public ConnectionState State
		{
			get { return _session == null ? ConnectionState.Closed : ConnectionState.Open; }
		}

		public void Open()
		{
			// Opening an already open connection just starts a new session here; SqlClient throws
			// InvalidOperationException instead.
			_session = new TSqlSession(_server, _database);
		}

		public void Close()
		{
			if (_session != null)
				_session.Close();
			_session = null;
		}

		public SqlCommand CreateCommand()
		{
			return new SqlCommand { Connection = this };
		}

		internal List<TSqlResult> Execute(SqlCommand cmd, out int affected)
		{
			if (_session == null)
				throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
			try
			{
				return _session.Current.Execute(cmd.CommandText, cmd.Parameters.Values, out affected);
			}
			catch (TSqlError e)
			{
				throw new SqlException(e);
			}
		}
	}

	public sealed class SqlParameterCollection
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public int Count => Values.Count;

		public void AddWithValue(string parameterName, object value)
		{
			Values[parameterName] = value;
		}
	}

	public sealed class SqlCommand
	{
		public SqlCommand()
		{
		}

		public SqlCommand(string cmdText)
		{
			CommandText = cmdText;
		}

		public string CommandText { get; set; }
		public SqlConnection Connection { get; set; }
		public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

		public int ExecuteNonQuery()
		{
			// With no Connection set this throws NullReferenceException; SqlClient throws
			// InvalidOperationException for a connection that was never set.
			Connection.Execute(this, out int affected);
			return affected;
		}

		public object ExecuteScalar()
		{
			List<TSqlResult> results = Connection.Execute(this, out _);
			return results.Count > 0 && results[0].Rows.Count > 0 ? results[0].Rows[0][0] : null;
		}

		public SqlDataReader ExecuteReader()
		{
			List<TSqlResult> results = Connection.Execute(this, out int affected);
			// Only the first result set is kept and NextResult always gives false, while
			// SqlClient's NextResult moves on to any later set.
			return new SqlDataReader(results.Count > 0 ? results[0] : new TSqlResult { Names = new string[0] }, affected);
		}
	}

	/// <summary>A forward-only reader over a result set read to the end.</summary>
	public sealed class SqlDataReader : IDataReader
	{
		private readonly TSqlResult _result;
		private int _position = -1;

		internal SqlDataReader(TSqlResult result, int affected)
		{
			_result = result;
			RecordsAffected = affected;
		}

		public object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public object this[int i]
		{
			get { return GetValue(i); }
		}

		public bool Read()
		{
			return ++_position < _result.Rows.Count;
		}

		public bool IsClosed { get; private set; }
		public int RecordsAffected { get; }
		public int Depth => 0;
		public int FieldCount => _result.Names.Length;

		public void Close()
		{
			IsClosed = true;
		}

		public void Dispose()
		{
			Close();
		}

		public bool NextResult() => false;
		public DataTable GetSchemaTable() => null;
		public string GetName(int i) => _result.Names[i];

		public int GetOrdinal(string name)
		{
			int i = Array.FindIndex(_result.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
			if (i < 0)
				throw new IndexOutOfRangeException(name);
			return i;
		}

		public object GetValue(int i)
		{
			if (_position < 0 || _position >= _result.Rows.Count)
				throw new InvalidOperationException("Invalid attempt to read when no data is present.");
			return _result.Rows[_position][i];
		}

		public int GetValues(object[] values)
		{
			int n = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < n; i++)
				values[i] = GetValue(i);
			return n;
		}

		public bool IsDBNull(int i) => GetValue(i) == DBNull.Value;
		public Type GetFieldType(int i) => typeof(object);
		public string GetDataTypeName(int i) => GetFieldType(i).Name;
		/// <summary>
		/// These getters convert any value with Convert; SqlClient throws InvalidCastException
		/// unless the column already has the requested type.
		/// </summary>
		public bool GetBoolean(int i) => Convert.ToBoolean(GetValue(i));
		public byte GetByte(int i) => Convert.ToByte(GetValue(i));
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
		public char GetChar(int i) => Convert.ToChar(GetValue(i));
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
		public IDataReader GetData(int i) => throw new NotSupportedException();
		public DateTime GetDateTime(int i) => Convert.ToDateTime(GetValue(i));
		public decimal GetDecimal(int i) => Convert.ToDecimal(GetValue(i));
		public double GetDouble(int i) => Convert.ToDouble(GetValue(i));
		public float GetFloat(int i) => Convert.ToSingle(GetValue(i));
		public Guid GetGuid(int i) => Guid.Parse(GetValue(i).ToString());
		public short GetInt16(int i) => Convert.ToInt16(GetValue(i));
		public int GetInt32(int i) => Convert.ToInt32(GetValue(i));
		public long GetInt64(int i) => Convert.ToInt64(GetValue(i));
		public string GetString(int i) => Convert.ToString(GetValue(i));
	}
}
