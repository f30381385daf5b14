/*
 * The dialog that chooses the database on which captured statements run again: one of the
 * connection types the profile offers and a connection string. Save keeps them in the user
 * preferences and closes the dialog as accepted. With RequireConnection, Save waits for both.
 */
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Infrastructure;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Connections
{
	public class EditConnectionModel : ProfilerScreen
	{
		private readonly ITrackingService trackingService;
		private ConnectionDefinition selectedConnectionType;
		private string connectionString;

		public EditConnectionModel(ITrackingService trackingService)
		{
			this.trackingService = trackingService;
			DisplayName = "Edit Connection";
			// The profile makes new definitions on each call, so the saved type can only be
			// matched by ClassName and never by reference. The Cosmos DB profile offers none, so
			// the list is empty there.
			ConnectionTypes = Profile.Current.GetAvailableConnectionTypes().ToList();
			var current = UserPreferencesHolder.UserSettings.ConnectionInfo;
			// With nothing saved, the type and the connection string both stay null.
			if (current == null)
				return;
			connectionString = current.ConnectionString;
			// A saved type name that the profile does not offer leaves the selection null, while
			// the connection string is still restored.
			selectedConnectionType = ConnectionTypes.FirstOrDefault(x => x.ClassName == current.ConnectionTypeName);
		}

		public IList<ConnectionDefinition> ConnectionTypes { get; private set; }

		public ConnectionDefinition SelectedConnectionType
		{
			get { return selectedConnectionType; }
			set
			{
				selectedConnectionType = value;
				NotifyOfPropertyChange(() => SelectedConnectionType);
				// CanSave depends on both fields, so each setter also raises its change, and the
				// Save guard bound to it is checked again.
				NotifyOfPropertyChange(() => CanSave);
			}
		}

		public string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value;
				NotifyOfPropertyChange(() => ConnectionString);
				NotifyOfPropertyChange(() => CanSave);
			}
		}

		public bool RequireConnection { get; set; }

		public bool CanSave
		{
			// With RequireConnection false, Save is always allowed, even with neither field set.
			// With it true, a chosen type with an empty string still blocks Save.
			get { return RequireConnection == false || (SelectedConnectionType != null && string.IsNullOrEmpty(ConnectionString) == false); }
		}

		public void Save()
		{
			// With no type chosen, ConnectionTypeName is saved as null, and the constructor later
			// matches no type for it.
			var connection = new ConnectionInfo { ConnectionString = ConnectionString, ConnectionTypeName = SelectedConnectionType?.ClassName };
			UserPreferencesHolder.UserSettings.ConnectionInfo = connection;
			UserPreferencesHolder.Save();
			trackingService.Track("Queries", "Edit Connection", connection.ConnectionTypeName);
			TryClose(true);
		}
	}
}
