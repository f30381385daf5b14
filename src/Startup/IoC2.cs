/*
 * Creates a Windsor container with typed factories and makes Caliburn.Micro resolve through it,
 * also installing the profiler's view-locating and trigger-parsing hooks. Disposing it disposes
 * the container.
 */
using System;
using System.Windows;
using Castle.Facilities.TypedFactory;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Startup
{
	public class IoC2 : IDisposable
	{
		private readonly ApplicationContainer container;

		public IoC2()
		{
			container = new ApplicationContainer();
			container.AddFacility<TypedFactoryFacility>();

			ViewLocator.LocateForModelType = ProfilerBootstrapper.MyLocateForModelType;
			Parser.CreateTrigger = ProfilerBootstrapper.CreateTrigger;
			IoC.GetInstance = GetInstance;
		}

		private object GetInstance(Type type, string key)
		{
			return container.Resolve(type);
		}

		/// <summary>
		/// Resolves from the owned container, as IoC.Get does while this instance is active.
		/// </summary>
		public T Get<T>()
		{
			return (T)container.Resolve(typeof(T));
		}

		public void Dispose()
		{
			if (container != null)
				container.Dispose();
		}
	}
}
