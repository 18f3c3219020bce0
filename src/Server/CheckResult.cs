using System;
using System.Threading;
using System.Threading.Tasks;
using TALDANIX.Check.Common.Enums;
using TALDANIX.Check.Common.Helpers;
using TALDANIX.Check.Server.Loggers;

namespace TALDANIX.Check.Server
{
    public class CheckResult
    {
        public eCheckStatus Status { get; set; }
        public string Message { get; set; }

        public CheckResult(eCheckStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        /// <summary>
        /// Runs one check and logs what it tried and its outcome. A token cancelled before or while
        /// the check works gives Cancelled; an error on the way (no answer in time, a refused
        /// connection, a failed handshake) becomes a Failed result that names the check and its target.
        /// </summary>
        public static async Task<CheckResult> RunAsync(string checkName, string target, CancellationToken token, Func<Task<CheckResult>> check)
        {
            FileLogger.Log($"{checkName}: checking {target}");
            CheckResult result;
            try
            {
                token.ThrowIfCancellationRequested();
                result = await check();
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                result = new CheckResult(eCheckStatus.Cancelled, $"{checkName} was canceled.");
            }
            catch (OperationCanceledException)
            {
                result = new CheckResult(eCheckStatus.Failed, $"{checkName} failed: {target} gave no answer in time.");
            }
            catch (Exception ex)
            {
                result = new CheckResult(eCheckStatus.Failed, $"{checkName} failed on {target}: {ex.Message}");
            }
            FileLogger.Log($"{checkName}: {EnumHelper<eCheckStatus>.GetDescription(result.Status)}. {result.Message}");
            return result;
        }
    }
}
