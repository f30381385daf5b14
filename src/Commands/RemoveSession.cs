/*
 * Removes the session presenter's current selection after recording a "Sessions"/"Remove" tracking
 * event.
 */
namespace HibernatingRhinos.Profiler.Client.Commands
{
	using Model;

	public class RemoveSession
	{
		private readonly ApplicationModel _applicationModel;

		public RemoveSession(ApplicationModel applicationModel)
		{
			_applicationModel = applicationModel;
		}


		public void Execute(bool affectUI)
		{
			_applicationModel.TrackingService.Track("Sessions", "Remove");
			_applicationModel.SessionPresenter.RemoveSelection();
		}

		public bool CanExecute(bool affectUI)
		{
			// With affectUI false, this returns true without asking the presenter.
			return !affectUI || _applicationModel.SessionPresenter.CanRemoveSelection();
		}
	}
}
