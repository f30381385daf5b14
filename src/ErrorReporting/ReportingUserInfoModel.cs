/*
 * Dialog screen that asks for a contact e-mail, which must be non-empty and well-formed. Send is
 * enabled only while the address validates, and it closes the dialog with a true result.
 */
using System.ComponentModel.DataAnnotations;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;
using HibernatingRhinos.Profiler.Client.Infrastructure;


namespace HibernatingRhinos.Profiler.Client.ErrorReporting
{
	public class ReportingUserInfoModel : ProfilerScreen
	{
		private readonly ValidatableProperty<string> emailProperty = new ValidatableProperty<string>("Email")
		{
			InitialValue = "",
			Validators =
			{
				new RequiredAttribute(),
				new EmailAddressAttribute()
			}
		};

		public ReportingUserInfoModel()
		{
			DisplayName = Profile.CurrentProfileDisplayName + ": Unhandled exception";
			// Raises CanSend on every e-mail change, so the Send button's enabled state follows
			// validation.
			emailProperty.PropertyChanged += delegate
							{
								NotifyOfPropertyChange(() => CanSend);
							};
		}

		public ValidatableProperty<string> Email
		{
			get { return emailProperty; }
		}

		public void Send()
		{
			TryClose(true);
		}

		public bool CanSend
		{
			get { return emailProperty.IsValid; }
		}
	}
}
