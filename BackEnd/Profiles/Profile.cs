/*
 * The profile the program runs as: what it calls things, what it supports and which screens it
 * builds. It is read once from the application's configuration file (appSettings key "Profile"),
 * and is the SQL profile unless that names the Cosmos DB one.
 */
using System.Configuration;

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

		public static Profile Load(string profileName)
		{
			if (profileName == CosmosDBProfile.Name)
				return new CosmosDBProfile();
			return new SqlProfile();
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
	}
}
