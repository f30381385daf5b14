/*
 * The profile the program runs as: what it calls things, what it supports and which screens it
 * builds. It is read once from the application's configuration file (appSettings key "Profile"),
 * and is the SQL profile unless that names the Cosmos DB one. Every address it names comes from
 * the same file's appSettings (HomeUrl, AboutUrl, LearnUrl, ...).
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace HibernatingRhinos.Profiler.BackEnd.Profiles
{
	public abstract class Profile
	{
		private static Profile current;

		public static Profile Current
		{
			get { return current ?? (current = Load(ConfigurationManager.AppSettings["Profile"])); }
		}

		public static string CurrentProfile
		{
			get { return Current.ProfileName; }
		}

		public static string CurrentProfileDisplayName
		{
			get { return Current.DisplayName; }
		}

		public abstract string ProfileName { get; }
		public abstract string DisplayName { get; }
		public abstract string ShortName { get; }

		/// <summary>
		/// The words this profile puts in place of the [[token]]s of a text; a token not named
		/// here stands for itself.
		/// </summary>
		protected internal abstract IDictionary<string, string> Terms { get; }

		protected abstract SupportedFeatures[] Features { get; }

		public string HomeUrl { get { return Setting("HomeUrl"); } }
		public string AboutUrl { get { return Setting("AboutUrl"); } }
		public string ErrorUrl { get { return Setting("ErrorUrl"); } }
		public string TrialUrl { get { return Setting("TrialUrl"); } }
		public string TrialExtendedUrl { get { return Setting("TrialExtendedUrl"); } }
		public string SiteTrialUrl { get { return Setting("SiteTrialUrl"); } }
		public string LatestVersionUrl { get { return Setting("LatestVersionUrl"); } }
		public string DownloadUrl { get { return Setting("DownloadUrl"); } }

		public static Profile Load(string profileName)
		{
			if (profileName == CosmosDBProfile.Name)
				return new CosmosDBProfile();
			return new SqlProfile();
		}

		private static string Setting(string key)
		{
			return ConfigurationManager.AppSettings[key];
		}

		public bool Supports(SupportedFeatures feature)
		{
			return Features.Contains(feature);
		}

		/// <summary>
		/// The help page of a topic of the given kind (alert, error, faq). The topic is used as
		/// given, already escaped; a bad address throws UriFormatException.
		/// </summary>
		public string GetLearnTopic(string kind, string topic)
		{
			return new Uri(Setting("LearnUrl") + kind + "/" + topic).AbsoluteUri;
		}

		/// <summary>
		/// Whether a licence issued for the named profile is good for this one.
		/// </summary>
		public bool IsMatch(string profile)
		{
			return string.Equals(profile, ProfileName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The database connections whose statements can be run again and shown as plans.
		/// </summary>
		public virtual IEnumerable<ConnectionDefinition> GetAvailableConnectionTypes()
		{
			return new ConnectionDefinition[0];
		}
	}

	public class SqlProfile : Profile
	{
		public const string Name = "SQL";

		public override string ProfileName
		{
			get { return Name; }
		}

		public override string DisplayName
		{
			get { return "SQL Profiler"; }
		}

		public override string ShortName
		{
			get { return "SqlProf"; }
		}

		protected internal override IDictionary<string, string> Terms
		{
			get { return new Dictionary<string, string> { { "profile", "SQL" } }; }
		}

		protected override SupportedFeatures[] Features
		{
			get
			{
				return Enum.GetValues(typeof(SupportedFeatures)).Cast<SupportedFeatures>()
					.Where(x => x != SupportedFeatures.CosmosDBRequestCharge)
					.ToArray();
			}
		}

		public override IEnumerable<ConnectionDefinition> GetAvailableConnectionTypes()
		{
			return new ConnectionDefinition[]
			{
				new SqlServerConnectionDefinition(),
				new NpgsqlConnectionDefinition(),
				new MySqlConnectionDefinition(),
				new OracleConnectionDefinition(),
				new ManagedOracleConnectionDefinition(),
			};
		}
	}

	public class CosmosDBProfile : Profile
	{
		public const string Name = "CosmosDB";

		public override string ProfileName
		{
			get { return Name; }
		}

		public override string DisplayName
		{
			get { return "Cosmos DB Profiler"; }
		}

		public override string ShortName
		{
			get { return "CosmosDBProf"; }
		}

		protected internal override IDictionary<string, string> Terms
		{
			get
			{
				return new Dictionary<string, string>
				{
					{ "profile", "Cosmos DB" },
					{ "statements", "operations" },
					{ "queries", "operations" },
					{ "statementCount", "operationCount" },
					{ "shortSql", "shortOperation" },
					{ "formattedSql", "formattedOperation" },
					{ "table", "container" },
					{ "tables", "containers" },
				};
			}
		}

		protected override SupportedFeatures[] Features
		{
			get
			{
				return new[]
				{
					SupportedFeatures.QueryRowCount,
					SupportedFeatures.LogDurations,
					SupportedFeatures.Duration,
					SupportedFeatures.CosmosDBRequestCharge,
				};
			}
		}
	}
}
