/*
 * Screen that lists the entities recorded in one profiled session and builds that list up from the
 * session's entity snapshots. Update adds a model for each snapshot name not seen before, appends
 * these to the bound collection and refreshes the empty-state flag. Names already seen have their
 * identifier lists refreshed in place instead. A dictionary keyed by name holds every model ever
 * added, so repeated updates never duplicate rows. Timer ticks and ForceUpdate both call Update
 * and move the polling state forward.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Tracking;


namespace HibernatingRhinos.Profiler.Client.Entities
{
	public class SessionEntitiesModel : PollingScreen, INavigateItems
	{
		private readonly SessionModel sessionModel;
		private readonly ITrackingService trackingService;
		private EntityModel selectedItem;
		private bool updated;

		private Dictionary<string, EntityModel> entityModelsByName =
			new Dictionary<string, EntityModel>();

		public SessionEntitiesModel(SessionModel sessionModel, ITrackingService trackingService)
		{
			DisplayName = "ENTITIES";
			this.sessionModel = sessionModel;
			this.trackingService = trackingService;
			EntityModels = new BindableCollection<EntityModel>();
			Update();
		}

		public BindableCollection<EntityModel> EntityModels { get; set; }

		public bool DoesNotHaveEntities
		{
			get { return updated && EntityModels.Count < 1; }
		}

		public EntityModel SelectedItem
		{
			get { return selectedItem; }
			set
			{
				if (selectedItem != null)
					selectedItem.IsSelected = false;
				selectedItem = value;
				if (selectedItem != null)
					selectedItem.IsSelected = true;
				NotifyOfPropertyChange(() => SelectedItem);
			}
		}

		public void NextItem()
		{
			SelectedItem = NavigationManager.GetNext(EntityModels, SelectedItem);
		}

		public void PreviousItem()
		{
			SelectedItem = NavigationManager.GetPrevious(EntityModels, SelectedItem);
		}

		protected override void OnActivate()
		{
			trackingService.Track("Sessions", "Entities");
			base.OnActivate();
		}

		/// <summary>
		/// When the state is NotFinalized, the tick runs Update once more and then marks the state
		/// Finalized. The next tick unregisters the timer without updating, so after that point no
		/// further updates come from polling.
		/// </summary>
		public override void TimerTicked(object sender, EventArgs e)
		{
			if (State == PollingState.Finalized) {
				PollingService.UnRegister(TimerTicked);
				return;
			}

			Update();

			if (State == PollingState.NotFinalized)
				State = PollingState.Finalized;
		}


		public override void ForceUpdate()
		{
			Update();
			if (State == PollingState.NotFinalized)
				State = PollingState.Finalized;
		}

		public void Update()
		{
			EntityModels.AddRange(GatherEntityModel());
			updated = true;
			NotifyOfPropertyChange(() => DoesNotHaveEntities);
			if (NotifyOnUpdate != null) NotifyOnUpdate();
		}

		private IEnumerable<EntityModel> GatherEntityModel()
		{
			foreach (var entity in sessionModel.Session.EntitySnapshots)
			{
				EntityModel entityModel;
				// A name that repeats within the same snapshot list hits the model created a
				// moment earlier, so it refills that model's identifiers instead of adding a
				// second row.
				if (entityModelsByName.TryGetValue(entity.Name, out entityModel))
				{
					// Refills the existing list in place rather than replacing it. This keeps the
					// same row object and bypasses the Identifiers setter.
					entityModel.Identifiers.Clear();
					entityModel.Identifiers.AddRange(entity.Identifiers);
				}
				else
				{
					var model = new EntityModel(entity);
					entityModelsByName[model.DisplayName] = model;
					// Only new names are yielded. Because the enumeration is lazy, the dictionary
					// fills in step as AddRange consumes it.
					yield return model;
				}
			}
		}
	}
}
