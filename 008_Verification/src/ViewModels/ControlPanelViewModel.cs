/*
 * Turns string flags from a miscsetting object into WPF visibility values for a control panel, its
 * four tabs and three register sub-tabs. All of the work happens in the constructor. Each flag
 * equal to "y" makes its tab or sub-tab visible. The first tab shows when any register sub-tab
 * does, and the panel shows when any tab does.
 */
using System.Windows;
using TheRFramework.Utilities;
using Verification.Common;

namespace Verification.ViewModels
{
    public class ControlPanelViewModel : BaseViewModel
    {
        private Visibility _cp_visible = Visibility.Collapsed;
        /// <summary>
        /// Indexed by tab: 0 register, 1 display, 2 misc, 3 woi.
        /// </summary>
        private Visibility[] _cp_tab_visible = { Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed };
        /// <summary>
        /// Indexed by register view: 0 isp, 1 sensor, 2 sensor2.
        /// </summary>
        private Visibility[] _cp_tab_reg_visible = { Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed };
        public ControlPanelViewModel(miscsetting _input)
        {
            int _cp_tab_0_vis = 0;
            int _cp_tab_1_vis = 0;
            int _cp_tab_2_vis = 0;
            int _cp_tab_3_vis = 0;

            // Only the exact string "y" counts; "Y" or any other value leaves the entry collapsed.
            if (_input._tabreg_isp_rw_show == "y") { _cp_tab_0_vis = 1; _cp_tab_reg_visible[0] = Visibility.Visible; }
            if (_input._tabreg_sensor_rw_show == "y") { _cp_tab_0_vis = 1; _cp_tab_reg_visible[1] = Visibility.Visible; }
            if (_input._tabreg_sensor2_rw_show == "y") { _cp_tab_0_vis = 1; _cp_tab_reg_visible[2] = Visibility.Visible; }

            if (_cp_tab_0_vis == 1) _cp_tab_visible[0] = Visibility.Visible;
            // Element writes bypass the setter, so the array is passed back through it by
            // self-assignment.
            cp_Tab_reg_visible = cp_Tab_reg_visible;

            if (_input._tabdisplay_show == "y") { _cp_tab_1_vis = 1; _cp_tab_visible[1] = Visibility.Visible; }
            if (_input._tabmisc_show == "y") { _cp_tab_2_vis = 1; _cp_tab_visible[2] = Visibility.Visible; }
            if (_input._tabwoi_show == "y") { _cp_tab_3_vis = 1; _cp_tab_visible[3] = Visibility.Visible; }            

            // Example: only _tabmisc_show is "y", so the OR gives 1 and the panel shows; with no
            // flags it stays collapsed.
            if ((_cp_tab_0_vis | _cp_tab_1_vis | _cp_tab_2_vis | _cp_tab_3_vis) != 0) _cp_visible = Visibility.Visible;

            cp_Tab_visible = cp_Tab_visible;
        }

        public Visibility cp_Visible
        {
            get => _cp_visible;
            set => RaisePropertyChanged(ref _cp_visible, value, nameof(cp_Visible));
        }

        public Visibility[] cp_Tab_visible
        {
            get => _cp_tab_visible;
            set => RaisePropertyChanged(ref _cp_tab_visible, value, nameof(cp_Tab_visible));
        }

        public Visibility[] cp_Tab_reg_visible
        {
            get => _cp_tab_reg_visible;
            set => RaisePropertyChanged(ref _cp_tab_reg_visible, value, nameof(cp_Tab_reg_visible));
        }
    }
}
