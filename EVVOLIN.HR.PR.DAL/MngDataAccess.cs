/*
 * Holds the process-wide database state in statics and sends SQL down two stacks. The first is the
 * ADODB connection handed in through SetU8Cnn; ExecuteByVBADO, ExecuteScalar, ExecuteReader and
 * ExecuteReadRow use it through the SQLHelper base. The second is a SqlClient connection that
 * GetCnn creates lazily: it reads UfDbName from the login object by reflection, rewrites it with
 * GetSqlConnStr and caches the result in mCnn. The DotNetAdo methods open that shared connection
 * when it is closed. The non-query and scalar ones close it again in finally, while the reader
 * ones return with it open for the reader.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Data.SqlClient;
using ADODB;
using EVVOLIN.HR.PR.Model;
using EVVOLIN.HR.PR.Reflection;

namespace EVVOLIN.HR.PR.DAL
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class MngDataAccess:SQLHelper
	{
		//data
		private static ADODB.Connection _u8Cnn; 		
		/// <summary>
		/// Login object of unshown type. GetCnn and GetCurrentUserID read its UfDbName and cUserId
		/// properties by reflection.
		/// </summary>
		private static object _u8Login;

		/// <summary>
		/// Assigned only by GetCnn while it is still null, so the first connection string is kept
		/// even if SetU8Login is called again later.
		/// </summary>
		private static SqlConnection mCnn = null;

		#region 属性
		public static object U8Login
		{
			get
			{
				return _u8Login;
			}
			set
			{
				_u8Login = value;
			}
		}
		public static ADODB.Connection U8Cnn
		{
			get
			{
				return _u8Cnn;
			}
			set
			{
				_u8Cnn = value;
			}
		}
		#endregion

		#region 方法
		public static void SetU8Login(object login)
		{
			U8Login = login;
		}

		/// <summary>
		/// The cast is unchecked, so a non-ADODB object throws InvalidCastException here. The
		/// 1200-second CommandTimeout applies to every command run on this connection.
		/// </summary>
		public static void SetU8Cnn(object cnn)
		{
			_u8Cnn = (ADODB.Connection)cnn;
			_u8Cnn.CommandTimeout = 1200;
		}

        public static void ExecuteByVBADO(string sqlStr)
		{
			try
			{
				ExecuteNonQuery(_u8Cnn, sqlStr);
			}
			catch(Exception e)
			{
				throw e;
			}			
		}

		/// <summary>
		/// Opens the shared connection only if it is Closed, runs the text, and closes the
		/// connection in finally, so the next call reopens it.
		/// </summary>
		public static void ExecuteByDotNetAdo(string sqlStr)
		{
			if(GetCnn().State == ConnectionState.Closed)
				GetCnn().Open();
			SqlCommand cmd = GetCnn().CreateCommand();
			try
			{
				cmd.CommandText = sqlStr;
				cmd.ExecuteNonQuery();
			}
			catch(System.Exception e)
			{
				throw e;
			}
			finally
			{
				GetCnn().Close();
			}
		}

		/// <summary>
		/// Overwrites the caller's cmd.Connection with the shared connection before running it.
		/// </summary>
		public static void ExecuteByDotNetAdo(SqlCommand cmd)
		{
			if(GetCnn().State == ConnectionState.Closed)
				GetCnn().Open();
			cmd.Connection = GetCnn();
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch(SqlException e)
			{
				throw e;
			}
			finally
			{
				GetCnn().Close();
			}
		}

		public static object ExecuteScalar(string sqlStr)
		{
			try
			{
                return ExecuteScalar(_u8Cnn, sqlStr);
			}
			catch( Exception e )
			{
				throw e;
			}
		}
		/// <summary>
		/// SqlCommand.ExecuteScalar gives null when no row comes back and DBNull when the first
		/// column is NULL. Callers test for these two cases separately.
		/// </summary>
		public static object ExecuteScalarByDotNetAdo(SqlCommand cmd)
		{
			if(GetCnn().State == ConnectionState.Closed)
				GetCnn().Open();
			cmd.Connection = GetCnn();
			object result;
			try
			{
				result = cmd.ExecuteScalar();
			}
			catch(SqlException e)
			{
				throw e;
			}
			finally
			{
				GetCnn().Close();
			}
			return result;
		}
		public static object ExecuteScalarByDotNetAdo(string sqlStr)
		{
			if(GetCnn().State == ConnectionState.Closed)
				GetCnn().Open();
			object result;
			SqlCommand cmd = GetCnn().CreateCommand();
			try
			{
				cmd.CommandText = sqlStr;
				result = cmd.ExecuteScalar();
			}
			catch(System.Exception e)
			{
				throw e;
			}
			finally
			{
				GetCnn().Close();
			}
			return result;
		}

		public static Recordset ExecuteReader(string sqlStr)
		{
			try
			{
                return ExecuteReader(_u8Cnn, sqlStr);
			}
			catch(Exception e)
			{
				throw e;
			}		
		}

		/// <summary>
		/// There is no close in finally, so the shared connection stays open for the returned
		/// reader.
		/// </summary>
		public static SqlDataReader ExecuteReaderByDotNetAdo(string sqlStr)
		{			
			if(GetCnn().State == ConnectionState.Closed)
				GetCnn().Open();
			SqlDataReader reader;
			SqlCommand cmd = GetCnn().CreateCommand();
			try
			{
				cmd.CommandText = sqlStr;
				reader = cmd.ExecuteReader();
			}
			catch(System.Exception e)
			{
				throw e;
			}
			finally
			{
			}
			return reader;
		}

		public static SqlDataReader ExecuteReaderByDotNetAdo(SqlCommand cmd)
		{			
			if(GetCnn().State == ConnectionState.Closed)
				GetCnn().Open();
			cmd.Connection = GetCnn();
			SqlDataReader reader;
			try
			{
				reader = cmd.ExecuteReader();
			}
			catch(SqlException e)
			{
				throw e;
			}
			finally
			{
			}
			return reader;
		}

		/// <summary>
		/// Returns RecordCount when the recordset has at least one row and -1 when it is empty.
		/// Limit checks such as &gt; 40 or &gt;= 4 therefore treat an empty result as within the
		/// limit.
		/// </summary>
		public static long ExecuteReadRow(string sqlStr)
		{
			try
			{
				Recordset rs;
				rs = ExecuteReader(_u8Cnn,sqlStr);
				
				if( !rs.EOF && !rs.BOF  )
					return rs.RecordCount;
				else
					return -1;
			}
			catch( Exception e )
			{
				throw e;
			}
		}

		/// <summary>
		/// The first call builds the connection from the login's UfDbName; every later call returns
		/// the same instance.
		/// </summary>
		public static SqlConnection GetCnn()
		{
			if(mCnn == null)
			{
				ReflectionBinding binding =  new ReflectionBinding("U8login.clsLogin",false);
				binding.ClassValue = _u8Login;
				string dbName = binding.GetProperty("UfDbName",null).ToString();
				string sqlConnStr = GetSqlConnStr(dbName);
				mCnn = new SqlConnection(sqlConnStr);
			}
			return mCnn;
		}
		public static string GetCurrentUserID()
		{
			ReflectionBinding binding =  new ReflectionBinding("U8login.clsLogin",false);
			binding.ClassValue = U8Login;
			return binding.GetProperty("cUserId",null).ToString();
		}

		/// <summary>
		/// Rebuilds an OLE DB style string as a SqlClient string. Keys are found in an uppercased
		/// copy, but values are cut from the original, so their case is kept. For example, Data
		/// Source=S;User ID=U;Password=P;Initial Catalog=C gives Persist Security
		/// Info=true;server=S; User ID=U; Password=P; database=C;Connection Reset=FALSE. Initial
		/// Catalog runs to the end of the string, so it must be the last key.
		/// </summary>
		private static string GetSqlConnStr(string OLEDBConnStr)
		{
			string SQLConnStr = OLEDBConnStr;
			OLEDBConnStr = OLEDBConnStr.ToUpper();	
			string ReturnStr = "";
			string Datasource = "";

			Int32 S;
			Int32 E;

			S = OLEDBConnStr.IndexOf("SOURCE=",1)+7;
			E = OLEDBConnStr.IndexOf(";" ,S );
			Datasource = SQLConnStr.Substring( S, E - S );

			string UID = "";
			S = OLEDBConnStr.IndexOf("USER ID=",1)+8;
			// InStrA skips a semicolon inside double quotes, so a quoted user ID or password may
			// contain one.
			E = InStrA(OLEDBConnStr, ";", S );
			UID = SQLConnStr.Substring( S, E - S );

			string Password = "";
			S = OLEDBConnStr.IndexOf("PASSWORD=",1)+9;
			E = InStrA( OLEDBConnStr, ";", S );
			Password = SQLConnStr.Substring( S, E - S );

			string InitialCatalog = "";
			S = OLEDBConnStr.IndexOf("CATALOG=",1)+8;
			E = OLEDBConnStr.Length;
			InitialCatalog = SQLConnStr.Substring( S, E - S );
						
			ReturnStr = "Persist Security Info=true;server=" + Datasource;
			
			ReturnStr = ReturnStr + "; User ID=" + UID;
			ReturnStr = ReturnStr + "; Password=" + Password;
			ReturnStr = ReturnStr + "; database=" + InitialCatalog +";Connection Reset=FALSE";

			// When present, the whole Current Language=value segment is copied as it stands into
			// the result.
			S = OLEDBConnStr.IndexOf("CURRENT LANGUAGE=");
			if(S >= 0 )
			{
				E = InStrA(OLEDBConnStr, ";", S );
				if( E == -1 )
					E = OLEDBConnStr.Length;

				string lang = SQLConnStr.Substring( S, E - S) ;

				ReturnStr = ReturnStr + "; " + lang ;
			}

			return ReturnStr;
		}

		/// <summary>
		/// Returns the index of the first match of find at or after Start that lies outside double
		/// quotes, counting quotes from Start. For example, with Start at the quote in "a;b";X, the
		/// inner semicolon is skipped and the one after the closing quote is returned. The result
		/// is -1 if find never occurs, no match is found or any exception is thrown.
		/// </summary>
		public static int InStrA(string Expression , string find , int Start)
		{
			try
			{
				if (Expression.IndexOf(find )<0)
					return -1;

				int quoteCount = 0;

				for(int i=Start;i<Expression.Length;i++)
				{
					if (Expression.Substring(i,1) == "\"")
					{
						quoteCount ++; 
					}
						
					else
					{
						if (i + find.Length > Expression.Length)
							return -1;
					
						if (Expression.Substring( i,find.Length) == find)
						{
							if (quoteCount %2 ==0)
							{
								return i;
							}
						}
					}
				}
				return -1;
			}
			catch
			{
				return -1;
			}
		}

		#endregion

	}
}
