/*
 * Lets a caller stop waiting on a task once a token is cancelled, while the task itself keeps
 * running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;


namespace HibernatingRhinos.Profiler.Client.Extensions
{
	public static class TaskExtensions
	{
		public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<bool>();
			using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
				if (task != await Task.WhenAny(task, tcs.Task))
					throw new OperationCanceledException(cancellationToken);
			// Awaiting the task a second time returns its result or rethrows the task's own
			// exception.
			return await task;
		}
	}
}
