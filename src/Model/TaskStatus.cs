namespace HibernatingRhinos.Profiler.Client.Model
{
	public class TaskStatus
	{
		public string ExceptionMessage { get; set; }
		public bool Complete { get; set; }
		public string MessageText { get; set; }
		public int LoadedMsgs { get; set; }
	}
}
