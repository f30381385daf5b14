using System.Collections.Generic;
using HibernatingRhinos.Profiler.Client.Startup;
using HibernatingRhinos.Profiler.Client.Startup.Logic;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	public class ParserTests
	{
		// The field kinds of ProfArguments.
		public class Arguments
		{
			public bool CmdLineMode;
			public int Port;
			public string InputFile;
			public ReportFormat[] ReportFormat = new ReportFormat[1];
		}

		[Fact]
		public void ParseArguments_fills_switches_named_after_public_fields()
		{
			var target = new Arguments();

			var ok = Parser.ParseArguments(new[] { "/cmdlinemode", "-Port:8081", "/InputFile:C:\\a capture", "/ReportFormat:html", "/reportformat:Xml" }, target, _ => { });

			Assert.True(ok);
			Assert.True(target.CmdLineMode);
			Assert.Equal(8081, target.Port);
			Assert.Equal("C:\\a capture", target.InputFile);
			Assert.Equal(new[] { ReportFormat.Html, ReportFormat.Xml }, target.ReportFormat);
		}

		[Theory]
		[InlineData("/Verbose", "/Verbose")]
		[InlineData("/Port:eighty", "/Port")]
		[InlineData("/ReportFormat:Pdf", "/ReportFormat")]
		[InlineData("capture.file", "capture.file")]
		public void ParseArguments_reports_an_unknown_switch_or_a_bad_value(string arg, string named)
		{
			var reported = new List<string>();

			Assert.False(Parser.ParseArguments(new[] { arg }, new Arguments(), reported.Add));
			Assert.Contains(named, Assert.Single(reported));
		}
	}
}
