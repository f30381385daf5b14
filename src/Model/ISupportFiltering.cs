/*
 * Reports whether filtering applies and registers a callback for when that answer changes.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Model
{
	public interface ISupportFiltering
	{
		bool FilteringSupported { get; }
		void CallWhenFilteringSupportedChanged(Action action);
	}
}
