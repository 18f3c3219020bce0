using System.ComponentModel;

namespace TALDANIX.Check.Common.Enums
{
    /// <summary>
    /// The outcome of one check. Passed is the same value as Pass under the name the dot helpers use.
    /// </summary>
    public enum eCheckStatus
    {
        [Description("Passed")]
        Pass,
        [Description("Warning")]
        Warning,
        [Description("Failed")]
        Failed,
        [Description("Canceled")]
        Cancelled,
        [Description("Action Needed")]
        Action,
        [Description("Passed")]
        Passed = Pass
    }
}
