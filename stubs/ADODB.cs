// Stand-in for ADODB (Microsoft ActiveX Data Objects 2.x interop), the host ERP's connection object.
// Called members only, over the SQL Server stand-in in SqlServer.cs. The connection string is the
// OLE DB one the host uses: "Provider=SQLOLEDB;Data Source=<folder>;User ID=..;Password=..;Initial Catalog=<db>".
using System;
using System.Collections.Generic;
using System.Data.Common;
using SqlServerStandIn;

namespace ADODB
{
	public enum ObjectStateEnum
	{
		adStateClosed = 0,
		adStateOpen = 1
	}

	public enum CommandTypeEnum
	{
		adCmdText = 1
	}

	public interface Parameter
	{
	}

	public class ParameterClass : Parameter
	{
	}

	public class Parameters : List<Parameter>
	{
		public void Append(object parameter)
		{
			Add((Parameter)parameter);
		}
	}

	public class Command
	{
		public string CommandText { get; set; }
		public CommandTypeEnum CommandType { get; set; }
		public Connection ActiveConnection { get; set; }
		public Parameters Parameters { get; } = new Parameters();
	}

	public class Connection
	{
		private TSqlSession _session;

		public int CommandTimeout { get; set; }

		public void Open(string connectionString)
		{
			var cs = new DbConnectionStringBuilder { ConnectionString = connectionString };
			// Only Data Source and Initial Catalog are read. Provider, User ID and Password are
			// ignored in this stub, unlike ADO, which hands them to the provider.
			_session = new TSqlSession((string)cs["Data Source"], (string)cs["Initial Catalog"]);
		}

		public void Close()
		{
			_session.Close();
		}

		/// <summary>
		/// The options argument is ignored and only the first result set is kept. ADO instead reads
		/// options as command type and execution flags, and offers further result sets through
		/// NextRecordset.
		/// </summary>
		public Recordset Execute(string commandText, out object recordsAffected, int options)
		{
			List<TSqlResult> results = _session.Current.Execute(commandText, null, out int affected);
			recordsAffected = affected;
			return new Recordset(results.Count > 0 ? results[0] : null);
		}

		public int BeginTrans()
		{
			_session.BeginTrans();
			return 1;
		}

		public void CommitTrans()
		{
			_session.CommitTrans();
		}

		public void RollbackTrans()
		{
			_session.RollbackTrans();
		}
	}

	public class Field
	{
		private readonly Recordset _rs;
		private readonly int _index;

		internal Field(Recordset rs, int index)
		{
			_rs = rs;
			_index = index;
		}

		public object Value
		{
			get { return _rs.Current[_index]; }
		}
	}

	public class Fields
	{
		private readonly Recordset _rs;

		internal Fields(Recordset rs)
		{
			_rs = rs;
		}

		public Field this[object index]
		{
			get
			{
				if (index is string name)
				{
					int i = Array.FindIndex(_rs.Result.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
					if (i < 0)
						throw new IndexOutOfRangeException("Item cannot be found in the collection: " + name);
					return new Field(_rs, i);
				}
				return new Field(_rs, Convert.ToInt32(index));
			}
		}
	}

	/// <summary>A static, client-side recordset: every row is read, so RecordCount is exact.</summary>
	public class Recordset
	{
		internal readonly TSqlResult Result;
		private int _position;
		private int _state;

		public Recordset()
		{
		}

		internal Recordset(TSqlResult result)
		{
			Result = result;
			_state = result == null ? 0 : 1;
		}

		internal object[] Current
		{
			get
			{
				if (EOF || BOF)
					throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
				return Result.Rows[_position];
			}
		}

		public bool EOF
		{
			get { return Result == null || _position >= Result.Rows.Count; }
		}

		public bool BOF
		{
			get { return Result == null || Result.Rows.Count == 0; }
		}

		public int RecordCount
		{
			get { return Result == null ? -1 : Result.Rows.Count; }
		}

		public int State
		{
			get { return _state; }
		}

		public Fields Fields
		{
			get { return new Fields(this); }
		}

		public void MoveFirst()
		{
			if (BOF)
				throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
			_position = 0;
		}

		public void MoveNext()
		{
			if (EOF)
				throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
			_position++;
		}

		public void Close()
		{
			_state = 0;
		}
	}
}
