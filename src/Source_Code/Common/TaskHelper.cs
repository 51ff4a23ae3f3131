/*
 * Passes to Task.Delay; cancelling the token ends the returned task as cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SchLibGenerationTool.Source_Code.Common
{
	public static class TaskHelper
	{
		public static Task Delay(int milliseconds, CancellationToken token)
		{
			return Task.Delay(milliseconds, token);
		}
	}
}
