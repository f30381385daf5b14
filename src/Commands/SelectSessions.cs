/*
 * Turns a UI list selection into the presenter's selected session. Execute keeps only session
 * items and orders them by their position in the presenter's Items list. SetSelectedSessions then
 * records the selection size with the tracking service and sets SelectedSession to nothing, to the
 * single item, or to a combined selection.
 */
using System.Collections;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Model;
using HibernatingRhinos.Profiler.Client.Model.Sessions;

namespace HibernatingRhinos.Profiler.Client.Commands
{
	public class SelectSessions
	{
		private IBackendBridge backendBridge;
		private readonly ApplicationModel applicationModel;

		public SelectSessions(IBackendBridge backendBridge,ApplicationModel applicationModel)
		{
			this.backendBridge = backendBridge;
			this.applicationModel = applicationModel;
		}

		public void Execute(SessionPresenter model, IList selectedItems)
		{
			// IndexOf gives -1 for an item not in model.Items, so such items sort first.
			var selectedSessions =
				from item in selectedItems.OfType<ISessionPresenterItem>()
				orderby GetStatementIndex(model, item)
				select item;
			SetSelectedSessions(model, selectedSessions.ToArray());
		}

		public int GetStatementIndex(SessionPresenter model, ISessionPresenterItem session)
		{
			return model.Items.IndexOf(session);
		}

		public void SetSelectedSessions(SessionPresenter model, ISessionPresenterItem[] selection)
		{
			applicationModel.TrackingService.Track("Main", "Selection", "Sessions", selection.Length);
			switch (selection.Length)
			{
				case 0:
					model.SelectedSession = null;
					break;
				case 1:
					model.SelectedSession = selection[0];
					break;
				default:// multi selection
					if (selection.Length > 1)
					{
						// Only SessionModel entries go into the combined selection, though every
						// selected item is activated below.
						var sessionViewModels = selection.OfType<SessionModel>().ToArray();
						model.SelectedSession = new MultiSessionSelection(backendBridge, sessionViewModels, applicationModel);
						foreach (var item in selection)
						{
							item.Activate();
						}
					}
					break;
			}
		}
	}
}
