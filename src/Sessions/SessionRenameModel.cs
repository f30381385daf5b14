/*
 * Dialog model for renaming a session. SetSessionToRename must be called first; it stores the
 * session and fills the editable name with its translated current name. Each name change also
 * raises CanRename, so the button turns on only for a non-empty name. Rename ignores an empty name
 * and otherwise passes the new name to RenameByUser and closes.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public class SessionRenameModel : ProfilerScreen
	{
		private string sessionName;
		private SessionModel sessionModel;

		public SessionRenameModel()
		{
			DisplayName = Profile.Current.Translate("Rename [[session]]", true);
		}

		public void SetSessionToRename(SessionModel session)
		{
			sessionModel = session;
			SessionName = Profile.Current.Translate(sessionModel.DisplayName, true);
		}

		public string SessionName
		{
			get
			{
				return sessionName;
			}
			set
			{
				sessionName = value;
				NotifyOfPropertyChange(()=>SessionName);
				NotifyOfPropertyChange(() => CanRename);
			}
		}

		public void Rename()
		{
			if (String.IsNullOrEmpty(SessionName))
				return;
			sessionModel.RenameByUser(sessionName);
			TryClose();
		}

		public bool CanRename
		{
			get
			{
				return String.IsNullOrEmpty(SessionName) == false;
			}
		}
	}
}
