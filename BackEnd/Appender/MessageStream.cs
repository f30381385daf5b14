/*
 * Reads the records of an appender connection or a capture file: the version header, then
 * length-delimited MessageWrapper records until the stream ends.
 */
using System.Collections.Generic;
using System.IO;
using Google.Protobuf;

namespace HibernatingRhinos.Profiler.Appender.Messages
{
	public static class MessageStream
	{
		public static IEnumerable<MessageWrapper> Read(Stream stream)
		{
			Channels.AppenderVersion.ReadVersion(stream);
			while (true)
			{
				// The end of the stream is tested before each record: the parser throws at a clean end.
				var first = stream.ReadByte();
				if (first == -1)
					yield break;
				var length = ReadLength(stream, first);
				var buffer = new byte[length];
				var read = 0;
				while (read < length)
				{
					var count = stream.Read(buffer, read, length - read);
					if (count == 0)
						throw new InvalidDataException("The stream ended inside a record.");
					read += count;
				}
				yield return MessageWrapper.Parser.ParseFrom(buffer);
			}
		}

		private static int ReadLength(Stream stream, int current)
		{
			var length = 0;
			for (var shift = 0; ; shift += 7)
			{
				if (current == -1 || shift > 28)
					throw new InvalidDataException("Bad record length.");
				length |= (current & 0x7F) << shift;
				if ((current & 0x80) == 0)
					return length;
				current = stream.ReadByte();
			}
		}
	}
}
