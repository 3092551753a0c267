/*
 * Runs a firmware transfer and a boot step for the device, and reports progress as status text for
 * the view. The constructor wires the three commands and creates a ROMUpdateModel whose progress
 * messages come back through vm_message. UpdateProcessStart starts the transfer. BootFirmwareStart
 * boots under the page share's lock and then raises this class's own event with type 31. Close
 * shuts the model down and drops it.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using TheRFramework.Utilities;
using Verification.Model;
using Verification.View;

namespace Verification.ViewModels
{
    class PageROMUpdateViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared page object. Its lock serializes device access during the boot step, and it is
        /// also handed to the model.
        /// </summary>
        private PageViewModels _pageshare;
        private ROMUpdateModel updateModel;
        /// <summary>
        /// Signature shared by the model's event and this class's event: a numeric message type, an
        /// optional byte payload and an optional string.
        /// </summary>
        public delegate void _message_handler(int type, byte[] val, string str);
        /// <summary>
        /// Raised by BootFirmwareStart with type 31 and null payload and string once the boot call
        /// returns.
        /// </summary>
        public event _message_handler _vm_message_handler;
        public CommandParam<string> GetFileFolder { get; set; }
        public Command StartUpdate { get; set; }
        public Command BootFirmware { get; set; }
        public PageROMUpdateViewModel(PageViewModels pageshare, ROMUpdateView updateView)
        {
            _pageshare = pageshare;
       
            // The folder/file command forwards its string parameter straight to the view's own
            // GetFileFolder method.
            GetFileFolder = new CommandParam<string>(updateView.GetFileFolder);
            StartUpdate = new Command(UpdateProcessStart);
            BootFirmware = new Command(BootFirmwareStart);

            updateModel = new ROMUpdateModel(_pageshare);
            // Progress and result messages raised by the model arrive in vm_message from here on.
            updateModel._vm_message_handler += vm_message;
        }

        /// <summary>
        /// The model is closed once and the reference cleared, so a second Close does nothing.
        /// </summary>
        public void Close()
        {
            if (updateModel != null)
                updateModel.Close();
            updateModel = null;
        }

        private string _FirmwareName = "";
        private string _FeatureName = "";
        private bool _Buttons_Enabled = true;
        private bool _RunButtons_Enabled = false;
        private string _Process_Status_Str = "";

        /// <summary>
        /// Sends the bound firmware and feature names, both empty strings until the view sets them.
        /// </summary>
        private void UpdateProcessStart()
        {
            Process_Status_Str = "Starting Transmit";
            System.Threading.Thread.Sleep(10);
            updateModel.StartUpdate(this._FirmwareName, this.FeatureName);
        }

        /// <summary>
        /// The boot step is taken between ShareGetLock and ShareReleaseLock, so other users of the
        /// page share wait while StartBoot runs.
        /// </summary>
        private void BootFirmwareStart()
        {
            Process_Status_Str = "Booting...";
            System.Threading.Thread.Sleep(10);
            _pageshare.ShareGetLock();
            updateModel.StartBoot();
            _pageshare.ShareReleaseLock();
            System.Threading.Thread.Sleep(10);
            _vm_message_handler(31, null, null);
        }

        /// <summary>
        /// Turns model messages into status text; types other than 28, 29 and 30 are ignored.
        /// </summary>
        public void vm_message(int type, byte[] val, string str)
        {
            switch (type)
            {
                case 28:
                    // For example, str "45" gives "Firmware transmit, Current(%) = 45%".
                    Process_Status_Str = "Firmware transmit, Current(%) = " + str + "%";
                    break;
                case 29:
                    Process_Status_Str = "Feature transmit, Current(%) = " + str + "%";
                    break;
                case 30 :
                    // Type 30 needs a non-null str, because it is lower-cased before the
                    // comparison with "fail".
                    if (str.ToLower() != "fail")
                    {
                        // With a null payload the status text is left unchanged.
                        if (val != null)
                        {
                            // A first byte of 0 counts as a pass; any other value shows the
                            // model's string as the status.
                            if (val[0] == 0)
                            {
                                // The only place RunButtons_Enabled is turned on; it starts false
                                // and stays on for the life of this object.
                                RunButtons_Enabled = true;
                                Process_Status_Str = "Transmit pass!!";
                            }
                            else
                            {
                                Process_Status_Str = str;
                            }
                        }
                    }
                    else
                        Process_Status_Str = "Firmware is not for PAG7685 !! ";
                    break;
            }
        }



        /// <summary>
        /// Each property stores through RaisePropertyChanged on its backing field so that bound
        /// controls are notified.
        /// </summary>
        public string FirmwareName
        {
            get { return _FirmwareName; }
            set { RaisePropertyChanged(ref _FirmwareName, value, nameof(FirmwareName)); }
        }

        public string FeatureName
        {
            get { return _FeatureName; }
            set { RaisePropertyChanged(ref _FeatureName, value, nameof(FeatureName)); }
        }

        public Boolean Buttons_Enabled
        {
            get { return _Buttons_Enabled; }
            set { RaisePropertyChanged(ref _Buttons_Enabled, value, nameof(Buttons_Enabled)); }
        }

        public Boolean RunButtons_Enabled
        {
            get { return _RunButtons_Enabled; }
            set { RaisePropertyChanged(ref _RunButtons_Enabled, value, nameof(RunButtons_Enabled)); }
        }

        public string Process_Status_Str
        {
            get { return _Process_Status_Str; }
            set { RaisePropertyChanged(ref _Process_Status_Str, value, nameof(Process_Status_Str)); }
        }
    }

}
