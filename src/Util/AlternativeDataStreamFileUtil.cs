/*
 * Reads and writes a named NTFS alternate data stream of a file. It opens "file:stream" through
 * Win32 CreateFile and wraps the handle in a SafeFileHandle and FileStream, which close it on
 * dispose. ReadBytes opens an existing stream for reading and returns its whole contents. Write
 * creates or replaces the stream with the given buffer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace HibernatingRhinos.Profiler.Client.Util
{
	internal static class AlternativeDataStreamFileUtil
	{
		private const uint GENERIC_WRITE = 0x40000000;
		private const uint GENERIC_READ = 0x80000000;
		private const uint FILE_SHARE_WRITE = 0x02;
		private const uint CREATE_ALWAYS = 2;
		private const uint OPEN_ALWAYS = 4;
		private const uint CREATE_NEW = 1;
		private const uint OPEN_EXISTING = 3;
		private const uint FILE_SHARE_READ = 0x00000001;

		[DllImport("kernel32", SetLastError = true)]
		private static extern IntPtr CreateFile(
			string filename,
			uint desiredAccess,
			uint shareMode,
			IntPtr attributes,
			uint creationDisposition,
			uint flagsAndAttributes,
			IntPtr templateFile);

		public static byte[] ReadBytes(String file, string stream)
		{
			// Joining "data.bin" and "settings" gives "data.bin:settings", the stream named
			// settings of data.bin. OPEN_EXISTING opens the stream only if it is already there.
			var intPtr = CreateFile(file + ":" + stream, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING,
							 0, IntPtr.Zero);
			using (var handle = new SafeFileHandle(intPtr, true))
			using (var fileStream = new FileStream(handle, FileAccess.Read))
			{
				// Reads the whole stream in one call, sized by its length.
				var len = (int)fileStream.Length;

				return new BinaryReader(fileStream).ReadBytes(len);
			}
		}

		public static void Write(byte[] buffer, string file, string stream)
		{
			// CREATE_ALWAYS truncates an existing stream, so no bytes from a longer earlier write
			// are left after the new buffer.
			var intPtr = CreateFile(file + ":" + stream, GENERIC_WRITE, FILE_SHARE_WRITE, IntPtr.Zero, CREATE_ALWAYS,
			                        0, IntPtr.Zero);
			using (var handle = new SafeFileHandle(intPtr, true))
			using (var fileStream = new FileStream(handle, FileAccess.Write))
			{
				fileStream.Write(buffer, 0, buffer.Length);
			}
		}
	}
}
