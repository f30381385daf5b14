/*
 * The program's entry point and the platform call that checks the strong-name signature of an
 * assembly (mscoree's StrongNameSignatureVerificationEx).
 */
using System.Runtime.InteropServices;

namespace HibernatingRhinos.Profiler.Client
{
	public static class HostProgram
	{
		[DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
		public static extern bool StrongNameSignatureVerificationEx(string wszFilePath, bool fForceVerification, ref bool pfWasVerified);
	}
}
