/*
 * Names the view of a model type, in every context, where the view's name does not follow the
 * Model -> View convention. ProfilerBootstrapper reads it from the model type.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;

namespace HibernatingRhinos.Profiler.Client
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ViewAttribute : Attribute, IViewStrategy
	{
		private readonly Type viewType;

		public ViewAttribute(Type viewType)
		{
			this.viewType = viewType;
		}

		public bool Matches(object context)
		{
			return true;
		}

		public UIElement Locate(Type modelType, DependencyObject displayLocation, object context)
		{
			return ViewLocator.GetOrCreateViewType(viewType);
		}
	}
}
