/*
 * What the statements grouped under one report row had in common.
 */
using System;

namespace HibernatingRhinos.Profiler.BackEnd.Messages
{
	[Flags]
	public enum SqlStatementOptions
	{
		None = 0,
		FromSecondLevelCache = 1,
		IsDDL = 2,
		ExplictTransaction = 4,
		ImplicitTransaction = 8,
	}
}
