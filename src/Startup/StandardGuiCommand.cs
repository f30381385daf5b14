/*
 * Starts the WPF application: it adjusts the thread culture for XAML number parsing, builds the
 * app, merges the current profile's colors and runs until the app exits, then returns 0.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Startup
{
	internal class StandardGuiCommand : IStartupCommand
	{
		public int Execute()
		{
			EnsureThatTheCultureInfoIsValidForXamlParsing();

			var app = new App();
			app.InitializeComponent();
			// Merged after InitializeComponent so these dictionaries join the ones the app already
			// declares.
			AddProfileSpecificResources(app);
			app.Run();
			return 0;
		}

		private static void AddProfileSpecificResources(App app)
		{
			var root = "Resources/" + Profile.CurrentProfile + "/";
			new[]
			{
			    "Colors.xaml",
			}.Apply(dictionary =>
				app.Resources.MergedDictionaries.Add(new ResourceDictionary
				{
					Source = new Uri(root + dictionary, UriKind.Relative)
				})
			);
		}

		private static void EnsureThatTheCultureInfoIsValidForXamlParsing()
		{
			// Only en-US with customized separators is replaced: a clone of stock en-US with "."
			// and "," becomes this thread's culture and UI culture.
			if (CultureInfo.CurrentCulture.IetfLanguageTag != "en-US")
				return;
			// well, we assume we can deal with the rest
			var numberFormatInfo = CultureInfo.CurrentCulture.NumberFormat;
			if (numberFormatInfo.NumberDecimalSeparator == "." &&
				numberFormatInfo.NumberGroupSeparator == ",")
				return;
			var currentCulture = (CultureInfo)CultureInfo.GetCultureInfo("en-US").Clone();
			currentCulture.NumberFormat.NumberDecimalSeparator = ".";
			currentCulture.NumberFormat.NumberGroupSeparator = ",";
			Thread.CurrentThread.CurrentCulture = currentCulture;
			Thread.CurrentThread.CurrentUICulture = currentCulture;
		}
	}

}
