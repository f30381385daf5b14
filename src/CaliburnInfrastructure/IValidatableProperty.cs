/*
 * Contract for a property that reports whether it is valid, can be marked dirty, and raises events
 * when its errors change.
 */
using System;
using System.ComponentModel;

namespace HibernatingRhinos.Profiler.Client.CaliburnInfrastructure
{
	public interface IValidatableProperty
	{
		bool IsValid { get; }

		void MarkAsDirty();

		event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
	}
}
