using System.Timers;
using System.Windows;
using Verification.Common;
using Verification.ViewModels;

namespace Verification.Model
{
    /// <summary>
    /// Frame data output policies.
    /// </summary>
    public class DataPolicy
    {
        /// <summary>
        /// General data output policy.
        /// </summary>
        public const int DATA_POLICY_GENERAL = 0;
    }
}
