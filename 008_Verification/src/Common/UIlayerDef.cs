using System.Windows;

namespace Verification.Common
{
    /// <summary>
    /// Which frames and components a mode page shows, and their captions. Everything starts
    /// collapsed; MainViewModel.SetPageses makes visible what the chosen mode needs.
    /// </summary>
    public class UIlayerDef
    {
        public Visibility f1_visibility = Visibility.Collapsed;
        public Visibility f2_visibility = Visibility.Collapsed;
        public Visibility f3_visibility = Visibility.Collapsed;
        public Visibility f5_visibility = Visibility.Collapsed;
        public Visibility f4_component_visibility = Visibility.Collapsed;
        public Visibility f4_component2_visibility = Visibility.Collapsed;
        public Visibility f4_component3_visibility = Visibility.Collapsed;
        public Visibility f5_component_visibility = Visibility.Collapsed;
        public string f3_str;
        public string f4_str;
        public string f5_str = "PD/FD Mode";
        /// <summary>
        /// The mode name in lower case, used to name the log.
        /// </summary>
        public string logname;
    }
}
