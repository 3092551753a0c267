/*
 * Runs the face ID page: ModelControl frames (message type 0) arrive in vm_message, while parsed
 * face events and no-face notices arrive through WeakReferenceMessenger and are held until the
 * next frame. Each frame is either just shown or paired with the pending event and passed to
 * FaceID_Algo for registration (tab 0) or recognition. The algorithm fills the display byte
 * buffers, which are then copied into the bound bitmaps on the UI thread. A RateCalculator turns
 * frame and report notifications into the FrameCount text, and commands save user names, start or
 * stop registration, and write firmware parameters from a text file into device registers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Verification.Message;
using Verification.Model;
using Verification.Model.Parser;
using ColorConverter = Verification.Model.ColorConverter;

namespace Verification.ViewModels
{
    class PageFaceIDViewModel : ObservableObject
    {
        /// <summary>
        /// Relative path, so LoadFwParamCommand resolves it against the working directory.
        /// </summary>
        public const string FW_PARAM_PATH = "face_id_fw_param.txt";

        /// <summary>
        /// Size of the main frame bitmap; frames are written to it whole, so each one needs at
        /// least 640*480*3 = 921600 bytes.
        /// </summary>
        private const int WIDTH = 640;
        private const int HEIGHT = 480;

        /// <summary>
        /// Each display buffer below is width*height*3 bytes to match its Bgr24 bitmap, for example
        /// 200*180*3 = 108000 for the message panel.
        /// </summary>
        private const int FACE_CROP_DISPLAY_SIZE = 200;
        private const int MESSAGE_DISPLAY_WIDTH = 200;
        private const int MESSAGE_DISPLAY_HEIGHT = 180;
        private const int DIRECTION_DISPLAY_WIDTH = 200;
        private const int DIRECTION_DISPLAY_HEIGHT = 300;
        private const int GALLERY_DISPLAY_WIDTH = 256;
        private const int GALLERY_DISPLAY_HEIGHT = 720;
        /// <summary>
        /// Aligned face crops arrive as 128x128 YUYV and are converted to BGR before drawing.
        /// </summary>
        private const int ALIGNED_FACE_CROP_SIZE = 128;

        public WriteableBitmap Image { get; private set; } = new WriteableBitmap(WIDTH, HEIGHT, 96, 96, PixelFormats.Bgr24, null);
        public WriteableBitmap AlignedFaceCrop { get; private set; } = new WriteableBitmap(ALIGNED_FACE_CROP_SIZE, ALIGNED_FACE_CROP_SIZE, 96, 96, PixelFormats.Bgr24, null);
        public WriteableBitmap FaceCropDisplay { get; private set; } = new WriteableBitmap(FACE_CROP_DISPLAY_SIZE, FACE_CROP_DISPLAY_SIZE, 96, 96, PixelFormats.Bgr24, null);
        public WriteableBitmap MessageDisplay { get; private set; } = new WriteableBitmap(MESSAGE_DISPLAY_WIDTH, MESSAGE_DISPLAY_HEIGHT, 96, 96, PixelFormats.Bgr24, null);
        public WriteableBitmap DirectionDisplay { get; private set; } = new WriteableBitmap(DIRECTION_DISPLAY_WIDTH, DIRECTION_DISPLAY_HEIGHT, 96, 96, PixelFormats.Bgr24, null);
        public WriteableBitmap GalleryDisplay { get; private set; } = new WriteableBitmap(GALLERY_DISPLAY_WIDTH, GALLERY_DISPLAY_HEIGHT, 96, 96, PixelFormats.Bgr24, null);

        private readonly PageViewModels pageshare;
        private readonly RateCalculator rateCalculator;
        private readonly bool hasAlignedFaceCrop;

        private ModelControl modelControl;
        private string _framecount;

        /// <summary>
        /// Most recent parsed event, set by the FaceID_Message handler and taken and cleared by the
        /// next frame; a newer event replaces one not yet consumed.
        /// </summary>
        private FaceIDEventOutput latestFaceID_EventOutput;
        /// <summary>
        /// Set by FaceID_NoFaceMessage and cleared when a frame with no pending event consumes it.
        /// </summary>
        private bool noFaceFlag;
        /// <summary>
        /// Whether frames with events are fed to registration; only StartStopRegistrationCommand
        /// toggles it.
        /// </summary>
        private bool isRegistrationRunning;
        private readonly byte[] faceCropDisplay = new byte[FACE_CROP_DISPLAY_SIZE * FACE_CROP_DISPLAY_SIZE * 3];
        private readonly byte[] messageDispaly = new byte[MESSAGE_DISPLAY_WIDTH * MESSAGE_DISPLAY_HEIGHT * 3];
        private readonly byte[] directionDisplay = new byte[DIRECTION_DISPLAY_WIDTH * DIRECTION_DISPLAY_HEIGHT * 3];
        private readonly byte[] galleryDisplay = new byte[GALLERY_DISPLAY_WIDTH * GALLERY_DISPLAY_HEIGHT * 3];

        public string FrameCount
        {
            get
            {
                return _framecount;
            }
            set
            {
                _framecount = value;
                OnPropertyChanged(nameof(FrameCount));
            }
        }


        private readonly UserNameCtrl userNameCtrl = new UserNameCtrl();

        public string StartStopRegistrationText { get { return startStopRegistrationText; } set { startStopRegistrationText = value; OnPropertyChanged(nameof(StartStopRegistrationText)); } }
        public int SelectedTabIndex { get; set; }
        private int selectID;
        /// <summary>
        /// Loads the stored name for the id into UserName, so the id must be a valid index into
        /// Names; only UserName's change is announced.
        /// </summary>
        public int SelectedID { get { return selectID; } set { selectID = value; UserName = userNameCtrl.Names[selectID]; OnPropertyChanged(nameof(UserName)); } }
        /// <summary>
        /// Raises no notification itself, so edits from the view flow in, while other changes
        /// appear only through SelectedID.
        /// </summary>
        public string UserName { get; set; }

        private string debugMsg = "N/A";
        public string DebugMsg { get => debugMsg; set { debugMsg = value; OnPropertyChanged(nameof(DebugMsg)); } }

        private readonly FaceID_FwParamLoader faceID_FwParamLoader = new FaceID_FwParamLoader(FW_PARAM_PATH);

        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand StartStopRegistrationCommand { get; private set; }
        public RelayCommand LoadFwParamCommand { get; private set; }

        /// <summary>
        /// Counts consecutive broken images for DebugMsg; the first good image resets it.
        /// </summary>
        private int contiImageBrokenCnt;
        private string startStopRegistrationText;

        /// <summary>
        /// Log flags from MessageBox_MsgEn (2), ORed into every Log_En call.
        /// </summary>
        private uint _log_value = 0;
        private bool _MessageBox_MsgEn = false;
        public bool MessageBox_MsgEn
        {
            get { return _MessageBox_MsgEn; }
            set
            {
                _MessageBox_MsgEn = value;
                OnPropertyChanged(nameof(MessageBox_MsgEn));
                if (_MessageBox_MsgEn) _log_value |= 2u;
                else _log_value &= ~2u;
                Log_En(_log_value);
            }
        }
        public PageFaceIDViewModel(PageViewModels pageshare)
        {
            this.pageshare = pageshare;
            modelControl = new ModelControl(pageshare, 3u);
            modelControl._vm_message_handler += vm_message;
            modelControl.modeswitch("Asc//1_Enter_FaceID.asc");

            SaveCommand = new RelayCommand(() =>
            {
                // Writes the edited name back into the selected slot, persists the list and tells
                // FaceID_Algo to reload the names.
                userNameCtrl.Names[SelectedID] = UserName;
                userNameCtrl.Save();
                FaceID_Algo.signal_update_names();
            });

            StartStopRegistrationCommand = new RelayCommand(() =>
            {
                // Stopping clears the four panel buffers and repaints them blank on the UI thread;
                // starting calls FaceID_Algo.Reset before frames are fed to registration again.
                if (isRegistrationRunning)
                {
                    StartStopRegistrationText = "Start";
                    isRegistrationRunning = false;

                    Array.Clear(faceCropDisplay, 0, faceCropDisplay.Length);
                    Array.Clear(messageDispaly, 0, messageDispaly.Length);
                    Array.Clear(directionDisplay, 0, directionDisplay.Length);
                    Array.Clear(galleryDisplay, 0, galleryDisplay.Length);

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        draw(FaceCropDisplay, faceCropDisplay);
                        draw(MessageDisplay, messageDispaly);
                        draw(DirectionDisplay, directionDisplay);
                        draw(GalleryDisplay, galleryDisplay);
                    }));
                }
                else
                {
                    FaceID_Algo.Reset();

                    StartStopRegistrationText = "Stop";
                    isRegistrationRunning = true;
                }
            });

            LoadFwParamCommand = new RelayCommand(() =>
            {
                // Each loaded pair is a register address and a value, written under the shared
                // lock; if loading fails, nothing is written and a dialog is shown.
                if (faceID_FwParamLoader.Load(out List<Tuple<byte, byte>> arr))
                {
                    pageshare.ShareGetLock();
                    foreach (var x in arr)
                    {
                        pageshare.ShareRegisterWrite(x.Item1, x.Item2);
                    }
                    pageshare.ShareReleaseLock();
                }
                else
                {
                    System.Windows.MessageBox.Show("Fail to load face id fw param");
                }
            });

            // Names are loaded, or saved when loading fails, before SelectedID = 0 reads Names[0].
            if (!userNameCtrl.Load())
            {
                userNameCtrl.Save();
            }

            SelectedID = 0;
            StartStopRegistrationText = "Start";

            // Rate text from RateCalculator goes straight into FrameCount; the calculator is
            // disposed in Close.
            rateCalculator = new RateCalculator(msg => FrameCount = msg);
            rateCalculator.Run();

            // Bank 0 is selected before register 125 is read; bit 5 there sets hasAlignedFaceCrop,
            // so 0x20 gives true and 0xDF gives false.
            pageshare.ShareRegisterBankSwitch(0);
            uint temp = pageshare.ShareRegisterRead(125);
            hasAlignedFaceCrop = ((temp >> 5) & 0x01) == 1;

            // A broken image only updates the counter message; a good one replaces the pending
            // event and counts as a report for the rate.
            WeakReferenceMessenger.Default.Register<FaceID_Message>(this, (r, m) =>
            {
                FaceIDParser parser = m.Value;

                if (parser.IsImageBroken())
                {
                    DebugMsg = $"Broken image {++contiImageBrokenCnt}";
                }
                else
                {
                    contiImageBrokenCnt = 0;
                    DebugMsg = "Got normal image";
                    latestFaceID_EventOutput = parser.output;
                    rateCalculator.NotifyReportUpdated();
                }
            });

            // No-face notices only set a flag; the frame handler acts on it.
            WeakReferenceMessenger.Default.Register<FaceID_NoFaceMessage>(this, (_, __) =>
            {
                noFaceFlag = true;
            });
        }

        /// <summary>
        /// Stops the model thread and the rate timer; the messenger registrations stay, held weakly
        /// by WeakReferenceMessenger.
        /// </summary>
        public void Close()
        {
            if (modelControl != null) modelControl.AbortThread();
            modelControl = null;
            rateCalculator.Dispose();
        }

        /// <summary>
        /// Starts the "faceid" log with the given flags plus the checkbox flags; it does nothing
        /// after Close.
        /// </summary>
        private void Log_En(uint flag)
        {
            flag |= _log_value;
            if (modelControl != null) modelControl.log_start("faceid", flag);
        }

        /// <summary>
        /// Only type 0 (a frame in val) is used; it counts toward the frame rate and is handled at
        /// once.
        /// </summary>
        private void vm_message(int type, byte[] val, Common.DataToDraw e)
        {
            switch (type)
            {
                case 0:
                    rateCalculator.NotifyFrameUpdated();
                    FrameHandler(val);
                    break;
            }
        }

        private void FrameHandler(byte[] img)
        {
            // Without a pending event, the frame is only shown, and a pending no-face notice is
            // passed to FaceID_Algo once.
            bool latest = latestFaceID_EventOutput != null;

            if (latest == false)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    draw(Image, img);
                }));

                if (noFaceFlag)
                {
                    noFaceFlag = false;
                    FaceID_Algo.NoFaceHandler();
                }
            }
            else
            {
                // Tab 0 is registration; any other tab index means recognition.
                bool isRegistration = SelectedTabIndex == 0;
                var output = latestFaceID_EventOutput;

                latestFaceID_EventOutput = null;  // Once the event is invalidated, we need to send an event again to handle the next processable frame.

                if (isRegistration)
                {
                    RegistrationHandler(img, output);
                }
                else
                {
                    RecognitionHandler(img, output);
                }

            }
        }

        /// <summary>
        /// While registration runs, FaceID_Algo fills the four panel buffers and reports
        /// completion; completion runs the stop command, which clears those buffers before they are
        /// drawn below. When registration is idle, only the frame is shown.
        /// </summary>
        private void RegistrationHandler(byte[] img, FaceIDEventOutput output)
        {
            DebugMsg = "Recognition";

            byte[] alignedFaceCrop = ColorConverter.ConvertYUYVToBGR(output.yuv, ALIGNED_FACE_CROP_SIZE, ALIGNED_FACE_CROP_SIZE);

            if (isRegistrationRunning)
            {
                bool finished = FaceID_Algo.Registration(SelectedID, output, img, alignedFaceCrop, faceCropDisplay,
                    messageDispaly, directionDisplay, galleryDisplay);

                if (finished)
                {
                    DebugMsg = "Registration complete";

                    StartStopRegistrationCommand.Execute(null);
                }
                else
                {
                    DebugMsg = "Registration not complete yet";
                }

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    draw(Image, img);
                    draw(AlignedFaceCrop, alignedFaceCrop);
                    draw(FaceCropDisplay, faceCropDisplay);
                    draw(MessageDisplay, messageDispaly);
                    draw(DirectionDisplay, directionDisplay);
                    draw(GalleryDisplay, galleryDisplay);
                }));
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    draw(Image, img);
                }));
            }
        }

        /// <summary>
        /// Recognition fills only the face crop and gallery buffers, so only those panels, the
        /// frame and the aligned crop are redrawn, and the message and direction panels keep their
        /// last content.
        /// </summary>
        private void RecognitionHandler(byte[] img, FaceIDEventOutput output)
        {
            DebugMsg = "Recognition";

            byte[] alignedFaceCrop = ColorConverter.ConvertYUYVToBGR(output.yuv, ALIGNED_FACE_CROP_SIZE, ALIGNED_FACE_CROP_SIZE);
            FaceID_Algo.Recognition(output, img, alignedFaceCrop, faceCropDisplay, galleryDisplay);

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                draw(Image, img);
                draw(AlignedFaceCrop, alignedFaceCrop);
                draw(FaceCropDisplay, faceCropDisplay);
                draw(GalleryDisplay, galleryDisplay);
            }));
        }

        /// <summary>
        /// Copies a whole Bgr24 buffer into the bitmap with a stride of width*3, so data needs
        /// width*height*3 bytes, for example 200*300*3 = 180000 for the direction panel.
        /// WritePixels must run on the bitmap's own thread, which is why every call is queued
        /// through the dispatcher.
        /// </summary>
        private void draw(WriteableBitmap w, byte[] data)
        {
            Int32Rect displayAllRect = new Int32Rect(0, 0, w.PixelWidth, w.PixelHeight);
            int image_stride = w.PixelWidth * 3;

            w.WritePixels(displayAllRect, data, image_stride, 0);
        }

    }

}
