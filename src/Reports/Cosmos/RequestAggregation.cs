/*
 * Holds one aggregated request: its count, operation type, average duration and charge, request
 * text, body and related sessions. Each setter raises a property change for bindings. CreateFrom
 * fills every field from a RequestAggregationSnapshot. UpdateFrom later refreshes only the
 * statistics and sessions, so the text fields keep their creation values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using HibernatingRhinos.Profiler.Appender.CosmosDB.Integration;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    public class RequestAggregation : SelectionBase
    {
        private int count;
        private CosmosOperationType requestType;
        /// <summary>
        /// Both averages are nullable, and a null average passes through UpdateFrom, CreateFrom and
        /// Duration unchanged instead of becoming zero.
        /// </summary>
        private double? averageDuration;
        private double? averageRequestCharge;
        private string shortRequestInfo;
        private string formattedRequestInfo;
        private string body;

        public int Count
        {
            get { return count; }
            set
            {
                count = value;
                NotifyOfPropertyChange(() => Count);
            }
        }

        public CosmosOperationType RequestType
        {
            get { return requestType; }
            set
            {
                requestType = value;
                NotifyOfPropertyChange(() => RequestType);
            }
        }

        public double? AverageDuration
        {
            get { return averageDuration; }
            set
            {
                averageDuration = value;
                NotifyOfPropertyChange(() => AverageDuration);
            }
        }
        
        public double? AverageRequestCharge
        {
            get { return averageRequestCharge; }
            set
            {
                averageRequestCharge = value;
                NotifyOfPropertyChange(() => AverageRequestCharge);
            }
        }

        /// <summary>
        /// Starts as an empty list so that the count check in the RelatedSessions setter has a
        /// value to compare against on the first assignment.
        /// </summary>
        private IEnumerable<RelatedSessionSpecification> relatedSessions = new List<RelatedSessionSpecification>();

        /// <summary>
        /// Builds a new QueryDuration on each read and puts the average duration into both fields.
        /// The int? cast drops the fraction, so 12.7 becomes 12, and null stays null.
        /// </summary>
        public QueryDuration Duration
        {
            get
            {
                return new QueryDuration()
                {
                    InDatabase = (int?)averageDuration,
                    InNHibernate = (int?) averageDuration
                };
            }
        }

        public string ShortRequestInfo
        {
            get { return shortRequestInfo; }
            set
            {
                shortRequestInfo = value;
                NotifyOfPropertyChange(() => ShortRequestInfo);
            }
        }

        public string FormattedRequestInfo
        {
            get { return formattedRequestInfo; }
            set
            {
                formattedRequestInfo = value;
                NotifyOfPropertyChange(() => FormattedRequestInfo);
            }
        }

        public string Body
        {
            get { return body; }
            set
            {
                body = value;
                NotifyOfPropertyChange(() => Body);
            }
        }

        public IEnumerable<RelatedSessionSpecification> RelatedSessions
        {
            get { return relatedSessions; }
            // The list is replaced only when the number of sessions changes. Going from two
            // sessions to two different ones keeps the old list and raises no notification. Both
            // sequences are enumerated to count them.
            set
            {
                if (relatedSessions.Count() == value.Count())
                    return;
                relatedSessions = value;
                NotifyOfPropertyChange(() => RelatedSessions);
            }
        }

        /// <summary>
        /// ShortRequestInfo, FormattedRequestInfo and Body stay as CreateFrom set them, and the
        /// report lists compare some of these values when finding this item.
        /// </summary>
        public void UpdateFrom(RequestAggregationSnapshot request)
        {
            Count = request.Count;
            RequestType = request.RequestType;
            AverageDuration = request.AverageDuration;
            AverageRequestCharge = request.AverageRequestCharge;
            RelatedSessions = request.RelatedSessions;
        }

        /// <summary>
        /// In the initializer, RelatedSessions goes through the count check against the initial
        /// empty list. A snapshot with no sessions therefore leaves that empty list in place.
        /// </summary>
        public static RequestAggregation CreateFrom(RequestAggregationSnapshot request)
        {
            return new RequestAggregation
            {
                AverageDuration = request.AverageDuration,
                AverageRequestCharge = request.AverageRequestCharge,
                Count = request.Count,                
                FormattedRequestInfo = request.FormattedRequestInfo,
                ShortRequestInfo = request.ShortRequestInfo,
                Body = request.Body,
                RelatedSessions = request.RelatedSessions,
                RequestType = request.RequestType
            };
        }
    }
}
