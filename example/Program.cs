/*
 * Plays the host ERP for a demo. It opens the account-set database in the given folder, building
 * it from scripts when its file is absent, and hands a login object and the ADODB connection to
 * MngDataAccess. It then prints the salary categories, the piece-rate elements and the current
 * user.
 */
using System;
using System.IO;
using EVVOLIN.HR.PR.DAL;
using EVVOLIN.HR.PR.Model;

namespace EVVOLIN.HR.PR.Example
{
	/// <summary>
	/// 扮演宿主ERP：打开账套数据库（新目录时按脚本建库），创建登录对象和ADODB连接，交给DAL
	/// </summary>
	public static class PieceRateHost
	{
		public const string AccID = "001";
		public const string Year = "2026";
		public const string Database = "UFDATA_" + AccID + "_" + Year;

		/// <summary>
		/// 打开目录中的账套数据库（目录中没有时按宿主脚本、模块脚本新建），把登录对象和连接交给MngDataAccess
		/// </summary>
		public static ADODB.Connection Start(string folder)
		{
			Directory.CreateDirectory(folder);
			string oledb = "Provider=SQLOLEDB;Data Source=" + Path.GetFullPath(folder) + ";User ID=sa;Password=;Initial Catalog=" + Database;
			// Database evaluates to UFDATA_001_2026. A folder without UFDATA_001_2026.db counts as
			// new and gets host.sql, then module.sql, both read from the sql folder beside the
			// program.
			bool isNew = !File.Exists(Path.Combine(folder, Database + ".db"));
			ADODB.Connection cnn = new ADODB.Connection();
			cnn.Open(oledb);
			if (isNew)
			{
				object affected;
				foreach (string script in new[] { "host.sql", "module.sql" })
					cnn.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", script)), out affected, 0);
			}
			U8login.clsLogin login = new U8login.clsLogin();
			login.UfDbName = oledb;
			login.cAcc_Id = AccID;
			login.cIYear = Year;
			login.cUserId = "demo";
			// Both the login and the connection are registered before Main creates any DAL object.
			MngDataAccess.SetU8Login(login);
			MngDataAccess.SetU8Cnn(cnn);
			return cnn;
		}

		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("用法: EVVOLIN.HR.PR.Example <数据库目录>");
				// Exit code 2 for a wrong argument count, 0 after a full run.
				return 2;
			}
			ADODB.Connection cnn = Start(args[0]);
			DAWGAssignProcess da = new DAWGAssignProcess();
			Console.WriteLine("工资类别:");
			foreach (GZNum gz in da.GetGZNum())
				Console.WriteLine("  " + gz.GZCode + " " + gz.GZName);
			Console.WriteLine("计件要素:");
			PRFields elements;
			Result r = new DAPRElement().GetPRField(out elements);
			if (!r.Success)
				Console.WriteLine("  " + r.ExceptionMsg);
			else
				foreach (PRElement e in elements)
					Console.WriteLine("  " + e.Code + " " + e.Name + " 类型" + e.EleType);
			Console.WriteLine("当前用户: " + MngDataAccess.GetCurrentUserID());
			cnn.Close();
			return 0;
		}
	}
}
