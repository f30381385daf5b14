/*
 * Opens the source file of a stack frame: with the program the system links to the file, or
 * with the editor the user named, given the file and line.
 */
using System.Diagnostics;
using HibernatingRhinos.Profiler.Appender.StackTraces;

namespace HibernatingRhinos.Profiler.BackEnd
{
	public static class OpenFileProcessor
	{
		public static void OpenFile(StackTraceFrame frame, bool defaultEditor, string editorPath)
		{
			if (defaultEditor || string.IsNullOrEmpty(editorPath))
				Process.Start(frame.File);
			else
				Process.Start(editorPath, "\"" + frame.File + "\" " + frame.Line);
		}
	}
}
