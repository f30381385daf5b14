/*
 * Identifies one application instance by its Guid alone; equality and hash use only Id, so
 * Contains and Remove called with a fresh object find the stored one.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Model.AttachedApplications
{
	public class AttachedApplicationInstance
	{
		public Guid Id { get; set; }

		public override bool Equals(object obj)
		{
			var item = obj as AttachedApplicationInstance;
			if (item == null)
				return false;
			return Id == item.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
