using System;
using System.IO;
using EVVOLIN.HR.PR.DAL;
using EVVOLIN.HR.PR.Example;
using Xunit;

// MngDataAccess holds the host's login and connection statically, as in the host: one database at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVOLIN.HR.PR.Tests
{
	/// <summary>
	/// A fresh database made from the host and module scripts, opened the way the host does (SetU8Login, SetU8Cnn).
	/// </summary>
	public sealed class Database : IDisposable
	{
		/// <summary>
		/// One folder per test process; it is removed first so each run builds its database from
		/// the scripts afresh.
		/// </summary>
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "prtest-" + Environment.ProcessId);
		public readonly ADODB.Connection Cnn;

		public Database()
		{
			if (Directory.Exists(Folder))
				Directory.Delete(Folder, true);
			// Builds the database and sets the host's login and connection; Cnn is that
			// connection.
			Cnn = PieceRateHost.Start(Folder);
		}

		/// <summary>Runs T-SQL on the host's connection, for a test's own rows.</summary>
		public void Exec(string sql)
		{
			MngDataAccess.ExecuteByVBADO(sql);
		}

		public object Scalar(string sql)
		{
			return MngDataAccess.ExecuteScalar(sql);
		}

		public void Dispose()
		{
			// the DAL keeps its SqlClient connection statically, as the host process does: close it with the database
			MngDataAccess.GetCnn().Close();
			Cnn.Close();
		}
	}
}
