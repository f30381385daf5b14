/*
 * The stack trace of a statement as the client reads it: the frames the appender captured, each
 * marked with whether its source file exists on this machine.
 */
using System;
using System.IO;

namespace HibernatingRhinos.Profiler.Appender.StackTraces
{
	[Serializable]
	public class StackTraceInfo
	{
		public StackTraceFrame[] Frames { get; set; }
	}

	[Serializable]
	public class StackTraceFrame
	{
		public string Type { get; set; }
		public string Method { get; set; }
		public string File { get; set; }
		public int Line { get; set; }
		public int Column { get; set; }

		public bool FileExists
		{
			get { return string.IsNullOrEmpty(File) == false && System.IO.File.Exists(File); }
		}

		public override string ToString()
		{
			return Type + "." + Method;
		}
	}
}
