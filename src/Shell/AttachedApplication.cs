/*
 * Tracks one attached application by name together with the set of its running instances, keyed by
 * Guid. Registering adds an instance only when its Id is new. Unregistering removes the instance,
 * and when the last one goes it removes this object from the owning model's AttachedApplications.
 * Each change raises change notices for DisplayName and Details so that bound views refresh.
 * AttachedApplicationInstance compares by Id alone, which lets lookups made with a fresh object
 * find an existing entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Shell
{
    public class AttachedApplication : PropertyChangedBase
    {
        private readonly ApplicationModel applicationModel;
        public string Name { get; private set; }

        private readonly IList<AttachedApplicationInstance> registeredInstances = new List<AttachedApplicationInstance>();

        public AttachedApplication(ApplicationModel applicationModel, string name)
        {
            Name = name;
            this.applicationModel = applicationModel;
        }

        public bool IsProductionProfiling { get; set; }

        public string DisplayName
        {
            get
            {
                // Example: Name "Shop" with production profiling and 3 instances gives "Prod:
                // Shop[#3]"; with one instance the count suffix is left off.
                var value = IsProductionProfiling ? "Prod: " + Name : Name;

                if(registeredInstances.Count > 1)
                {
                    value += "[#" + registeredInstances.Count + "]";
                }

                return value;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so adding or removing through it skips the change
        /// notices and the removal from the model when the list empties.
        /// </summary>
        public ICollection<AttachedApplicationInstance> Instances
        {
            get
            {
                return registeredInstances;
            }
        }

        public string Details
        {
            get
            {
                var sb = new StringBuilder();
                // Writes one instance Id per line, in registration order; an empty list yields an
                // empty string.
                foreach (var instance in registeredInstances)
                {
                    sb.AppendLine(instance.Id.ToString());
                }
                return sb.ToString();
            }
        }

        public void RegisterNewInstance(Guid instanceIdentifier)
        {
            var newInstance = new AttachedApplicationInstance {Id = instanceIdentifier};
            // Contains works with a newly built object because AttachedApplicationInstance
            // overrides Equals on Id; a duplicate Guid is ignored and raises no notice.
            if (registeredInstances.Contains(newInstance))
                return;
            registeredInstances.Add(newInstance);
            RefreshDisplay();
        }
        

        public void UnregisterInstance(Guid instanceIdentifier)
        {
            var instance = new AttachedApplicationInstance { Id = instanceIdentifier };
            // An unknown Guid is ignored, so the application is not removed and no notice is
            // raised.
            if (registeredInstances.Contains(instance) == false)
                return;
            registeredInstances.Remove(instance);

            // When the last instance leaves, the application drops itself from the model's list
            // and still raises its notices afterwards.
            if(registeredInstances.Count == 0)
            {
                applicationModel.AttachedApplications.Remove(this);
            }
            RefreshDisplay();
        }

        private void RefreshDisplay()
        {
            this.NotifyOfPropertyChange(()=>DisplayName);
            this.NotifyOfPropertyChange(()=>Details);
        }
    }

    public class AttachedApplicationInstance
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Two instances are equal when their Ids match; GetHashCode uses the same Id, which keeps
        /// the two consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            var applicationInstance = obj as AttachedApplicationInstance;
            if(applicationInstance == null)
                return false;
            return Id == applicationInstance.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
