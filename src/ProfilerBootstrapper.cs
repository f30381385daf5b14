/*
 * Wires Caliburn.Micro to resolve services and view models from an ApplicationContainer that has
 * Castle's typed factory facility, and drives application startup. The static constructor builds
 * two delegates, a parser for trigger text and a view locator; Configure installs them together
 * with the container and a MenuItem convention. OnStartup points the backend bridge at the saved
 * settings and starts it along with a background self-check. It then shows the main window, and
 * finally runs the licence and update checks, an optional file load and the application model
 * start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Caliburn.Micro;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Exceptions;
using HibernatingRhinos.Profiler.BackEnd.Extensions;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;
using HibernatingRhinos.Profiler.Client.Settings;
using Action = System.Action;
using Parser = Caliburn.Micro.Parser;
using EventTrigger = System.Windows.Interactivity.EventTrigger;
using TriggerBase = System.Windows.Interactivity.TriggerBase;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure.AutoUpdate;
using HibernatingRhinos.Profiler.Client.Licensing;
using HibernatingRhinos.Profiler.Client.Services;
using HibernatingRhinos.Profiler.Client.Shell;
using HibernatingRhinos.Profiler.Client.Startup;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client
{
	public class ProfilerBootstrapper : HandleUnhandledExceptions
	{
		/// <summary>
		/// This is assigned before GetLog is replaced at the end of the static constructor, so the
		/// logger comes from the earlier factory and not from ProfilerLogger.
		/// </summary>
		protected static readonly ILog Log;

		private Window mainWindow;

		private ApplicationContainer container;

		static ProfilerBootstrapper()
		{
			Log = LogManager.GetLog(typeof(ProfilerBootstrapper));

			CreateTrigger = 
				(target, triggerText) =>
				{
					// With no trigger text, the element's convention supplies its default trigger.
					if (triggerText == null)
						return ConventionManager.GetElementConvention(target.GetType()).CreateTrigger();

					// Brackets are removed and the rest is split on whitespace, since an empty
					// separator array means whitespace. "[Key Control+S]" gives the parts "Key"
					// and "Control+S", and "[Event Click]" gives an EventTrigger for Click.
					string[] parts = triggerText.Replace("[", string.Empty).Replace("]", string.Empty).Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

					switch (parts[0])
					{
						case "Event":
							return new EventTrigger { EventName = parts[1]};
						case "Key":
							if(parts[1].Contains("+"))
							{
								var keys = parts[1].Split('+');

								// For "Control+Shift+S", every segment but the last is joined into
								// "Control,Shift". Enum.Parse reads that as combined ModifierKeys
								// flags, ignoring case, and "S" becomes the Key.
								var modifiers = (ModifierKeys) Enum.Parse(typeof (ModifierKeys), string.Join(",", keys.Take(keys.Length - 1)), true);
								var key = (Key)Enum.Parse(typeof(Key), keys.Last(), true);

								return new KeyTrigger { Key = key, Modifiers = modifiers };
							}
							else
							{
								var key = (Key) Enum.Parse(typeof (Key), parts[1], true);
								return new KeyTrigger { Key = key };
							}
						default:
							// Any first word other than Event or Key throws.
							throw new InvalidOperationException("Trigger type not supported");
					}

				};

			MyLocateForModelType =
				(modelType, displayLocation, context) =>
				{
					var viewStrategies = modelType.GetAttributes<IViewStrategy>(true);
					// A view-strategy attribute on the model type that matches the context takes
					// precedence over the naming convention.
					var viewStrategy = viewStrategies.FirstOrDefault(x => x.Matches(context));

					if (viewStrategy != null)
						return viewStrategy.Locate(modelType, displayLocation, context);



					// Every "Model" in the full name is removed, not only the suffix, and "View"
					// is appended, so "X.Shell.ApplicationModel" becomes
					// "X.Shell.ApplicationView".
					var viewTypeName = modelType.FullName.Replace("Model", string.Empty);

					viewTypeName += "View";

					// With a context, the trailing "View" becomes "Views." plus the context; with
					// context "Details" the example gives "X.Shell.ApplicationViews.Details".
					if(context != null)
					{
						const string viewLiteral = "View";

						viewTypeName = viewTypeName.Remove(viewTypeName.Length - viewLiteral.Length, viewLiteral.Length);
						viewTypeName += "Views";
						viewTypeName += ("." + context);
					}

					// Scans the exported types of each assembly in AssemblySource for an exact
					// full-name match, and the first match wins.
					var viewType = (from assembly in AssemblySource.Instance
									from type in assembly.GetExportedTypes()
									from a in new[] { new { assembly, type } }
									where
										a.type.FullName == viewTypeName
									select a.type
						).FirstOrDefault();


					if (viewType != null)
					{
						return ViewLocator.GetOrCreateViewType(viewType);
					}
					// A missing view yields a TextBlock naming the expected type instead of
					// throwing.
					return new TextBlock { Text = string.Format("{0} not found.", viewTypeName) };
				};

			LogManager.GetLog = type => new ProfilerLogger(type);
		}


		/// <summary>
		/// Caliburn calls this before startup; the delegates built in the static constructor only
		/// take effect once they are assigned here.
		/// </summary>
		protected override void Configure()
		{
			container = new ApplicationContainer();
			container.AddFacility<TypedFactoryFacility>();
			ViewLocator.LocateForModelType = MyLocateForModelType;
			Parser.CreateTrigger = CreateTrigger;
			CreateCustomConventions();
		}

		public void CreateCustomConventions()
		{
			// MenuItem binds ItemsSource by default, uses DataContext as its action parameter and
			// Click as its default event.
			ConventionManager.AddElementConvention<MenuItem>(ItemsControl.ItemsSourceProperty, "DataContext", "Click");
		}

		protected override object GetInstance(Type service, string key)
		{
			// An empty key resolves by type. A key with a type resolves the named component, and a
			// key without a type is treated as a short type name.
			if (string.IsNullOrWhiteSpace(key))
				return container.Resolve(service);

			return service != null
					? container.Resolve(key, service)
					: FindComponentByTypeName(container, key);
		}

		private static object FindComponentByTypeName(ApplicationContainer container, string typeName)
		{
			// Types are matched on Name alone, so several can match across namespaces. Each is
			// tried in turn; the first that resolves is returned, or null if none does.
			var types = from assembly in AssemblySource.Instance
					   from type in assembly.GetExportedTypes()
					   from a in new[] { new { assembly, type } }
					   where
						   a.type.Name == typeName
					   select a.type;


			foreach (var serviceType in types)
			{
				try
				{
					var result = container.Resolve(serviceType);
					if (result != null)
						return result;
				}
				catch (ComponentNotFoundException)
				{
					// Happens when we find a type with a matching namespace and name.
					// We ignore it and keep trying.
				}
			}
			return null;
		}

		protected override IEnumerable<object> GetAllInstances(Type service)
		{
			var components = container.ResolveAll(service);
			// When the container has nothing for the service, the base GetInstance is tried, and
			// its result is wrapped in a one-element sequence.
			if (components.Length == 0)
			{
				var instance = base.GetInstance(service, null);
				if (instance != null)
					return new[] { instance };
			}
			return (IEnumerable<object>)components;
		}

		protected override void BuildUp(object instance)
		{
			// Fills every writable property whose type is public and registered in the container
			// with a value resolved from the container.
			instance.GetType()
				.GetProperties()
				.Where(property => property.CanWrite && property.PropertyType.IsPublic)
				.Where(property => container.Kernel.HasComponent(property.PropertyType))
				.ForEach(property => property.SetValue(instance, container.Resolve(property.PropertyType), null));
		}

		protected override void OnStartup(object sender, StartupEventArgs e)
		{
			base.OnStartup(sender, e);

			// The bridge gets its configuration and connection info here, before
			// InitializeBackendBridge starts it on the listen port.
			var backendBridge = IoC.Get<BackendBridge>();
			backendBridge.Configuration = UserPreferencesHolder.UserSettings.Configuration;
			backendBridge.Configuration.EnsureIsValid();
			backendBridge.ConnectionInfo = UserPreferencesHolder.UserSettings.ConnectionInfo;

			var contextFile = InitializeBackendBridge(backendBridge);

			DisplayMainWindow();

			ProfilerStartup(backendBridge, contextFile);
		}

		private void DisplayMainWindow()
		{
			// The shell is resolved and activated before the window is created and bound to it.
			// OnMainWindowClose makes closing this window end the application.
			var shell = (ApplicationModel)IoC.GetInstance(typeof(ApplicationModel), null);
			shell.Activate();

			var window = new MainWindow();
			// The tracking window, made while the shell resolved, was the first and so the main one.
			Application.MainWindow = window;
			Application.ShutdownMode = ShutdownMode.OnMainWindowClose;
			ViewModelBinder.Bind(shell, window, null);
			window.Show();

			mainWindow = Application.MainWindow;
			mainWindow.Closing += MainWindowClosing;
		}

		private string InitializeBackendBridge(BackendBridge backendBridge)
		{
			// The self-check runs on a background STA thread after a delay, so startup is not held
			// up and the thread does not keep the process alive.
			var thread = new Thread(SelfVerification)
			{
				IsBackground = true
			};
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();

			// Stays empty when no startup arguments were parsed, and ProfilerStartup then skips
			// loading a file.
			var contextFile = "";
			if (StartupParser.CurrentArguments != null)
			{
				contextFile = StartupParser.CurrentArguments.ContextFile;
			}

			AttemptToStartBackEnd(backendBridge, contextFile);

			// Later preference changes are pushed into the running bridge.
			UserPreferencesHolder.OnUserPreferencesChanged += config => backendBridge.RefreshConfiguration(config.Configuration);

			IoC.Get<ProfilerAutoUpdate>().Configure();

			FileAssociation.SetupAssociation();
			return contextFile;
		}

		/// <summary>
		/// Returns true once the bridge and the polling service have started. Each catch ends in
		/// CloseAfterAppInit, which exits the process with code 1.
		/// </summary>
		private bool AttemptToStartBackEnd(IBackendBridge backend, string contextFile)
		{
			try
			{
				backend.Start(UserPreferencesHolder.UserSettings.ListenPort, contextFile);

				PollingService.Start();

				return true;
			}
			catch (CouldNotActivateAnotherApplicationInstanceException)
			{
				MessageBox.Show(
					"Could not start listening to notifications from profiled applications." + Environment.NewLine +
					"This error may be caused by another application listening to port " +
					UserPreferencesHolder.UserSettings.ListenPort,
					Profile.CurrentProfileDisplayName + " - Could not open socket for listening", MessageBoxButton.OK,
					MessageBoxImage.Hand);

				CloseAfterAppInit();
			}
			catch (AnotherApplicationIsAlreadyRunningAndControlWasMovedToItException)
			{
				// Another running instance has taken over, so this one exits without a message.
				CloseAfterAppInit();
			}
			catch (Exception e)
			{
				MessageBox.Show(
					"Could not start listening to notifications from profiled applications." + Environment.NewLine +
					"This error may be caused by a firewall or a virus scanner that blocks " + Profile.CurrentProfileDisplayName +
					" from listening to a socket." + Environment.NewLine + Environment.NewLine +
					e,
					Profile.CurrentProfileDisplayName +
					" - Could not open socket for listening", MessageBoxButton.OK, MessageBoxImage.Hand);

				CloseAfterAppInit();
			}

			return false;
		}

		private void CloseAfterAppInit()
		{
			System.Environment.Exit(1);
		}

		private static void SelfVerification()
		{
			// Waits a random 10 to 24 seconds, since Random.Next excludes its upper bound.
			Thread.Sleep(TimeSpan.FromSeconds(new Random().Next(10, 25)));

			var myAssembly = typeof(BuildInfo).Assembly;
			var expectedPublicKey = Convert.FromBase64String("ACQAAASAAACUAAAABgIAAAAkAABSU0ExAAQAAAEAAQDBLTP+od21ZEnX3WXgZVRX1adQQHusYawlMrB4Mnz5vH3GcynLb4CvG7zwjJiYsit/xgN28VmeeQJ5PSdcXH1aB54Qnm4TMa+HcRFxcnGLQQfzwKa/rQIufkQ+Du1hERNZRdERss/wpbnyF2mcNsmGDa09Y+x0264LLK/sK4SIog==");
			var assemblyPublicKey = myAssembly.GetName().GetPublicKey();
			// Compares the assembly's public key byte by byte with the embedded one, then asks the
			// strong-name verifier to check the file. This thread catches nothing, so either
			// exception reaches the AppDomain handler installed by HandleUnhandledExceptions.
			for (var i = 0; i < assemblyPublicKey.Length; i++)
			{
				if (assemblyPublicKey[i] != expectedPublicKey[i])
					throw new InvalidOleVariantTypeException("pk");
			}

			var ok = false;
			if (!HostProgram.StrongNameSignatureVerificationEx(myAssembly.Location, true, ref ok))
				throw new InvalidOleVariantTypeException("sn");
		}

		private void ProfilerStartup(BackendBridge backendBridge, string contextFile)
		{
			IoC.Get<IEventAggregator>().Subscribe(this);

			var applicationModel = IoC.Get<ApplicationModel>();

			if (applicationModel.LicenseInfo.ConfirmLicense(true) == false)
				return;

			// Because of short-circuiting, the agreement dialog opens only when the agreement has
			// not been accepted before. Declining either check returns before updates, file
			// loading and the model start.
			if (LicenseAgreementModel.HasAgreementBeenAccepted() == false
				&& Dialog.Show<LicenseAgreementModel>(null, true) == false)
				return;

			IoC.Get<ProfilerAutoUpdate>().CheckForUpdates(false);

			if (!string.IsNullOrEmpty(contextFile))
			{
				// The token returned by the load travels with the file name in the bring-to-front
				// notification.
				var token = backendBridge.StartLoadFromFile(contextFile);
				var openFileInfo = new OpenFileInfo
				{
					FileName = contextFile,
					Token = token
				};
				backendBridge.Notifications.RaiseBringApplicationToFront(openFileInfo);
			}

			applicationModel.Start();
			applicationModel.LoadPersistedStarredSessions();
		}

		private void MainWindowClosing(object sender, CancelEventArgs e)
		{
			// Starred sessions saved here are read back by LoadPersistedStarredSessions at the end
			// of ProfilerStartup.
			IoC.Get<ApplicationModel>().PersistStarredSessions();
		}

		public void StartForTesting()
		{
			// Sets a default platform provider before starting in design-time mode.
			PlatformProvider.Current = new DefaultPlatformProvider();
			StartDesignTime();
		}

		public static readonly Func<DependencyObject, string, TriggerBase> CreateTrigger;
		public static readonly Func<Type, DependencyObject, object, UIElement> MyLocateForModelType;
	}
}
