/*
 * Holds the applied filter list, Filters, and a working copy, EditedFilters, used by the edit
 * dialog. Apply copies the working copy into Filters. Every change to Filters raises
 * FiltersChanged. FilterStatement and FilterSession combine the active, valid filters with AND
 * when AllFilters is true and with OR otherwise. Save and Load exchange EditedFilters with an XML
 * file, while PersistFilters writes Filters to user settings.
 */
#region
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using HibernatingRhinos.Profiler.BackEnd.Extensions;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Tracking;
using Microsoft.Win32;
#endregion

namespace HibernatingRhinos.Profiler.Client.Filtering
{
    public class FilterServiceModel : ProfilerScreen
    {
        private readonly ITrackingService trackingService;
        private ObservableCollection<IFilter> filters;
        /// <summary>
        /// The empty delegate lets RaisedFiltersChanged invoke the event without a null check.
        /// </summary>
        public event EventHandler FiltersChanged = delegate { };
        private bool allFilters = true;

        public FilterServiceModel(ITrackingService trackingService)
        {
            this.trackingService = trackingService;
            Filters = new ObservableCollection<IFilter>();
            // A separate collection; later changes to one list do not add or remove items in the
            // other.
            EditedFilters = new ObservableCollection<IFilter>(Filters);
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Each opening of the edit dialog rebuilds the working copy from Filters. The copy
            // holds the same filter objects, so changing a filter's properties affects the applied
            // filter at once; only adding and removing wait for Apply.
            if (context is string && (string)context == "Edit")
            {
                DisplayName = "Edit Filter";

				EditedFilters = new ObservableCollection<IFilter>(Filters);
            	EditedFilters.CollectionChanged +=
            		(s, e) =>
					{
						NotifyOfPropertyChange(() => EditedFilters);
					};
            }
        }

        public ObservableCollection<IFilter> Filters
        {
            get { return filters; }
            set
            {
                filters = value;
                RaisedFiltersChanged();
                // Hooks the new collection so every later add, remove or clear raises
                // FiltersChanged and a Filters property notification.
                filters.CollectionChanged +=
                    delegate
                    {
                        RaisedFiltersChanged();
                        NotifyOfPropertyChange(() => Filters);
                    };
                NotifyOfPropertyChange(() => Filters);
            }
        }

    	public bool AllFilters
    	{
    		get { return allFilters; }
    		set
    		{
    			allFilters = value; 
				NotifyOfPropertyChange(() => AllFilters);
    		}
    	}

		private void RaisedFiltersChanged()
        {
            FiltersChanged(this, EventArgs.Empty);
        }

        public ObservableCollection<IFilter> EditedFilters { get; set; }

        /// <summary>
        /// Every concrete type in IFilter's assembly that implements it. LoadFilters matches saved
        /// type names against this set.
        /// </summary>
        public IEnumerable<Type> AvailableFilterTypes
        {
            get
            {
                var targetType = typeof(IFilter);
                return from type in targetType.Assembly.GetTypes()
                       where targetType.IsAssignableFrom(type) && !type.IsAbstract
                       select type;
            }
        }

        /// <summary>
        /// With AllFilters, the first active, valid filter that rejects the statement hides it;
        /// ToArray snapshots the list so changes during the loop cannot break enumeration. Example:
        /// two active filters, one accepting and one rejecting: AND mode hides the statement, while
        /// OR mode shows it.
        /// </summary>
        public bool FilterStatement(IFilterableStatementSnapshot statement)
    	{
				if (AllFilters)
				{
					foreach (var filter in Filters.ToArray())
					{
						if (filter.IsActive && filter.IsValid && filter.IsValidStatement(statement) == false)
						   return false;
					}
				    return true;
				}

			// Without this check, an empty or all-inactive list would make the Any below return
			// false and hide everything in OR mode.
			if (Filters.Any(x => x.IsActive && x.IsValid) == false)
				return true;

			return Filters.Any(x => x.IsActive && x.IsValid && x.IsValidStatement(statement));
        }

		/// <summary>
		/// Same AND/OR rules as FilterStatement, applied to sessions.
		/// </summary>
		public bool FilterSession(IFilterableSessionSnapshot session)
		{
			if (AllFilters)
			{
				foreach (var filter in Filters.ToArray())
				{
					if (filter.IsActive && filter.IsValid && filter.IsValidSession(session) == false)
						return false;
				}
				return true;
			}

			if (Filters.Any(x => x.IsActive && x.IsValid) == false)
				return true;

			return Filters.Any(x => x.IsActive && x.IsValid && x.IsValidSession(session));
		}

        /// <summary>
        /// Writes a Filters root holding the AllFilters flag and a DataList with one Data element
        /// per edited filter. Each Data element holds the type's full name and its XmlSerializer
        /// output as escaped text. It saves EditedFilters, not the applied list.
        /// </summary>
        public void SaveFilters()
        {
            var sfd = new SaveFileDialog
            {
                Filter = "Filters Output|*." + Profile.Current.ShortName + "Filters.xml",
                Title = Profile.CurrentProfileDisplayName,
            };

            if (sfd.ShowDialog() != true)
                return;

            var xmlDocument = new XmlDocument();
            var rootElement = xmlDocument.CreateElement("Filters");
            xmlDocument.AppendChild(rootElement);
            var allFilters = xmlDocument.CreateElement("AllFilters");
            allFilters.InnerText = SerializeObject(AllFilters);
            rootElement.AppendChild(allFilters);
            var filterDataList = xmlDocument.CreateElement("DataList");
            rootElement.AppendChild(filterDataList);
            foreach (var filter in EditedFilters)
            {
                var filterData = xmlDocument.CreateElement("Data");
                var filterType = filter.GetType().FullName;
                var filterXml = SerializeObject(filter);
                var typeElement = xmlDocument.CreateElement("Type");
                typeElement.InnerText = filterType;
                filterData.AppendChild(typeElement);
                typeElement = xmlDocument.CreateElement("Xml");
                typeElement.InnerText = filterXml;
                filterData.AppendChild(typeElement);
                filterDataList.AppendChild(filterData);
            }
            xmlDocument.Save(sfd.FileName);
            trackingService.Track("Filtering", "SaveFilters", sfd.FileName);
        }

        public void LoadFilters()
        {
            var ofd = new OpenFileDialog
            {
                Filter = "Filters Output|*." + Profile.Current.ShortName + "Filters.xml",
                Title = Profile.CurrentProfileDisplayName,
            };
            if (ofd.ShowDialog() != true)
                return;
            try
            {
                var xmlDocument = new XmlDocument();
                // A null resolver stops the load from fetching external resources such as DTDs.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(ofd.FileName);
                var all = xmlDocument.SelectSingleNode(".//AllFilters");
                if (all != null)
                    AllFilters = (bool)XmlDeserializeFromString(all.InnerText, typeof(bool));

                var filterInfo =
                    new List<Tuple<Type, String>>();
                // A missing node or an unrecognised type name (null Type reaching XmlSerializer)
                // throws; the catch below tracks the message and rethrows.
                foreach (XmlNode data in xmlDocument.SelectSingleNode(".//DataList").SelectNodes("Data"))
                {
                    var objInfo = new Tuple<Type, String>
                        (AvailableFilterTypes.FirstOrDefault(x => x.FullName == data.SelectSingleNode("Type").InnerText),
                        data.SelectSingleNode("Xml").InnerText);
                    filterInfo.Add(objInfo);
                }
                // Entries with empty Xml are skipped. ToList deserializes everything before
                // EditedFilters is cleared, so a failure leaves the current list untouched.
                var filters = filterInfo
                    .Where(x => string.IsNullOrEmpty(x.Item2) == false)
                    .Select(x => (IFilter)XmlDeserializeFromString(x.Item2, x.Item1)).ToList();
                
                EditedFilters.Clear();
                filters.ForEach(x => EditedFilters.Add(x));
            }
            catch (Exception e)
            {
                trackingService.Track("Filtering", "Error", e.Message);
                throw;
            }
            NotifyOfPropertyChange(() => CanClearEditedFilters);
            NotifyOfPropertyChange(() => CanSaveFilters);
            trackingService.Track("Filtering", "LoadFilters", ofd.FileName);
        }

        public void Apply()
        {
            // Clear and each Add fire the collection handler, so listeners get one FiltersChanged
            // per step, not one for the whole apply.
            Filters.Clear();
            EditedFilters.ToList().ForEach(x =>
                                    {
                                        Filters.Add(x);
                                        trackingService.Track("Filtering", "Usage", x.GetType().Name.MakeStatementFromPascalCase());
                                    });
        }

        public static string SerializeObject(object toSerialize)
        {
            // Uses the runtime type so a derived filter's public read/write members are written.
            // XmlDeserializeFromString reverses this with the saved type.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());
            using (var textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }

        public static object XmlDeserializeFromString(string objectData, Type type)
        {
            var serializer = new XmlSerializer(type);
            object result;

            using (TextReader reader = new StringReader(objectData))
            {
                result = serializer.Deserialize(reader);
            }

            return result;
        }

		/// <summary>
		/// Saves the applied Filters, not EditedFilters, then raises FiltersChanged.
		/// </summary>
		public void PersistFilters()
		{
			UserPreferencesHolder.UserSettings.Filters.Clear();
			UserPreferencesHolder.UserSettings.Filters.AddRange(Filters);
			UserPreferencesHolder.Save();
			RaisedFiltersChanged();
		}

        public void AddFilter(Type filterType)
        {
            if (filterType == null)
                return;
            // Requires a public parameterless constructor; Activator throws for a type without
            // one.
            EditedFilters.Add((IFilter)Activator.CreateInstance(filterType));
            NotifyOfPropertyChange(() => CanClearEditedFilters);
            NotifyOfPropertyChange(() => CanSaveFilters);
        }

        public void RemoveFilter(IFilter filter)
        {
            if (filter == null)
                return;
        	EditedFilters.Remove(filter);
			NotifyOfPropertyChange(() => CanClearEditedFilters);
			NotifyOfPropertyChange(() => CanSaveFilters);
        }

        public void ClearEditedFilters()
        {
            EditedFilters.Clear();
            NotifyOfPropertyChange(() => CanClearEditedFilters);
            NotifyOfPropertyChange(() => CanSaveFilters);
        }

        public void ClearFilters()
        {
            // Unlike ClearEditedFilters, this empties the applied list and persists the empty list
            // immediately.
            Filters.Clear();
			PersistFilters();
        }

        /// <summary>
        /// Caliburn reads these guards only when notified, which is why each method changing
        /// EditedFilters' count raises both.
        /// </summary>
        public bool CanClearEditedFilters
        {
            get { return EditedFilters.Count > 0; }
        }

        public bool CanSaveFilters
        {
            get { return EditedFilters.Count > 0; }
        }

		public void EditFilters()
		{
			trackingService.Track("Filtering", "Edit");
			// The Edit context is what OnViewAttached checks before rebuilding EditedFilters.
			Dialog.Show(this, "Edit");
		}
    }
}
