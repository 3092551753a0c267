/*
 * Counts frames and reports through two notify methods and, once a second on a timer thread, turns
 * the counts into rates and passes a status string to the handler. Run starts the timer and
 * Dispose stops it. Every tick reads and resets both counters.
 */
using System;
using System.Timers;

using System.Threading;
using System.Windows.Controls;
using System.Windows;

namespace Verification.Model
{
    class RateCalculator
    {

        private readonly Action<string> updateHandler;
        private readonly System.Timers.Timer timer;

        private UInt32 frameCnt = 0;
        private UInt32 rptCnt = 0;
        private UInt32 elapsTime = 0;

        private long oldelapsedTicks = 0;
        public RateCalculator(Action<string> updateHandler)
        {
            this.updateHandler = updateHandler;
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += Update;
            timer.AutoReset = true;
        }

        public void Run()
        {
            timer.Enabled = true;
        }

        public void NotifyFrameUpdated()
        {
            frameCnt++;
        }

        public void NotifyReportUpdated()
        {
            rptCnt++;
        }

        public void Dispose()
        {
            timer.Stop();
        }
        private void Update(Object source, ElapsedEventArgs e)
        {
            DateTime currentTime = DateTime.Now;
            long currentelapsedTicks = currentTime.Ticks - oldelapsedTicks;
            TimeSpan currentelapsedSpan = new TimeSpan(currentelapsedTicks);
            double elaptime = currentelapsedSpan.TotalMilliseconds;
            // Counts ticks since Run, so it reads as roughly the number of seconds elapsed.
            elapsTime++;
            UInt32 rptCnt_ = rptCnt;
            UInt32 frameCnt_ = frameCnt;
            double rateout = 0;
            double ratein = 0;
            rptCnt = 0;
            frameCnt = 0;
            // On the first tick no earlier time is known, so the raw counts are used as per-second
            // rates.
            if (oldelapsedTicks == 0)
            {
                rateout = rptCnt_ / 1;
                ratein = frameCnt_ / 1;
            }
            else
            {
                if (elaptime == 0)
                    elaptime = 1000;
                // The counts are scaled to a per-second rate from the real elapsed time, then
                // rounded to a whole number; 30 frames over 1000 ms gives 300000/1000 = 300,
                // divided by 10 and rounded to 30.
                rateout = (rptCnt_ * 1000 * 10 / elaptime);
                ratein = (frameCnt_ * 1000 * 10 / elaptime);
                rateout =  Math.Round(rateout / 10);
                ratein = Math.Round(ratein / 10);
            }
            oldelapsedTicks = currentTime.Ticks;
            // Because the rates are already rounded, "F1" always shows a trailing ".0".
            string text = "Frame Rate: " + ratein.ToString("F1") + " ,Report Rate: " + rateout.ToString("F1") +" ,TimeElaps :" + elapsTime.ToString();
            updateHandler(text);
        }

    }
}
