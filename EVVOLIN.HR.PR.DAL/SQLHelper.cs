/*
 * Thin static wrappers over an ADODB.Connection that the derived MngDataAccess calls with its
 * stored connection. They run a statement, return a recordset or read the first field of the first
 * row. Each passes the SQL text directly to Connection.Execute with an options value of 0 and
 * rethrows any error.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using ADODB;
namespace EVVOLIN.HR.PR.DAL
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public abstract class SQLHelper
	{
		// sql exec for interface exec by vb.net adoDB connect exec sql
		protected static void ExecuteNonQuery(ADODB.Connection conn, string sqlStr)
		{
			try
			{
				object objR;
				int intOpt =0;
				conn.Execute( sqlStr, out objR, intOpt);
			}
			catch(Exception e)
			{
				throw e;
			}			
		}

		/// <summary>
		/// The recordset is returned open, and closing it is up to the caller.
		/// </summary>
		protected static Recordset ExecuteReader(ADODB.Connection u8Cnn, string sqlStr)
		{
			try
			{
				Recordset rs;
				object objR;

				rs = u8Cnn.Execute( sqlStr, out objR, 0);
				
				return rs;
			}
			catch(Exception e)
			{
				throw e;
			}		
		}

		/// <summary>
		/// Reads only the first column of the first row and returns null for an empty result. The
		/// recordset is closed here before the value is returned.
		/// </summary>
		protected static object ExecuteScalar(ADODB.Connection u8Cnn, string sqlStr)
		{
			try
			{
				object o;

				Recordset rs;
				object objR;

				rs = u8Cnn.Execute( sqlStr, out objR, 0 );

				if( !rs.EOF && !rs.BOF )
				{
					rs.MoveFirst();
					//返回第一行第一列的值
					o = rs.Fields[0].Value; 
				}
				    
				else
					o = null;

				if( rs.State == ((int)ADODB.ObjectStateEnum.adStateOpen) )
					rs.Close();

				return o;
			}
			catch( Exception e )
			{
				throw e;
			}
		}

		/// <summary>
		/// Sets text, type and connection, then appends the parameters in array order; a null array
		/// adds none.
		/// </summary>
		protected static void PrepareCommand( 
			ref ADODB.Command cmd, 
			ADODB.Connection conn, 
			ADODB.CommandTypeEnum cmdType,
			string cmdText, 
			ADODB.ParameterClass[] cmdParms )
		{
			cmd.CommandText = cmdText;
			cmd.CommandType = cmdType;
			cmd.ActiveConnection = conn;

			if (cmdParms != null)
			{
				foreach (ADODB.Parameter parameter in cmdParms)
				{
					cmd.Parameters.Append( parameter );
				}
			}
		}

	}
}
