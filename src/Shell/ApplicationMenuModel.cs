/*
 * Builds the items of the application's Reports and Guidance menus and opens help or about pages
 * in the browser. The constructor fills both lists once from the navigator's reports and the
 * current profile's alerts, and the lists are then exposed untyped for binding. Report items
 * switch the navigator to the reports screen and then to their report. Guidance items open the
 * alert's help topic through OpenHelpTopic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using System.ComponentModel;
using HibernatingRhinos.Profiler.Client.Licensing;
using MenuItem = System.Windows.Controls.MenuItem;

namespace HibernatingRhinos.Profiler.Client.Shell
{
    /// <summary>
    /// Menu lists are filled only in the constructor, so reports added to the navigator later get
    /// no item.
    /// </summary>
    public class ApplicationMenuModel
    {
        private readonly LicenseInformationModel licenseInfo;
        private readonly List<MenuItem> reportMenuItems = new List<MenuItem>();
        private readonly List<MenuItem> guidanceMenuItems = new List<MenuItem>();

        /// <summary>
        /// Neither build method reads licenseInfo, so assigning it after them changes nothing.
        /// </summary>
        public ApplicationMenuModel(NavigatorModel navigatorModel, LicenseInformationModel licenseInformation)
        {
            BuildReportsMenu(navigatorModel);
            BuildGuidanceMenu();

            licenseInfo = licenseInformation;
        }

        /// <summary>
        /// Read from Profile.Current on every access instead of being cached.
        /// </summary>
        public string AboutUrl
        {
            get
            {
                return Profile.Current.AboutUrl;
            }
        }

        public System.Collections.IEnumerable ReportMenuItems
        {
            get
            {
                return reportMenuItems;
            }
        }

        public System.Collections.IEnumerable GuidanceMenuItems
        {
            get
            {
                return guidanceMenuItems;
            }
        }

        public LicenseInformationModel LicenseInfo
        {
            get
            {
                return licenseInfo;
            }
        }

        private void BuildReportsMenu(NavigatorModel navigatorModel)
        {
            // One menu item per report, in the order of Reports.Items.
            foreach (var report in navigatorModel.Reports.Items)
            {
                // The click lambda captures this local, so each item activates its own report.
                var theReport = report;

                var menuItem = new MenuItem();
                menuItem.Header = theReport.DisplayName;
                menuItem.Click += (sender, args) =>
                {
                    // The reports screen is activated in the navigator first, then the chosen
                    // report inside it, so a click from any other screen still ends on that
                    // report.
                    navigatorModel.ActivateItem(navigatorModel.Reports);
                    navigatorModel.Reports.ActivateItem(theReport);
                };
                reportMenuItems.Add(menuItem);
            }
        }

        private void BuildGuidanceMenu()
        {
            AlertInformation[] alerts;
            // The Cosmos DB profile gets its own alert set. Every other profile shares the general
            // set below.
            if (Profile.Current is CosmosDBProfile)
            {
                // Sorted by the untranslated Title, so menu order follows those titles even when
                // the shown headers are translated.
                alerts = new List<AlertInformation>
                {
                    AlertInformation.Cosmos.ProvidePartitionKeyExplicitly,
                    AlertInformation.Cosmos.FavorQueriesWithPartitionKey,
                    AlertInformation.Cosmos.ZeroIndexUtilizationRatio,
                    AlertInformation.Cosmos.LowIndexUtilizationRatio,
                    AlertInformation.Cosmos.NonSuccessfulResponseStatusCode,
                    AlertInformation.Cosmos.RequestTimeoutStatusCode,
                    AlertInformation.Cosmos.UpperLowerFunctionUsage,
                    AlertInformation.Cosmos.EntityTooLargeStatusCode,
                    AlertInformation.Cosmos.ConflictStatusCode,
                    AlertInformation.Cosmos.RetryWithStatusCode,
                    AlertInformation.Cosmos.ContainsFunctionUsage,
                    AlertInformation.Cosmos.StringSystemFunctionThatDoesNotUtilizeIndex,
                    AlertInformation.Cosmos.MathematicalSystemFunctionThatDoesNotUtilizeIndex,
                    AlertInformation.SelectNPlusOne,
                    AlertInformation.UnboundedResultSet
                }.OrderBy(x => x.Title).ToArray();
            }
            else
            {
                alerts = new List<AlertInformation>
                {
                    AlertInformation.SelectNPlusOne,
                    AlertInformation.TooManyDatabaseCalls,
                    AlertInformation.UnboundedResultSet,
                    AlertInformation.ExcessiveNumberOfRowsWarning,
                    AlertInformation.UseOfImplicitTransactionIsDiscouragedWarning,
                    AlertInformation.CrossThreadSessionUsage,
                    AlertInformation.LargeNumberOfWrites,
                }.OrderBy(x => x.Title).ToArray();
            }
            foreach (var alert in alerts)
            {
                var theAlert = alert;

                var menuItem = new MenuItem();

                // We want to strip trailing '.', '?', and '!' if they're present. They occur sometimes in the advice.
                var translatedAlertTitle = Profile.Current.Translate(theAlert.Title, true);
                // Split cuts at the first of these characters anywhere in the title, not only at
                // the end, and element 0 keeps the text before it. For example, "Too many calls.
                // Use batching!" becomes "Too many calls", and a title with none of them stays
                // whole.
                char[] trailingCharsToStrip = { '!', '.', '?' };
                var alertTitleParts = translatedAlertTitle.Split(trailingCharsToStrip);
                menuItem.Header = alertTitleParts[0];
                // The lambda captures theAlert, so each item opens its own alert's topic.
                menuItem.Click += (sender, args) => OpenHelpTopic(theAlert.HelpTopic);
                guidanceMenuItems.Add(menuItem);
            }
        }

        /// <summary>
        /// A null or empty topic does nothing. Otherwise the URL is built by the profile under the
        /// "alert" category.
        /// </summary>
        public void OpenHelpTopic(string topic)
        {
            if (string.IsNullOrEmpty(topic))
                return;

            var failedMessage = "Unable to open browser for help topic: " + topic + ".";
            // The failure message names the topic, so a browser that fails to open points to the
            // page that was wanted.
            BrowserLauncher.Url(Profile.Current.GetLearnTopic("alert", topic), failedMessage);
        }

        public void OpenAboutPage()
        {
            const string failedMessage = "Unable to open browser for about page.";
            BrowserLauncher.Url(Profile.Current.AboutUrl, failedMessage);
        }
    }
}
