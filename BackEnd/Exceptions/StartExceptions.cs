/*
 * Why the bridge could not start listening: another program holds the port, or another instance
 * of the profiler holds it and was handed this instance's work.
 */
using System;

namespace HibernatingRhinos.Profiler.BackEnd.Exceptions
{
	[Serializable]
	public class CouldNotActivateAnotherApplicationInstanceException : Exception
	{
		public CouldNotActivateAnotherApplicationInstanceException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}

	[Serializable]
	public class AnotherApplicationIsAlreadyRunningAndControlWasMovedToItException : Exception
	{
		public AnotherApplicationIsAlreadyRunningAndControlWasMovedToItException(string message)
			: base(message)
		{
		}
	}
}
