/*
 * Copies text to the clipboard, retrying up to 15 times with a 10 ms pause whenever setting it
 * throws COMException. If every attempt fails, the text is silently not copied.
 */
using System.Threading;
using System.Windows;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public static class SafeClipboard
    {
        public static void SetText(string sql)
        {
            for (int i = 0; i < 15; i++)
            {
                try
                {
                    Clipboard.SetText(sql);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    Thread.Sleep(10);
                    continue;
                }
                break;
            }
        }
    }
}
