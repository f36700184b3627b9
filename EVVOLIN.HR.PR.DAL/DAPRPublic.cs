/*
 * Answers yes/no questions about the payroll account's state by running fixed SQL through the
 * static helpers of MngDataAccess, and sets three flag rows in accinformation. Queries take two
 * routes: the ADODB connection given to MngDataAccess.SetU8Cnn (ExecuteScalar, ExecuteReadRow,
 * ExecuteByVBADO) and the SqlClient connection that GetCnn builds from the login object (the
 * DotNetAdo calls). Both the connection and the login must therefore be set before these methods
 * run. Flags are stored as the strings true or false in rows keyed by csysid wa and a cname, and
 * read back ignoring case. The class keeps no state of its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using ADODB;
using EVVOLIN.HR.PR.Model;

namespace EVVOLIN.HR.PR.DAL
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class DAPRPublic
	{

		/// <summary>
		/// Counts distinct cPsn_Num among WA_Psn rows with bprcal = 1 through ExecuteReadRow, and
		/// returns false only when that count exceeds 40. An empty result comes back as -1, so it
		/// passes, and so does a count of exactly 40.
		/// </summary>
		public bool DemoCheckPsn()
		{
			string SQLString = "SELECT cPsn_Num FROM WA_Psn where bprcal = 1 GROUP BY cPsn_Num";
			if(MngDataAccess.ExecuteReadRow(SQLString)>40)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs the same distinct-month count on three tables in turn and returns false as soon as
		/// one has 4 or more months. For example, 3 months in WA_PRDetail and 4 in WA_PRWGDetail
		/// fail at the second query, and wa_prassignresult is never read.
		/// </summary>
		public bool DemoCheckMonth()
		{
			string SQLString = "SELECT distinct iMonth FROM WA_PRDetail GROUP BY iMonth";
			if(MngDataAccess.ExecuteReadRow(SQLString)>=4)
			{
				return false;
			}
			SQLString = "SELECT distinct iMonth FROM WA_PRWGDetail GROUP BY iMonth";
			if(MngDataAccess.ExecuteReadRow(SQLString)>=4)
			{
				return false;
			}
			SQLString = "SELECT distinct iMonth FROM wa_prassignresult GROUP BY iMonth";
			if(MngDataAccess.ExecuteReadRow(SQLString)>=4)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads bClosing for the PR row of this account and year over the SqlClient connection. A
		/// missing row gives null and so false. A NULL column arrives as DBNull, whose ToString is
		/// empty, so it counts as true along with 1 and true.
		/// </summary>
		public bool CheckThisYearOver(string cIYear, string cAcc_ID)
		{
			try
			{
				SqlCommand cmd = new SqlCommand("select bClosing from ufsystem..ua_account_sub where csub_id = 'PR' and cacc_id = @cAcc_ID and iyear = @iYear");
				cmd.Parameters.AddWithValue("@cAcc_ID", (object)cAcc_ID ?? DBNull.Value);
				cmd.Parameters.AddWithValue("@iYear", (object)cIYear ?? DBNull.Value);
				object isNewPeriod = MngDataAccess.ExecuteScalarByDotNetAdo(cmd);
				if(isNewPeriod == null)
				{
					return false;
				}

				if(isNewPeriod.ToString() == "1" || isNewPeriod.ToString().ToLower() == "true" || isNewPeriod.ToString().ToLower() == "" )
					return true;

				return false;
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Returns true when the account has no PR year earlier than cIYear. Otherwise it returns
		/// true only when the previous year's closing flag is something other than 0, false or
		/// empty.
		/// </summary>
		public bool CheckLastYearOver(string cIYear, string cAcc_ID)
		{
			try
			{
				// min(iyear) finds the account's first PR year. Both that value and cIYear go
				// through Convert.ToInt16, so cIYear must be a numeric string.
				SqlCommand cmd = new SqlCommand("select min(iyear) from ufsystem..ua_account_sub where csub_id = 'PR' and cacc_id = @cAcc_ID");
				cmd.Parameters.AddWithValue("@cAcc_ID", (object)cAcc_ID ?? DBNull.Value);
				object year = MngDataAccess.ExecuteScalarByDotNetAdo(cmd);
				if(year == null)
				{
					return false;
				}

				if(Convert.ToInt16(year) <  Convert.ToInt16(cIYear))
				{
					cmd = new SqlCommand("select bclosing from ufsystem..ua_account_sub where csub_id = 'pr' and cacc_id = @cAcc_ID and iyear = @iYear");
					cmd.Parameters.AddWithValue("@cAcc_ID", (object)cAcc_ID ?? DBNull.Value);
					// The previous year is computed as a number and then passed back as a string.
					cmd.Parameters.AddWithValue("@iYear", Convert.ToString(Convert.ToInt16(cIYear) - 1));
					year = MngDataAccess.ExecuteScalarByDotNetAdo(cmd);
					if(year == null)
					{
						return false;
					}

					// Unlike CheckThisYearOver, here an empty or DBNull flag means the year is not
					// closed.
					if(year.ToString() == "0" || year.ToString().ToLower() == "false" || year.ToString().ToLower() == "")
					{
						return false;
					}
				}
				
				return true;
			}
			catch(Exception e)
			{
				throw e;
			}
		}
		/// <summary>
		/// Looks up the accinformation value named d + SysID + NatureDate; for example, SysID WA
		/// gives cName dWANatureDate. isnull turns a NULL value into an empty string, and a missing
		/// row also returns an empty string.
		/// </summary>
		public string GetStartDate(string SysID)
		{			
			SqlCommand cmd = new SqlCommand("SELECT isnull(cvalue,'') FROM Accinformation WHERE cSysID = @cSysID AND cName = @cName");
			cmd.Parameters.AddWithValue("@cSysID", (object)SysID ?? DBNull.Value);
			cmd.Parameters.AddWithValue("@cName", "d" + SysID + "NatureDate");
			try
			{
				object o = MngDataAccess.ExecuteScalarByDotNetAdo(cmd);
				if(o == null)
					return "";
				else
					return o.ToString();
			}
			catch( Exception e )
			{
				throw e;
			}
		}

		public bool PRFromFC()
		{
			// Goes through the SqlClient connection, while the flag readers below use the ADODB
			// one. Only a value equal to true, ignoring case, returns true.
			string SQLString = " select cvalue from accinformation where cSysID='WA' and cName='bPRFromFC'";
			string retValue = MngDataAccess.ExecuteScalarByDotNetAdo(SQLString).ToString();
			if(retValue.ToLower() == "true")
				return true;
			else
				return false;
		}

		public bool PriceCanModify()
		{
			string ret = MngDataAccess.ExecuteScalar("select cvalue from accinformation where csysid = 'wa' and cname = 'bPriceCanModify' ").ToString();
			if(ret.ToLower() == "true")
				return true;
			else
				return false;
		}

		/// <summary>
		/// Writes the lowercase literal that PriceCanModify reads back with its case-insensitive
		/// check, over the ADODB connection.
		/// </summary>
		public void SetPriceCanModify(bool bValue)
		{
			if(bValue)
				MngDataAccess.ExecuteByVBADO("update accinformation set cvalue = 'true' where csysid = 'wa' and cname = 'bPriceCanModify'");
			else
				MngDataAccess.ExecuteByVBADO("update accinformation set cvalue = 'false' where csysid = 'wa' and cname = 'bPriceCanModify'");
		}

		#region 开始计量
		public bool PRIsStart()
		{
			string ret = MngDataAccess.ExecuteScalar("select cvalue from accinformation where csysid = 'wa' and cname = 'bPRIsStart' ").ToString();
			if(ret.ToLower() == "true")
				return true;
			else
				return false;
		}
        
		/// <summary>
		/// Same pattern as SetPriceCanModify for the bPRIsStart row. An update that matches no row
		/// changes nothing and raises no error.
		/// </summary>
		public void SetPRStart(bool bValue)
		{
			if(bValue)
				MngDataAccess.ExecuteByVBADO("update accinformation set cvalue = 'true' where csysid = 'wa' and cname = 'bPRIsStart'");
			else
				MngDataAccess.ExecuteByVBADO("update accinformation set cvalue = 'false' where csysid = 'wa' and cname = 'bPRIsStart'");
		}

		/// <summary>
		/// This pair mirrors the PR start pair, keyed by cname bWGIsStart.
		/// </summary>
		public bool WGIsStart()
		{
			string ret = MngDataAccess.ExecuteScalar("select cvalue from accinformation where csysid = 'wa' and cname = 'bWGIsStart' ").ToString();
			if(ret.ToLower() == "true")
				return true;
			else
				return false;
		}

		public void SetWGStart(bool bValue)
		{
			if(bValue)
				MngDataAccess.ExecuteByVBADO("update accinformation set cvalue = 'true' where csysid = 'wa' and cname = 'bWGIsStart'");
			else
				MngDataAccess.ExecuteByVBADO("update accinformation set cvalue = 'false' where csysid = 'wa' and cname = 'bWGIsStart'");
		}
		#endregion

	}
}
