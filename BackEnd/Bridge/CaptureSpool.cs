/*
 * The capture of what the backend holds: every record that built the model, in a temporary file
 * in the capture format, so that saving copies it and loading replays it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Protobuf;
using HibernatingRhinos.Profiler.Appender.Channels;
using HibernatingRhinos.Profiler.Appender.Messages;

namespace HibernatingRhinos.Profiler.BackEnd.Bridge
{
	internal class CaptureSpool
	{
		private readonly object sync = new object();
		private string path;
		private FileStream stream;

		public void Write(MessageWrapper message)
		{
			lock (sync)
			{
				Open();
				message.WriteDelimitedTo(stream);
			}
		}

		public void SaveTo(string target)
		{
			lock (sync)
			{
				Open();
				stream.Flush();
				File.Copy(path, target, true);
			}
		}

		/// <summary>
		/// Keeps the records that belong to no session and those of the given sessions.
		/// </summary>
		public void Keep(ICollection<string> sessionIds)
		{
			lock (sync)
			{
				if (stream == null)
					return;
				stream.Flush();
				stream.Position = 0;
				var kept = MessageStream.Read(stream)
					.Where(x => x.SessionId == "" || sessionIds.Contains(x.SessionId))
					.ToList();
				Delete();
				foreach (var message in kept)
					Write(message);
			}
		}

		public void Delete()
		{
			lock (sync)
			{
				if (stream == null)
					return;
				stream.Dispose();
				stream = null;
				File.Delete(path);
			}
		}

		private void Open()
		{
			if (stream != null)
				return;
			path = Path.GetTempFileName();
			stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
			AppenderVersion.WriteVersion(stream);
		}
	}
}
