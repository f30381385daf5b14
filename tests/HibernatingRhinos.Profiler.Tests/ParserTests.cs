/*
 * Tests StartupParser's choice of command for each command line and the values it stores in its
 * static CurrentArguments. Parser.ParseArguments reports an unknown switch or a bad value through
 * a callback. ShutdownCommand makes a listening bridge raise its shutdown event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Startup;
using HibernatingRhinos.Profiler.Client.Startup.Logic;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	public class ParserTests
	{
		[Fact]
		public void Each_command_line_gives_its_start_with_its_values()
		{
			// No arguments selects the standard GUI start.
			Assert.Equal("StandardGuiCommand", StartupParser.ParseCommandLineArguments(new string[0]).GetType().Name);

			var commandLine = StartupParser.ParseCommandLineArguments(new[]
			{
				"/cmdlinemode", "-Port:8081", "/InputFile:C:\\a capture", "/File:report", "/ReportFormat:html", "/reportformat:Xml"
			});
			var arguments = StartupParser.CurrentArguments;
			Assert.IsType<CommandLineCommand>(commandLine);
			Assert.Equal(8081, arguments.SpecifiedPortOrDefaultPort);
			Assert.Equal("C:\\a capture", arguments.InputFile);
			Assert.Equal("report", arguments.File);
			Assert.Equal(new[] { ReportFormat.Html, ReportFormat.Xml }, arguments.ReportFormat);

			Assert.IsType<ShutdownCommand>(StartupParser.ParseCommandLineArguments(new[] { "/Shutdown", "/Port:8081" }));
			// When no format is given, the report format defaults to Json.
			Assert.Equal(new[] { ReportFormat.Json }, new ProfArguments().ReportFormat);
		}

		[Theory]
		[InlineData("/Verbose", "/Verbose")]
		[InlineData("/Port:eighty", "/Port")]
		[InlineData("/ReportFormat:Pdf", "/ReportFormat")]
		[InlineData("capture.file", "capture.file")]
		public void ParseArguments_reports_an_unknown_switch_or_a_bad_value(string arg, string named)
		{
			var reported = new List<string>();

			// Each bad argument gives one message, and that message names the switch or the
			// argument.
			Assert.False(Parser.ParseArguments(new[] { arg }, new ProfArguments(), reported.Add));
			Assert.Contains(named, Assert.Single(reported));
		}

		[Fact]
		public void ShutdownCommand_stops_a_listening_bridge()
		{
			using (var bridge = new BackendBridge())
			{
				var port = FakeAppender.FreePort();
				bridge.Start(port, null);
				var raised = new ManualResetEventSlim();
				bridge.Notifications.ShutdownAndOutputReport += raised.Set;

				// The command returns 0, and the bridge raises ShutdownAndOutputReport within ten
				// seconds.
				Assert.Equal(0, new ShutdownCommand(port).Execute());
				Assert.True(raised.Wait(TimeSpan.FromSeconds(10)));
			}
		}
	}
}
