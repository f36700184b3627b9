/*
 * Appends a timestamped text entry to Result.Log, a path resolved against the process's current
 * working directory; each call opens the file in append mode, writes, and closes it.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// Log 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    public class Log
	{
		public Log()
		{
		}

		public static void Append(string content)
		{
			StreamWriter log=new StreamWriter("Result.Log",true);
			log.WriteLine(System.DateTime.Today.ToString() + " " + System.DateTime.Now.ToLongTimeString() + '\n' + '\r');
			log.WriteLine(content + '\n' + '\r');
			log.WriteLine(23);
			log.Close();

		}
	}
}
