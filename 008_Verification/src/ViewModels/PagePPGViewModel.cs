/*
 * Runs the PPG page. The constructor switches ModelControl to the PPG script, starts HeartRateDemo
 * and subscribes to two messenger messages. PPG0Message feeds ySum into a chart series that keeps
 * the latest 100 points and updates HeartRate. PPG1Message updates the light-on and light-off sums
 * and their signed difference. Close stops the receive thread, and MessageBox_MsgEn toggles
 * logging under the name "ppg".
 */
using System;
using LiveCharts;
using LiveCharts.Wpf;
using TheRFramework.Utilities;
using Verification.Common;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Verification.Message;
using System.Runtime.CompilerServices;
using Verification.Model;

namespace Verification.ViewModels
{
    class PagePPGViewModel : BaseViewModel
    {
        private ModelControl modelControl;

        // 心跳
        private double heartRate;
        public double HeartRate
        {
            get => heartRate;
            private set
            {
                // Stored rounded to two decimals, so 72.456 becomes 72.46.
                value = Math.Round(value, 2);
                RaisePropertyChanged(ref heartRate, value);
            }
        }

        // 顯示心跳用
        private uint on_ySum;
        public uint On_ySum
        {
            get => on_ySum;
            private set
            {
                RaisePropertyChanged(ref on_ySum, value);
            }
        }

        private uint off_ySum;
        public uint Off_ySum
        {
            get => off_ySum;
            private set
            {
                RaisePropertyChanged(ref off_ySum, value);
            }
        }

        /// <summary>
        /// Signed difference of the two sums. Both are widened to long first, so an off sum larger
        /// than the on sum gives a negative value instead of wrapping.
        /// </summary>
        private long onMinusOff;
        public long OnMinusOff
        {
            get => onMinusOff;
            private set
            {
                RaisePropertyChanged(ref onMinusOff, value);
            }
        }

       
        public SeriesCollection SeriesCollection { get; set; }

        public PagePPGViewModel(PageViewModels _pageshare)
        {
            string path = @"Asc//1_Enter_PPG.asc";

            // 畫圖設定
            SeriesCollection = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "Data",
                    Values = _values
                }
            };

            modelControl = new ModelControl(_pageshare, 1u);
            modelControl.modeswitch(path);

            // 開啟心跳計算功能
            HeartRateDemo.Init();

            // 設定心跳
            WeakReferenceMessenger.Default.Register<PPG0Message>(this, (r, m) =>
            {
                uint ySum = m.Value.output.ySum;
                _values.Add(ySum);
                // When a 101st point arrives, the oldest one is dropped, keeping a 100-sample
                // window.
                if (_values.Count > 100) _values.RemoveAt(0);

                HeartRate = m.Value.output.heartRate;
            });


            // 需要調整靜止偵測閾值的
            WeakReferenceMessenger.Default.Register<PPG1Message>(this, (r, m) =>
            {
                // 開燈訊號
                On_ySum = m.Value.on_ySum;
                // 關燈訊號
                Off_ySum = m.Value.off_ySum;
                // 開商關燈的差值
                OnMinusOff = (long)On_ySum - (long)Off_ySum;
            });
        }


        /// <summary>
        /// Declared after the constructor, but field initialisers run before the constructor body,
        /// so the series built there binds to this instance.
        /// </summary>
        private readonly ChartValues<double> _values = new ChartValues<double>();

        public void Close()
        {
            modelControl?.AbortThread();
            modelControl = null;
        }
        /// <summary>
        /// Only the caller's flags and _log_value reach log_start; unlike on the hardware-test
        /// page, no extra bit is added.
        /// </summary>
        private void Log_En(uint flag)
        {
            flag = flag | _log_value;
            modelControl?.log_start("ppg", flag);
        }

        // 確認存 log
        private uint _log_value = 0;
        private bool _MessageBox_MsgEn = false;
        /// <summary>
        /// Sets or clears bit 0x2 in _log_value, then calls Log_En.
        /// </summary>
        public bool MessageBox_MsgEn
        {
            get { return _MessageBox_MsgEn; }
            set
            {
                RaisePropertyChanged(ref _MessageBox_MsgEn, value);
                if (_MessageBox_MsgEn)
                    _log_value = _log_value | 0x2;
                else
                    _log_value = _log_value & (~((uint)0x2));
                Log_En(_log_value);
            }
        }
    }
}
