/*
 * The header that opens every appender connection and every capture file: a magic number and the
 * protocol version, before the length-delimited MessageWrapper records.
 */
using System.IO;

namespace HibernatingRhinos.Profiler.Appender.Channels
{
	public static class AppenderVersion
	{
		public const int Magic = 0x46525048;
		public const int Version = 1;

		public static void WriteVersion(Stream stream)
		{
			var writer = new BinaryWriter(stream);
			writer.Write(Magic);
			writer.Write(Version);
			writer.Flush();
		}

		/// <summary>
		/// Reads the header and throws InvalidDataException when the stream does not start with it.
		/// </summary>
		public static void ReadVersion(Stream stream)
		{
			var header = new byte[8];
			var read = 0;
			while (read < header.Length)
			{
				var count = stream.Read(header, read, header.Length - read);
				if (count == 0)
					throw new InvalidDataException("The stream ended before the appender's version header.");
				read += count;
			}
			var reader = new BinaryReader(new MemoryStream(header));
			if (reader.ReadInt32() != Magic)
				throw new InvalidDataException("The stream is not a profiler capture or appender connection.");
			var version = reader.ReadInt32();
			if (version != Version)
				throw new InvalidDataException("Unsupported appender protocol version " + version + ".");
		}
	}
}
