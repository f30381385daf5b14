/*
 * Asks a profiler running in command-line mode to stop by connecting on the loopback address at
 * the given port and sending a shutdown message. Returns 0 once the message is flushed, or -2
 * after printing the error if anything fails. The console is released in either case.
 */
using System;
using System.Net;
using System.Net.Sockets;
using HibernatingRhinos.Profiler.Appender.Channels;
using HibernatingRhinos.Profiler.Appender.Messages;
using Google.Protobuf;

namespace HibernatingRhinos.Profiler.Client.Startup
{
	public class ShutdownCommand : IStartupCommand
	{
		private readonly int port;

		public ShutdownCommand(int port)
		{
			this.port = port;
		}

		public int Execute()
		{
			try
			{
				using (var client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, port);

					using (var stream = client.GetStream())
					{
						// The version header goes first, then the message as a length-prefixed
						// protobuf record.
						AppenderVersion.WriteVersion(stream);
						var messageWrapper = new MessageWrapper
						{
							MessageId = Guid.NewGuid().ToString(),
							Type = MessageWrapper.Types.MessageType.ShutdownProfParams
						};
						messageWrapper.WriteDelimitedTo(stream);
						stream.Flush();
					}
				}
				return 0;
			}
			catch (Exception e)
			{
				StartupParser.WriteLineToConsole("Could not shut down profiling!");
				StartupParser.WriteLineToConsole("The profiler is probably not running in command line mode or was shutdown");
				StartupParser.WriteLineToConsole(e.ToString());
				return -2;
			}
			finally
			{
				StartupParser.FreeConsoleIfNeeded();
			}
		}
	}
}
