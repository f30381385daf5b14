/*
 * Holds a list of Session objects and has no behavior beyond the settable Sessions property.
 */
using System.Collections.Generic;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using Newtonsoft.Json;

namespace HibernatingRhinos.Profiler.Client.Shell
{
    public class StarredSessionsStorage
    {
        public List<Session> Sessions { get; set; }
    }
}
