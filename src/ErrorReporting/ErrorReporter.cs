/*
 * Sends an error report to the profile's error URL as a URL-encoded form POST and returns the
 * server's response body as text. ReportError first gathers user, machine and build details into a
 * dictionary. It then encodes each pair, writes the form to the request stream and reads the
 * reply. GetEmail replaces a missing or invalid address with a fixed placeholder, so the e-mail
 * field is always filled. Network and HTTP failures propagate to the caller as exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Settings;
using log4net;


namespace HibernatingRhinos.Profiler.Client.ErrorReporting
{
	public class ErrorReporter
	{
		/// <summary>
		/// This is read once, when the reporter is constructed, so a later change to the current
		/// profile does not affect an existing instance.
		/// </summary>
		private readonly string baseUrl = Profile.Current.ErrorUrl;

		public string ReportError(UserPreferences userPreferences, string errorMessage)
		{
			var localFileVersionInfo = FileVersionInfo.GetVersionInfo(typeof(ErrorReporter).Assembly.Location);

			var data = new Dictionary<string, string>
						{
							{"UserId", userPreferences.UserId.ToString()},
							{"Error", errorMessage + Environment.NewLine + "----- EOF report."},
							{"UserName", Environment.UserName},
							{"OperationSystem", Environment.OSVersion.ToString()},
							{"ProcessorCount", Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture)},
							{"UserEmail", GetEmail(userPreferences.EmailAddress)},
							{"FrameworkVersion",Environment.Version.ToString()},
							{"Build", BuildInfo.GetCurrentBuild() + ":" + localFileVersionInfo},
							{"Reporter", "Client"},
							{"Profile", Profile.CurrentProfile}
						};

			var builder = new StringBuilder();
			foreach (var item in data)
			{
				// Null keys and values become marker text so that the escaping call never receives
				// null. Every pair ends with '&', which leaves a trailing one: for example, pairs
				// a=1 and b=2 give 'a=1&b=2&'.
				builder.Append(Uri.EscapeDataString(item.Key ?? "Null_Key"));
				builder.Append("=");
				builder.Append(Uri.EscapeDataString(item.Value ?? "Null_Value"));
				builder.Append("&");
			}

			var formData = builder.ToString();

			var request = (HttpWebRequest) WebRequest.Create(baseUrl);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";

			using (var sw = new StreamWriter(request.GetRequestStream())) {
				sw.Write(formData);
				sw.Flush();
			}

			using (var response = request.GetResponse()) {
				using (var sr = new StreamReader(response.GetResponseStream())) {
					return sr.ReadToEnd();
				}
			}
		}

		private string GetEmail(string emailAddress)
		{
			if (string.IsNullOrWhiteSpace(emailAddress)) {
				return "no-provided-email@reporting.example";
			}
			if (!ModelValidator.EmailValidator(emailAddress)) {
				return "no-valid-email@reporting.example";
			}
			return emailAddress;
		}
	}
}
