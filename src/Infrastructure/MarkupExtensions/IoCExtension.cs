/*
 * Lets XAML fetch an object from the Caliburn.Micro IoC container, looked up by the optional Key
 * when the markup is evaluated.
 */
using System;
using System.Windows.Markup;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Infrastructure.MarkupExtensions
{
	public class IoCExtension : MarkupExtension
	{
		public IoCExtension()
		{}

		public IoCExtension(string key)
		{
			Key = key;
		}

		public string Key { get; set; }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// No service type is passed, so the object returned depends on Key and on how the
			// container resolves that key.
			return IoC.GetInstance(null, Key);
		}
	}
}
