/*
 * Progress state for a wait box task: text, percent, loaded count, completion and error message.
 */
namespace HibernatingRhinos.Profiler.Client.WaitBox
{
	public class TaskStatus
	{
		public string ExceptionMessage { get; set; }
		public bool Complete { get; set; }
		public string MessageText { get; set; }
		public int LoadedMsgs { get; set; }
		public string Details { get; set; }
		public int CompletedPercent { get; set; }
	}
}
