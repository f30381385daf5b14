/*
 * Wraps an entity snapshot for the UI. The name is fixed, while the identifier list and the
 * selection flag raise a change notification on every assignment, even when the new value equals
 * the old one.
 */
using System;
using System.Collections.Generic;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;

namespace HibernatingRhinos.Profiler.Client.Model
{
	[Serializable]
	public class EntityModel : PropertyChangedBase
	{
		public EntityModel(EntitySnapshot entitySnapshot)
		{
			Name = entitySnapshot.Name;
			// Copies the snapshot's identifiers into a new list, so later edits here leave the
			// snapshot untouched.
			Identifiers = new List<string>(entitySnapshot.Identifiers);
		}

		public string Name { get; private set; }

		IList<string> identifiers;
		public IList<string> Identifiers
		{
			get
			{
				return identifiers;
			}
			set
			{
				identifiers = value;
				NotifyOfPropertyChange("Identifiers");
			}
		}

		bool isSelected;
		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				NotifyOfPropertyChange("IsSelected");
			}
		}
	}
}
