/*
 * Checks the computer's clock against the Date header of a GET to ApiQueryUri, within the
 * settings' timeout and ClockToleranceSeconds.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TALDANIX.Check.Common.Enums;
using TALDANIX.Check.Server.Loggers;

namespace TALDANIX.Check.Server.TimeChecks
{
    public class TimeSyncChecker
    {
        /// <summary>
        /// Compares the local clock with the Date header of the Taldanix API's answer.
        /// </summary>
        public Task<CheckResult> IsLocalTimeSynchronizedAsync(CancellationToken token)
        {
            var settings = CheckSettings.Current;
            var url = settings.ApiQueryUri;
            return CheckResult.RunAsync("Date and time", url.ToString(), token, async () =>
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(settings.TimeoutMilliseconds) };
                // ResponseHeadersRead returns once the headers arrive, so the body is not
                // downloaded; the status code is not checked, and any response that has a Date
                // header is compared.
                using var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
                var serverTime = response.Headers.Date;
                // Taken after the response arrives, so network delay adds to the measured offset.
                var localTime = DateTimeOffset.Now;
                FileLogger.Log($"Date and time: the server says {serverTime:u}, this computer {localTime:u}");
                if (serverTime is null)
                {
                    return new CheckResult(eCheckStatus.Failed, $"{url.Host} gave no time to compare with.");
                }

                // Positive when the local clock is ahead; with a tolerance of 120, an offset of
                // -150 s fails and 90 s passes.
                var offset = localTime - serverTime.Value;
                return Math.Abs(offset.TotalSeconds) <= settings.ClockToleranceSeconds
                    ? new CheckResult(eCheckStatus.Pass, $"The clock is {offset.TotalSeconds:0} s from the time of {url.Host}.")
                    : new CheckResult(eCheckStatus.Failed, $"The clock is {offset.TotalSeconds:0} s off the time of {url.Host}, more than the {settings.ClockToleranceSeconds} s allowed.");
            });
        }
    }
}
