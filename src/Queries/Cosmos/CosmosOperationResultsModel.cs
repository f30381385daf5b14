/*
 * Screen model that runs a Cosmos operation against the user's current connection and holds the
 * outcome for display. Response gets the indented JSON on success and Exception gets the error.
 * EditConnection reruns the query once the user confirms the connection dialog.
 */
using System;
using System.Threading.Tasks;
using HibernatingRhinos.Profiler.Client.Cosmos;
using HibernatingRhinos.Profiler.Client.Extensions;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Connections;

namespace HibernatingRhinos.Profiler.Client.Queries.Cosmos
{
    public class CosmosOperationResultsModel : ProfilerScreen
    {
        private readonly ITrackingService trackingService;

        public CosmosOperationResultsModel(CosmosOperationModel operation, ITrackingService trackingService)
        {
            this.trackingService = trackingService;
            Operation = operation;
            DisplayName = "Query Results";
        }

        public CosmosOperationModel Operation { get; }

        public string Response { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// Returns false only when no connection is set and the user cancels the connection dialog;
        /// every attempted run returns true, whether it succeeded or failed.
        /// </summary>
        public async Task<bool> GetQueryResults()
        {
            var connection = UserPreferencesHolder.UserSettings.GetCurrentConnection();
            if (connection == null)
            {
                if (Dialog.Show<EditConnectionModel>() == false)
                    return false;
                // Starts over, so the dialog keeps coming back until a connection exists or the
                // user cancels.
                return await GetQueryResults();
            }

            // Cleared first so a failed run does not leave the previous response on screen.
            Response = null;
            try
            {
                var executor = new RequestOperationExecutor(Operation);
                var result = await executor.GetResult(connection);

                // JToken.Parse throws on text that is not JSON, and the catch below records that
                // as the Exception.
                if (result.Success)
                    Response = JToken.Parse(result.Response).ToString(Formatting.Indented);

                Exception = result.Error;
            }
            catch (Exception ex)
            {
                Exception = ex;
            }

            return true;
        }

        public void Close()
        {
            TryClose();
        }

        public async void EditConnection()
        {
            if (Dialog.Show(new EditConnectionModel(trackingService)) == false)
                return;

            await GetQueryResults();
        }
    }
}
