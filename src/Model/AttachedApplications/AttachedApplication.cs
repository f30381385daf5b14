/*
 * Tracks the running instances of one attached application by their Guid, keeps its display text
 * in step with them, and removes the application from the application model's list when its last
 * instance unregisters. Registering and unregistering build a throwaway instance only to compare
 * by Id.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace HibernatingRhinos.Profiler.Client.Model.AttachedApplications
{
	public class AttachedApplication : PropertyChangedBase
	{
		public string Name { get; private set; }
		private IList<AttachedApplicationInstance> registeredInstances = new List<AttachedApplicationInstance>();
		private ApplicationModel applicationModel;

		public AttachedApplication(ApplicationModel applicationModel, string name)
		{
			Name = name;
			this.applicationModel = applicationModel;
		}

		public string DisplayName
		{
			get
			{
				var result = Name;

				// The count is shown only when more than one instance exists: an application named
				// App with three instances displays as App[#3].
				if (registeredInstances.Count > 1)
					result += "[#" + registeredInstances.Count + "]";

				return result;
			}
		}

		public ICollection<AttachedApplicationInstance> Instances { get { return registeredInstances; } }

		public string Details
		{
			get
			{
				var sb = new StringBuilder();
				foreach (var attachedApplicationInstance in registeredInstances)
				{
					sb.AppendLine(attachedApplicationInstance.Id.ToString());
				}

				return sb.ToString();
			}
		}

		public void RegisterNewInstance(Guid instanceIdentifier)
		{
			var newInstance = new AttachedApplicationInstance { Id = instanceIdentifier };
			// A duplicate Id is ignored, so registering the same instance again changes nothing
			// and raises no notification.
			if (registeredInstances.Contains(newInstance))
				return;

			registeredInstances.Add(newInstance);
			RefreshDisplay();
		}

		public void UnregisterInstance(Guid instanceIdentifier)
		{
			var instance = new AttachedApplicationInstance { Id = instanceIdentifier };
			if (registeredInstances.Contains(instance) == false)
				return;

			registeredInstances.Remove(instance);

			// Removing the last instance drops the whole application from the model; the change
			// notifications are still raised afterwards.
			if (registeredInstances.Count == 0)
				applicationModel.AttachedApplications.Remove(this);

			RefreshDisplay();
		}

		private void RefreshDisplay()
		{
			NotifyOfPropertyChange(() => DisplayName);
			NotifyOfPropertyChange(() => Details);
		}
	}
}
