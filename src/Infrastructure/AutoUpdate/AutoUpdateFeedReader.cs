/*
 * Decides from the update feed text whether a newer build exists. If one does, it hands the update
 * framework a single AutoUpdateTask carrying the feed's version string.
 */
using System;
using System.Collections.Generic;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using NAppUpdate.Framework;
using NAppUpdate.Framework.FeedReaders;
using NAppUpdate.Framework.Sources;
using NAppUpdate.Framework.Tasks;

namespace HibernatingRhinos.Profiler.Client.Infrastructure.AutoUpdate
{
    public class AutoUpdateFeedReader : IUpdateFeedReader
    {
        public int LatestVersionNumber { get; set; }
        public string OriginalBuildNumber { get; set; }

        public IList<IUpdateTask> Read(string feed)
        {
            if (NeedToUpdate(feed))
            {
                return new List<IUpdateTask>
                       {
                           new AutoUpdateTask
                           {
                               OriginalBuildNumber = OriginalBuildNumber
                           }
                       };
            }
            // When no update is needed, the result is null rather than an empty list.
            return null;
        }

        protected bool NeedToUpdate(string serverVersion)
        {
            // The untrimmed feed value is kept for the download URL, and only the part before the
            // first dash is parsed. For example, 1250-x parses as 1250, which updates a current
            // build of 1240 but not one of 1250.
            OriginalBuildNumber = serverVersion;
            int dashIndex = serverVersion.IndexOf("-", StringComparison.OrdinalIgnoreCase);
            if (dashIndex != -1)
                serverVersion = serverVersion.Substring(0, dashIndex);
            int newBuildNumber;
            if (int.TryParse(serverVersion, out newBuildNumber) == false)
                return false;
            if (OldVersion.TryGetCurrentBuildNumber(newBuildNumber, out int currentBuildNumber) == false)
                return false;
            LatestVersionNumber = newBuildNumber;
            if (currentBuildNumber >= newBuildNumber)
                return false;
            
            return true;
        }
    }
}
