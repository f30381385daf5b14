/*
 * An update task that downloads the package zip for a given build and extracts the profiler's
 * files into the updater's temp folder. It reports those files as cold updates that map each file
 * name to its extracted path. Prepare must run first: it resets the temp folder, downloads and
 * extracts, and fills the file list that GetColdUpdates enumerates. Execute and Rollback do no
 * work and report success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Extensions;
using log4net;
using NAppUpdate.Framework;
using NAppUpdate.Framework.Conditions;
using NAppUpdate.Framework.Sources;
using NAppUpdate.Framework.Tasks;
using System.IO.Compression;


namespace HibernatingRhinos.Profiler.Client.Infrastructure.AutoUpdate
{
    public class AutoUpdateTask : IUpdateTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AutoUpdateTask));
        private IList<string> filesList;
        private readonly string updateDirectory;
        public AutoUpdateTask()
        {
            Attributes = new Dictionary<string, string>();
            UpdateConditions = new BooleanCondition();

            // The temp folder is taken from the update manager singleton when the task is
            // constructed and reused by every later step.
            updateDirectory = UpdateManager.Instance.TempFolder;
        }

        public IDictionary<string, string> Attributes { get; private set; }
        public string Description { get; set; }
        public BooleanCondition UpdateConditions { get; set; }
        public string OriginalBuildNumber { get; set; }
        public bool Prepare(IUpdateSource source)
        {
            // Deleting and recreating the folder means each attempt starts from an empty
            // directory.
            updateDirectory.DeleteDirectory();
            try
            {
                Directory.CreateDirectory(updateDirectory);
            }
            catch (Exception e)
            {
                Log.Error("Error on creating a temp directory for auto update task", e);
                throw new UpdateProcessFailedException("Couldn't create a temp directory for auto update", e);
            }

            string zipLocation = null;
            try
            {
                // The package address is the profile's download URL with the raw build string
                // appended. A false result or an empty zip path makes Prepare return false, while
                // exceptions are rethrown as UpdateProcessFailedException.
                if (source.GetData(
                        Profile.Current.VersionDownloadUrl + OriginalBuildNumber, string.Empty, ref zipLocation) == false)
                    return false;
            }
            catch (Exception e)
            {
                Log.Error("Cannot get update package from source", e);
                throw new UpdateProcessFailedException("Couldn't get Data from source", e);
            }

            if (string.IsNullOrEmpty(zipLocation))
                return false;
            return Extract(zipLocation);
        }


        bool Extract(string zipLocation)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipLocation))
                {
                    filesList = new List<string>();
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Only entries under Profiler\ are taken, skipping the Integration
                        // subfolder and any .config file. Entries are flattened to their bare file
                        // names, so when two entries share a name, the later one overwrites the
                        // earlier.
                        if (entry.FullName.StartsWith(@"Profiler\",StringComparison.OrdinalIgnoreCase)
                            && !entry.FullName.StartsWith(@"Profiler\Integration\", StringComparison.OrdinalIgnoreCase)
                            && ".config".Equals(Path.GetExtension(entry.Name), StringComparison.InvariantCultureIgnoreCase) == false)
                        {
                            string targetName = Path.Combine(updateDirectory, entry.Name);
                            entry.ExtractToFile(targetName, true);
                            filesList.Add(entry.Name);
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Update package zip file was corrupt: " + e);
                throw new InvalidOperationException("Zip file was corrupt", e);
            }
        }

        public bool Execute()
        {
            return true;
        }

        public IEnumerator<KeyValuePair<string, object>> GetColdUpdates()
        {
            // Until Extract succeeds the list is null, so nothing is yielded.
            if (filesList == null)
                yield break;

            foreach (string file in filesList)
            {
                yield return new KeyValuePair<string, object>(file, Path.Combine(updateDirectory, file));
                // This log line runs only when the consumer asks for the next item, after the pair
                // has been yielded.
                Log.DebugFormat("Registering file {0} to be updated with {1}", file, Path.Combine(updateDirectory, file));
            }
        }

        public bool Rollback()
        {
            return true;
        }
    }
}
