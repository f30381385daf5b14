/*
 * Checks that ErrorReporter posts an error as a URL-encoded form to the address named in
 * configuration and returns the server's reply. The test writes a temporary configuration file
 * naming a local HttpListener and runs the reporter inside a new application domain that loads
 * that file. A background task answers the single request and captures its method, content type
 * and body. The domain hands its result back through SetData and GetData.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using HibernatingRhinos.Profiler.Client.ErrorReporting;
using HibernatingRhinos.Profiler.Client.Settings;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	public class ErrorReporterTests
	{
		/// <summary>
		/// The report runs as a program (an application domain) whose configuration names a local
		/// listener as the error address.
		/// </summary>
		[Fact]
		public void An_error_is_posted_as_a_form_to_the_configured_error_address_and_the_reply_is_returned()
		{
			// The listener prefix and the configured error address are the same URL, on a free
			// port.
			var url = "http://localhost:" + FakeAppender.FreePort() + "/errors/";
			var config = Path.GetTempFileName();
			File.WriteAllText(config, "<configuration><appSettings><add key=\"ErrorUrl\" value=\"" + url + "\" /></appSettings></configuration>");
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(url);
				listener.Start();
				// Serves exactly one request. It replies "report 42" and returns the method,
				// content type and body joined by spaces, which are split apart again below.
				var received = Task.Run(() =>
				{
					var context = listener.GetContext();
					var form = new StreamReader(context.Request.InputStream).ReadToEnd();
					var reply = Encoding.UTF8.GetBytes("report 42");
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
					return context.Request.HttpMethod + " " + context.Request.ContentType + " " + form;
				});
				// The new domain reads the temporary file as its configuration, so the reporter
				// inside it picks up the local address.
				var domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
				try
				{
					// Report runs inside the other domain, so its result comes back through the
					// domain's data slot rather than a return value.
					domain.DoCallBack(Report);
					Assert.Equal("report 42", domain.GetData("result"));
				}
				finally
				{
					// The domain is unloaded before its configuration file is deleted.
					AppDomain.Unload(domain);
					File.Delete(config);
				}

				var request = received.Result.Split(' ');
				Assert.Equal("POST", request[0]);
				Assert.Equal("application/x-www-form-urlencoded", request[1]);
				// The trailing '&' is trimmed, then each name=value pair is unescaped into a
				// dictionary.
				var fields = request[2].TrimEnd('&').Split('&').Select(x => x.Split('=')).ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));
				Assert.StartsWith("System.InvalidOperationException: boom", fields["Error"]);
				Assert.Equal("dev@shop.example", fields["UserEmail"]);
				Assert.StartsWith("PRIVATE-BUILD:", fields["Build"]);
				Assert.Equal("SQL", fields["Profile"]);
			}
		}

		private static void Report()
		{
			var preferences = new UserPreferences { EmailAddress = "dev@shop.example" };
			AppDomain.CurrentDomain.SetData("result", new ErrorReporter().ReportError(preferences, new InvalidOperationException("boom").ToString()));
		}
	}
}
