/*
 * Describes one check with a display name, the names of its panel and border, and an async,
 * cancellable delegate that returns its CheckResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TALDANIX.Check.Server;

namespace TALDANIX.Check.Objects
{
    public class CheckInfo
    {
        public string Name { get; set; }
        public string PanelName { get; set; }
        public string BorderName { get; set; }
        public Func<CancellationToken, Task<CheckResult>> Check { get; set; }
    }
}
