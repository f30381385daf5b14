/*
 * Sends an error report to the profile's error URL as a form-encoded POST and returns the server's
 * response body as text. The form carries the exception text, user id and e-mail, machine and
 * framework details, and build information. GetEmail replaces a blank or invalid address with a
 * fixed placeholder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Host;
using HibernatingRhinos.Profiler.Client.Model;

namespace HibernatingRhinos.Profiler.Client.Services
{
	public class ErrorReporter
	{
		/// <summary>
		/// Read once when the reporter is constructed, from the current profile.
		/// </summary>
		private readonly string baseUrl = Profile.Current.ErrorUrl;
		public string ReportError(UserPreferences userSettings, Exception e)
		{
            var clientAssembly = typeof(ErrorReporter).Assembly;
            var clientFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(clientAssembly.Location);
            var formData = new Dictionary<string, string>
                           {
                               { "UserId", userSettings.UserId.ToString() },
                               { "Error", e + Environment.NewLine + "----- EOF report from client." },
                               { "UserName", Environment.UserName },
                               { "OperationSystem", Environment.OSVersion.ToString() },
                               { "ProcessorCount", Environment.ProcessorCount.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                               { "UserEmail", GetEmail(userSettings.EmailAddress) },
                               { "FrameworkVersion", Environment.Version.ToString() },
                               { "Build", BuildInfo.GetCurrentBuild() + ":" + clientFileVersionInfo},
                               { "Reporter", "Client" },
                               { "Profile", Profile.CurrentProfile }
                           };

			var sb = new StringWriter();

			// Keys and values are percent-encoded and each pair ends with '&', so a body such as
			// UserId=42&Error=...& keeps a trailing ampersand; null values become Null_Value.
			foreach (var kvp in formData)
			{
				sb.Write(Uri.EscapeDataString(kvp.Key ?? "Null_Key"));
				sb.Write("=");
				sb.Write(Uri.EscapeDataString(kvp.Value ?? "Null_Value"));
				sb.Write("&");
			}

			var data = sb.GetStringBuilder().ToString();

			var request = (HttpWebRequest)WebRequest.Create(baseUrl);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";


			// Disposing the writer closes the request stream, which must happen before GetResponse
			// sends the body.
			using (var writer = new StreamWriter(request.GetRequestStream()))
			{
				writer.Write(data);
				writer.Flush();
			}

			// Network or HTTP errors raised by GetResponse propagate to the caller.
			using (var response = request.GetResponse())
			using (var responseStream = response.GetResponseStream())
			using (var sr = new StreamReader(responseStream) )
			{
				return sr.ReadToEnd();
			}
		}



		private string GetEmail(string emailAddress)
		{
			// Null, empty or whitespace-only input gets one placeholder and a failing validator
			// gets another, so the field is never left empty.
			if (string.IsNullOrWhiteSpace(emailAddress))
				return "no-provided-email@errors.example";
			if (ModelValidator.EmailValidator(emailAddress) == false)
				return "no-valid-email@errors.example";
			return emailAddress;
		}
	}
}
