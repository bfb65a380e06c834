/*
 * A Quartz job closes a register's shift on schedule by taking the Queue stored under "queue" in
 * the job data, logging its PosId and calling CloseSessionKKM on its printer.
 */
using Quartz;
using System.Reflection;
using System.Threading.Tasks;
using WinPos.Model;

namespace WinPos.Tasks
{
    /// <summary>
    /// Закрытие смены по расписанию: очередь берется из JobDataMap ("queue").
    /// </summary>
    public class CloseSessionTask : IJob
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Task Execute(IJobExecutionContext context)
        {
            var queue = (Queue)context.JobDetail.JobDataMap["queue"];
            Logger.Info($"Закрытие смены по расписанию: {queue.PosId}");
            queue.Printer.CloseSessionKKM();
            // The close runs synchronously, so the completed task is returned only after it ends.
            return Task.CompletedTask;
        }
    }
}
