/*
 * Pairs an event byte with its own copy of the payload, so the caller can reuse its buffer
 * afterwards. dataIn must not be null.
 */
using System;
using Verification.ViewModels;
using CommonTool;
using System.Windows.Controls.Primitives;
using System.Drawing.Imaging;
using System.Collections.Concurrent;
using Verification.Common;
using System.Xml.Serialization;
using System.Windows.Interop;

namespace Verification.Model
{
    public class IsrData
    {
        public byte isrvalue = 0;
        public uint[] isrdata = null;
        public IsrData(byte eventTypeIn, uint[] dataIn)
        {
            isrvalue = eventTypeIn;
            isrdata = new uint[dataIn.Length];
            Array.Copy(dataIn, isrdata, dataIn.Length);
        }

    }
}
