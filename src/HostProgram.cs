/*
 * The program's entry point and the platform call that checks the strong-name signature of an
 * assembly (mscoree's StrongNameSignatureVerificationEx).
 */
using System;
using System.Runtime.InteropServices;
using HibernatingRhinos.Profiler.Client.Startup;

namespace HibernatingRhinos.Profiler.Client
{
	public static class HostProgram
	{
		/// <summary>
		/// The arguments pick the start: the GUI, command-line mode, a shutdown request or the usage.
		/// </summary>
		[STAThread]
		public static int Main(string[] args)
		{
			return StartupParser.ParseCommandLineArguments(args).Execute();
		}

		[DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
		public static extern bool StrongNameSignatureVerificationEx(string wszFilePath, bool fForceVerification, ref bool pfWasVerified);
	}
}
