/*
 * Outcome of running an operation. Successful carries the raw response text, and Failure carries
 * an exception that may be null. The private constructor leaves the two factory methods as the
 * only way to create one.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.Infrastructure;
using HibernatingRhinos.Profiler.Client.Cosmos;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.Cosmos
{
    public class OperationExecutionResult
    {
        public string Response;
        public bool Success;
        public Exception Error;

        private OperationExecutionResult()
        {
        }

        public static OperationExecutionResult Failure(Exception error = null)
        {
            return new OperationExecutionResult { Success = false, Error = error };
        }

        public static OperationExecutionResult Successful(string response)
        {
            return new OperationExecutionResult { Success = true, Response = response };
        }
    }
}
