/*
 * One star color with an on/off flag for the starred-sessions filter. IsActive raises change
 * notification for bindings, and the empty constructor lets serializers create instances.
 */
#region
using System;
using System.Runtime.Serialization;
using Caliburn.Micro;
#endregion

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	[Serializable]
	public class StarFilterItem : PropertyChangedBase
	{
		private bool isActive;

		public StarFilterItem()
		{
		}

		public StarFilterItem(string colorName, bool isActive)
		{
			ColorName = colorName;
			IsActive = isActive;
		}

		[DataMember]
		public string ColorName { get; set; }

		[DataMember]
		public bool IsActive
		{
			get { return isActive; }
			set
			{
				isActive = value;
				NotifyOfPropertyChange(() => IsActive);
			}
		}
	}
}
