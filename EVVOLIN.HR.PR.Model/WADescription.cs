/*
 * Identifies the subsystem: SubID is the constant "PR". SubName passes a fixed resource identifier
 * to MngMultiLan.LoadID on every read and returns the result, letting any exception reach the
 * caller.
 */
using System;
using System.Runtime.InteropServices;
using EVVOLIN.HR.PR.MultiLan;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// Summary description for WADescription.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class WADescription
	{
        private const string _subID="PR";
        private const string _subName = "EVVOLIN.HR.WA.MODEL.wadescription.00001";
		public string SubID
		{
			get {return _subID;}
		}

		public string SubName
		{
			get {
                try
                {
                    return MngMultiLan.LoadID(_subName); 
                }
                catch (Exception ex)
                {
                    throw ex;
                } 
            }
		}

	}

}
