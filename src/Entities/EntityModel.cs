/*
 * Selectable list item for one entity snapshot that shows its name and its own copy of the
 * identifier list. Replacing the list through the setter raises change notification.
 */
using System;
using System.Collections.Generic;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.Client.Infrastructure;


namespace HibernatingRhinos.Profiler.Client.Entities
{
	[Serializable]
	public class EntityModel : SelectionBase
	{
		private List<string> identifiers;

		public EntityModel(EntitySnapshot entitySnapshot)
		{
			DisplayName = entitySnapshot.Name;
			Identifiers = new List<string>(entitySnapshot.Identifiers);
		}

		public List<string> Identifiers
		{
			get { return identifiers; }
			set
			{
				identifiers = value;
				NotifyOfPropertyChange(() => Identifiers);
			}
		}
	}
}
