/*
 * Polls a Session for the entities it has loaded and mirrors them as EntityModel rows, matched by
 * entity name. Each timer tick adds models for new names and replaces the identifier list of known
 * ones; this code never removes rows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.Client.Tracking;
using System;

namespace HibernatingRhinos.Profiler.Client.Model.Sessions
{
	public class SessionEntities : PollingBase
	{
		private readonly Session session;
		private readonly ITrackingService trackingService;
		private EntityModel selectedItem;

		public SessionEntities(Session session, ITrackingService trackingService)
		{
			this.session = session;
			this.trackingService = trackingService;
			EntityModels = new ObservableCollection<EntityModel>();
		}

		public ObservableCollection<EntityModel> EntityModels { get; set; }

		private bool updated;
		/// <summary>
		/// Stays false until the first tick, so an empty list seen before any polling is not
		/// reported as having no entities.
		/// </summary>
		public bool DoesNotHaveEntities {
			get { return updated && EntityModels.Count < 1; }
		}

		public EntityModel SelectedItem
		{
			get { return selectedItem; }
			set
			{
				if(selectedItem != null)
					selectedItem.IsSelected = false;

				selectedItem = value;
				if(selectedItem != null)
					selectedItem.IsSelected = true;
			}
		}

		protected override void OnActivate()
		{
			trackingService.Track("Sessions","Entities");
		}

		public override void TimerTicked(object sender, EventArgs e)
		{
			// Iterates a ToArray copy of the session's snapshots rather than the live collection.
			foreach (var entitySnapshot in session.EntitySnapshots.ToArray())
			{
				var model = EntityModels.FirstOrDefault(x=>x.Name==entitySnapshot.Name);
				if (model == null)
				{
					EntityModels.Add(new EntityModel(entitySnapshot));
					continue;
				}

				// Identifiers are copied into a new list, so the model does not share the
				// snapshot's list.
				model.Identifiers = new List<string>(entitySnapshot.Identifiers);
			}

			updated = true;
		}
	}
}
