/*
 * Stand-in for Rhino.Licensing, the licence validation library with its licence server, which no
 * registry here serves. It always refuses: no licence file or server is ever accepted, so the
 * program's licence and trial checks stay in force. Only what the client calls is here.
 */
using System;
using System.Collections.Generic;
using log4net;
using Rhino.Licensing.Discovery;

namespace Rhino.Licensing
{
	public enum InvalidationType
	{
		CannotGetNewLicense,
		TimeExpired
	}

	public class LicenseValidator
	{
		protected static readonly ILog Logger = LogManager.GetLogger(typeof(LicenseValidator));

		public LicenseValidator(string publicKey, string licensePath)
		{
			LicenseAttributes = new Dictionary<string, string>();
		}

		public LicenseValidator(string publicKey, string licensePath, string licenseServerUrl, Guid clientId)
			: this(publicKey, licensePath)
		{
		}

		public string SubscriptionEndpoint { get; set; }

		public IDictionary<string, string> LicenseAttributes { get; private set; }

		// A licence that is never accepted is never invalidated nor found twice: nothing raises these.
		public event Action<InvalidationType> LicenseInvalidated { add { } remove { } }

		public event EventHandler<DiscoveryHost.ClientDiscoveredEventArgs> MultipleLicensesWereDiscovered { add { } remove { } }

		public virtual void AssertValidLicense()
		{
			throw new NotValidLicenseFileException("No licence can be validated here: the licensing stand-in refuses every licence.");
		}
	}

	public class NotValidLicenseFileException : Exception
	{
		public NotValidLicenseFileException(string message) : base(message)
		{
		}
	}

	public class LicenseUpgradeRequiredException : Exception
	{
		public LicenseUpgradeRequiredException(string message) : base(message)
		{
		}
	}
}

namespace Rhino.Licensing.Discovery
{
	public class DiscoveryHost
	{
		public class ClientDiscoveredEventArgs : EventArgs
		{
			public string MachineName { get; set; }
			public string UserName { get; set; }
			public Guid UserId { get; set; }
		}
	}
}
