/*
 * Checks that an assembly file can be loaded by actually loading it. Any failure is logged and
 * then passed to the callback instead of being thrown, and a successful load never calls the
 * callback.
 */
using System;
using System.Reflection;
using log4net;


namespace HibernatingRhinos.Profiler.Client.Extensions
{
	public static class LoadAssemblyUtil
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(LoadAssemblyUtil).FullName);

		public static void VerifyThatAssemblyCanBeLoaded(string fullPathToAssembly, Action<Exception> exceptionCallback)
		{
			try {
				Assembly.LoadFrom(fullPathToAssembly);
			}
			catch (BadImageFormatException ex) {
				// A bad image format gets a new exception that hints at a 32/64-bit mismatch and
				// keeps the original exception as its inner exception.
				var newException = new InvalidOperationException(string.Format("It seems like you're trying to load the x86 version of '{0}' assembly.", fullPathToAssembly) +
																Environment.NewLine + //new line 
																"Please try to load the x64 version of this assembly.",
																ex);
				Log.Error(newException);

				exceptionCallback(newException);
			}
			catch (Exception ex) {
				Log.Error(ex);
				exceptionCallback(ex);
			}
		}
	}
}
