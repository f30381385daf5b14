/*
 * Groups validatable properties so a form can check them together. The collection raises a single
 * ErrorsChanged event that passes on each member's event, with the collection as sender. Handlers
 * are attached when an item is inserted and detached when it is removed or the collection is
 * cleared, so removed items stop reporting.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace HibernatingRhinos.Profiler.Client.CaliburnInfrastructure
{
	public class ValidatablePropertyCollection : ObservableCollection<IValidatableProperty>
	{
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs e)
		{
			var handler = ErrorsChanged;
			if (handler != null) handler(this, e);
		}

		public bool IsValid
		{
			get { return this.All(i => i.IsValid); }
		}

		public void MarkAllAsDirty()
		{
			foreach (var item in this)
			{
				item.MarkAsDirty();
			}
		}

		protected override void InsertItem(int index, IValidatableProperty item)
		{
			base.InsertItem(index, item);
			ListenForValidity(item);
		}

		protected override void SetItem(int index, IValidatableProperty item)
		{
			StopListeningForValidity(this[index]);
			base.SetItem(index, item);
			ListenForValidity(item);
		}

		protected override void RemoveItem(int index)
		{
			StopListeningForValidity(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			// Handlers must be detached before base.ClearItems runs, because after that the items
			// can no longer be enumerated.
			foreach (var item in this)
			{
				StopListeningForValidity(item);
			}
			base.ClearItems();
		}

		private void StopListeningForValidity(IValidatableProperty item)
		{
			item.ErrorsChanged -= HandleErrorsChanged;
		}

		private void ListenForValidity(IValidatableProperty item)
		{
			item.ErrorsChanged += HandleErrorsChanged;
		}

		private void HandleErrorsChanged(object sender, DataErrorsChangedEventArgs e)
		{
			OnErrorsChanged(e);
		}
	}
}
