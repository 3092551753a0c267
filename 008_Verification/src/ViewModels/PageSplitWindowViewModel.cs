/*
 * Backs a split view of four camera streams with alive and status LEDs and hex counters.
 * vm_message handles three incoming message types. Type 25 fills one of four bitmaps chosen by
 * val[0], type 27 sets the alive LEDs from a bit mask, and type 5 decodes a list of address/value
 * byte pairs into LED states and four-byte counters. The SetCapture and SetDisable commands work
 * in the other direction: each maps a camera name to a slot from 1 to 4 and raises
 * _vm_message_handler with type 0x18 or 0x1a. Bitmap redraws are posted to the UI dispatcher,
 * while LED and counter properties are set directly on the calling thread.
 */
namespace Verification.ViewModels
{
    using System;
    using System.Timers;
    using Verification.Common;
    using Verification.Model;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using TheRFramework.Utilities;

    internal class PageSplitWindowViewModel : BaseViewModel
    {
        #region Parallel
        /// <summary>
        /// Four Bgr24 frames, one per camera slot, created once at the ImageWidth x ImageHeight in
        /// force at construction (320x240 by default) and redrawn in place.
        /// </summary>
        public WriteableBitmap wb_jpeg1a;
        public WriteableBitmap wb_jpeg1b;
        public WriteableBitmap wb_jpeg2a;
        public WriteableBitmap wb_jpeg2b;

        #endregion
        #region Message Delegate
        /// <summary>
        /// Outgoing messages: the commands raise this event with type 0x18 or 0x1a, a one-byte slot
        /// number and null drawing data.
        /// </summary>
        public delegate void _message_handler(int type, byte[] val, DataToDraw dataToDraw);
        public event _message_handler _vm_message_handler;
        #endregion

        #region Command Member

        /// <summary>
        /// Both commands take a camera name such as cam1a, which requestcapture and requestdisable
        /// map to a slot.
        /// </summary>
        public CommandParam<string> SetCapture { get; set; }
        public CommandParam<string> SetDisable { get; set; }
        #endregion

        #region Member
        /// <summary>
        /// Draw helper, checked for null inside each queued dispatcher action.
        /// </summary>
        private CommonDrawFunc _api = new CommonDrawFunc();
        #endregion

        // Error & Message Count
        public const byte LED_STATUS = 0x3F;
        /// <summary>
        /// Each count occupies four consecutive addresses starting at its base, least significant
        /// byte first; TOTALCOUNT, for example, covers 0x44 to 0x47.
        /// </summary>
        public const byte TOTALCOUNT = 0x44;
        public const byte SENSOR1COUNT = 0x48;
        public const byte SENSOR2COUNT = 0x4C;
        public const byte SENSOR3COUNT = 0x60;
        public const byte SENSOR4COUNT = 0x64;

        /// <summary>
        /// Last alive mask from message 27; its bits 1 to 4 (mask 0x1E) decide whether address 0x7D
        /// may change the ready LED in message 5.
        /// </summary>
        byte _sensor_alive = 0;

        /// <summary>
        /// These defaults size the bitmaps in the constructor.
        /// </summary>
        private int _imagewidth = 320;
        private int _imageheight = 240;

        private ImageSource _parallel1A;
        private ImageSource _parallelB;
        private ImageSource _parallel2A;
        private ImageSource _parallel2B;

        // LED
        SolidColorBrush[] _LED_CamAlive = { Brushes.Gray, Brushes.Gray, Brushes.Gray, Brushes.Gray };
        /// <summary>
        /// Five entries: the first four track cameras from the status register, and the fifth shows
        /// the ready state from address 0x7D.
        /// </summary>
        SolidColorBrush[] _LED_CamStatus = { Brushes.Gray, Brushes.Gray, Brushes.Gray, Brushes.Gray, Brushes.Gray};

        /// <summary>
        /// Counters shown as eight hex digits, rebuilt from scratch by each count message.
        /// </summary>
        private string _TotalCount = "0";
        private string _Sensor1Count = "0";
        private string _Sensor2Count = "0";
        private string _Sensor3Count = "0";
        private string _Sensor4Count = "0";

        /// <summary>
        /// Reads ImageWidth and ImageHeight, so the bitmaps take the field defaults.
        /// </summary>
        public PageSplitWindowViewModel()
        {
            SetCapture = new CommandParam<string>(this.requestcapture);
            SetDisable = new CommandParam<string>(this.requestdisable);
            wb_jpeg1a = new WriteableBitmap(ImageWidth, ImageHeight, 96, 96, PixelFormats.Bgr24, null);
            wb_jpeg1b = new WriteableBitmap(ImageWidth, ImageHeight, 96, 96, PixelFormats.Bgr24, null);
            wb_jpeg2a = new WriteableBitmap(ImageWidth, ImageHeight, 96, 96, PixelFormats.Bgr24, null);
            wb_jpeg2b = new WriteableBitmap(ImageWidth, ImageHeight, 96, 96, PixelFormats.Bgr24, null);

        }

        #region message api
        /// <summary>
        /// Message types other than 25, 27 and 5 are ignored.
        /// </summary>
        public void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            switch (type)
            {
                // Image Data for Parallel
                case 25: // 0x19
                    // val[0] picks the slot from 1 to 4, and any other value draws nothing; the
                    // pixels come from dataToDraw._UIBGRArray, not from val.
                    switch (val[0])
                    {
                        case 1:
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (_api == null)
                                    return;
                                _api.fillparalleldraw(ImageWidth, ImageHeight, ref wb_jpeg1a, dataToDraw._UIBGRArray);
                                Parallel1A = wb_jpeg1a;
                            }), null);
                            break;
                        case 2:
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (_api == null)
                                    return;
                                _api.fillparalleldraw(ImageWidth, ImageHeight, ref wb_jpeg1b, dataToDraw._UIBGRArray);
                                Parallel1B = wb_jpeg1b;
                            }), null);
                            break;
                        case 3:
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (_api == null)
                                    return;
                                _api.fillparalleldraw(ImageWidth, ImageHeight, ref wb_jpeg2a, dataToDraw._UIBGRArray);

                                Parallel2A = wb_jpeg2a;
                            }), null);
                            break;
                        case 4:
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (_api == null)
                                    return;
                                _api.fillparalleldraw(ImageWidth, ImageHeight, ref wb_jpeg2b, dataToDraw._UIBGRArray);

                                Parallel2B = wb_jpeg2b;
                            }), null);
                            break;
                    }
                    break;
                // Alive Status
                case 27: // 0x1B
                    // Example: 0x06 sets bits 1 and 2, which lights entries 0 and 1 and grays
                    // entries 2 and 3; bit 0 and bits 5 to 7 are not read.
                    byte temp = val[0];
                    _sensor_alive = temp;
                    // Bit i lights camera i-1. A camera whose bit is clear is shown Gray.
                    for (int i = 1; i < 5; i++)
                    {
                        if (((temp >> i) & 0x01) == 1)
                            LED_CamAlive[i - 1] = Brushes.Lime;
                        else
                            LED_CamAlive[i - 1] = Brushes.Gray;
                    }
                    // The array was changed in place, and passing it back through the setter is
                    // what calls RaisePropertyChanged for it.
                    LED_CamAlive = LED_CamAlive;
                    break;

                // Count & Status
                case 5: // 0x5
                    // Counters start at zero for each message, so a count whose addresses are
                    // missing from this message shows 00000000.
                    byte temp1 = 0;
                    int totalcount = 0;
                    int sensor1count = 0;
                    int sensor2count = 0;
                    int sensor3count = 0;
                    int sensor4count = 0;
                    
                    // val is read as (address, value) pairs, two bytes per step, with val[i+1]
                    // holding the value for address val[i].
                    for (int i = 0; i < val.Length; i += 2)
                    {
                        switch (val[i])
                        {
                            case LED_STATUS: // Status LED
                                temp1 = val[i + 1];
                                // A zero status grays all four camera entries, and this address
                                // never touches the fifth entry.
                                if (temp1 != 0)
                                {
                                    // The status byte is the full register value: bit j lights
                                    // camera j-1, and a camera whose bit is clear is shown Gray.
                                    for (int j = 1; j < 5; j++)
                                    {
                                        if (((temp1 >> j) & 0x01) == 1)
                                            LED_CamStatus[j - 1] = Brushes.Lime;
                                        else
                                            LED_CamStatus[j - 1] = Brushes.Gray;
                                    }
                                }
                                else
                                {
                                    for (int j = 1; j < 5; j++)
                                    {
                                        LED_CamStatus[j - 1] = Brushes.Gray;
                                    }
                                }
                                LED_CamStatus = LED_CamStatus;
                                break;
                            case TOTALCOUNT: // Total Count
                                // Each byte is shifted into place and added. Pairs (0x44,0x10) and
                                // (0x45,0x02) give 0x0210, shown as 00000210, and a duplicate
                                // address in one message adds twice. A top byte of 0x80 or more
                                // makes the int negative, and X8 then prints its two's-complement
                                // hex.
                                totalcount += val[i + 1];
                                break;
                            case TOTALCOUNT + 1: // Total Count
                                totalcount += val[i + 1] << 8;
                                break;
                            case TOTALCOUNT + 2: // Total Count
                                totalcount += val[i + 1] << 16;
                                break;
                            case TOTALCOUNT + 3: // Total Count
                                totalcount += val[i + 1] << 24;
                                break;
                            case SENSOR1COUNT: // sensor 1 Count
                                sensor1count += val[i + 1];
                                break;
                            case SENSOR1COUNT + 1: // Sensor 1 Count
                                sensor1count += val[i + 1] << 8;
                                break;
                            case SENSOR1COUNT + 2: // Sensor 1 Count
                                sensor1count += val[i + 1] << 16;
                                break;
                            case SENSOR1COUNT + 3: // Sensor 1 Count
                                sensor1count += val[i + 1] << 24;
                                break;
                            case SENSOR2COUNT: // Sensor 2 Count
                                sensor2count += val[i + 1];
                                break;
                            case SENSOR2COUNT + 1: // Sensor 2 Count
                                sensor2count += val[i + 1] << 8;
                                break;
                            case SENSOR2COUNT + 2: // Sensor 2 Count
                                sensor2count += val[i + 1] << 16;
                                break;
                            case SENSOR2COUNT + 3: // Sensor 2 Count
                                sensor2count += val[i + 1] << 24;
                                break;
                            case SENSOR3COUNT: // Sensor 3 Count
                                sensor3count += val[i + 1];
                                break;
                            case SENSOR3COUNT + 1: // Sensor 3 Count
                                sensor3count += val[i + 1] << 8;
                                break;
                            case SENSOR3COUNT + 2: // Sensor 3 Count
                                sensor3count += val[i + 1] << 16;
                                break;
                            case SENSOR3COUNT + 3: // Sensor 3 Count
                                sensor3count += val[i + 1] << 24;
                                break;
                            case SENSOR4COUNT: // Sensor 4 Count
                                sensor4count += val[i + 1];
                                break;
                            case SENSOR4COUNT + 1: // Sensor 4 Count
                                sensor4count += val[i + 1] << 8;
                                break;
                            case SENSOR4COUNT + 2: // Sensor 4 Count
                                sensor4count += val[i + 1] << 16;
                                break;
                            case SENSOR4COUNT + 3: // Sensor 4 Count
                                sensor4count += val[i + 1] << 24;
                                break;
                            case 0x7D: // sensor ready status
                                // The fifth LED changes only while some camera bit from 1 to 4 is
                                // alive: value bit 0x04 gives Lime, otherwise Yellow. With no
                                // camera alive it keeps its previous color.
                                if ((_sensor_alive & 0x1E) != 0)
                                {
                                    if ((val[i + 1] & 0x04) != 0)
                                        LED_CamStatus[4] = Brushes.Lime;
                                    else
                                        LED_CamStatus[4] = Brushes.Yellow;
                                }
                                LED_CamStatus = LED_CamStatus;
                                break;
                            // These addresses are matched but do nothing, the same as any address
                            // not listed.
                            case 0x40:
                                break;
                            case 0x41:
                                break;
                            case 0x42:
                                break;
                            case 0x43:
                                break;
                            case 0x50:
                                break;
                            case 0x51:
                                break;
                            case 0x52:
                                break;
                            case 0x53:
                                break;
                            case 0x54:
                                break;
                            case 0x55:
                                break;
                            case 0x56:
                                break;
                            case 0x57:
                                break;
                            case 0x58:
                                break;
                            case 0x59:
                                break;
                            case 0x5A:
                                break;
                            case 0x5B:
                                break;
                            case 0x5C:
                                break;
                            case 0x5D:
                                break;
                            case 0x5E:
                                break;
                            case 0x5F:
                                break;
                    
                        }
                    }
                    // Counters are published once, after all pairs have been read.
                    TotalCount = totalcount.ToString("X8");
                    Sensor1Count = sensor1count.ToString("X8");
                    Sensor2Count = sensor2count.ToString("X8");
                    Sensor3Count = sensor3count.ToString("X8");
                    Sensor4Count = sensor4count.ToString("X8");
                    break;
            }
        }

        /// <summary>
        /// The name match ignores case, and an unrecognised name sends slot 0.
        /// </summary>
        private void requestcapture(string str)
        {
            byte[] temp = new byte[1];
            switch (str.ToLower())
            {
                case "cam1a":
                    temp[0] = 0x01;
                    break;
                case "cam1b":
                    temp[0] = 0x02;
                    break;
                case "cam2a":
                    temp[0] = 0x03;
                    break;
                case "cam2b":
                    temp[0] = 0x04;
                    break;
            }
            _vm_message_handler(0x18, temp, null);
        }
        /// <summary>
        /// Also clears the shown image for the named slot before sending type 0x1a; an unknown name
        /// clears nothing and sends slot 0.
        /// </summary>
        private void requestdisable(string str)
        {
            byte[] temp = new byte[1];
            switch (str.ToLower())
            {
                case "cam1a":
                    temp[0] = 0x01;
                    Parallel1A = null;
                    break;
                case "cam1b":
                    temp[0] = 0x02;
                    Parallel1B = null;
                    break;
                case "cam2a":
                    temp[0] = 0x03;
                    Parallel2A = null;
                    break;
                case "cam2b":
                    temp[0] = 0x04;
                    Parallel2B = null;
                    break;
            }
            _vm_message_handler(0x1a, temp, null);
        }

        #endregion
        #region Close
        /// <summary>
        /// Drops the four bitmaps; the commands, LEDs, counters and _api stay set.
        /// </summary>
        public void Close()
        {
            wb_jpeg1a = null;
            wb_jpeg2a = null;
            wb_jpeg2b = null;
            wb_jpeg1b = null;
        }

        #endregion


        #region properites
        //# Parallel

            public ImageSource Parallel1A
            {
                get { return this._parallel1A; }
                set
                {
                    this.RaisePropertyChanged(ref this._parallel1A, value, "Parallel1A");
                }
            }
        /// <summary>
        /// Backed by the field _parallelB.
        /// </summary>
        public ImageSource Parallel1B
            {
                get { return this._parallelB; }
                set
                {
                    this.RaisePropertyChanged(ref this._parallelB, value, "Parallel1B");
                }
            }
        public ImageSource Parallel2A
            {
                get { return this._parallel2A; }
                set
                {
                    this.RaisePropertyChanged(ref this._parallel2A, value, "Parallel2A");
                }
            }
        public ImageSource Parallel2B
            {
                get { return this._parallel2B; }
                set
                {
                    this.RaisePropertyChanged(ref this._parallel2B, value, "Parallel2B");
                }
            }
        //# Image Size
        public int ImageWidth
        {
            get { return this._imagewidth; }
            set
            {
                this.RaisePropertyChanged(ref this._imagewidth, value, "ImageWidth");
            }

        }

        public int ImageHeight
        {
            get { return this._imageheight; }
            set
            {
                this.RaisePropertyChanged(ref this._imageheight, value, "ImageHeight");
            }

        }
        // LED Indicator

        public SolidColorBrush[] LED_CamAlive
        {
            // Returns the live array, so vm_message edits its entries in place and then sets the
            // property to the same array.
            get { return _LED_CamAlive; }
            set
            {
                this.RaisePropertyChanged(ref this._LED_CamAlive, value, "LED_CamAlive");
            }
        }
        public SolidColorBrush[] LED_CamStatus
        {
            get { return _LED_CamStatus; }
            set
            {
                this.RaisePropertyChanged(ref this._LED_CamStatus, value, "LED_CamStatus");
            }
        }

        /// <summary>
        /// Eight-digit hex text, set from message 5.
        /// </summary>
        public string TotalCount
        {
            get { return this._TotalCount; }
            set
            {
                this.RaisePropertyChanged(ref this._TotalCount, value, "TotalCount");
            }
        }
        public string Sensor1Count
        {
            get { return this._Sensor1Count; }
            set
            {
                this.RaisePropertyChanged(ref this._Sensor1Count, value, "Sensor1Count");
            }
        }
        public string Sensor2Count
        {
            get { return this._Sensor2Count; }
            set
            {
                this.RaisePropertyChanged(ref this._Sensor2Count, value, "Sensor2Count");
            }
        }
        public string Sensor3Count
        {
            get { return this._Sensor3Count; }
            set
            {
                this.RaisePropertyChanged(ref this._Sensor3Count, value, "Sensor3Count");
            }
        }
        public string Sensor4Count
        {
            get { return this._Sensor4Count; }
            set
            {
                this.RaisePropertyChanged(ref this._Sensor4Count, value, "Sensor4Count");
            }
        }
        #endregion
    }
}
