/*
 * Base for items placed on the log queue. Every method returns Constants.FAIL unless overridden,
 * so a subclass overrides only the outputs it produces.
 */
using Verification.Common;
using Verification.ViewModels;
using System.Collections.Concurrent;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Verification.Model
{
    public abstract class ICommand
    {
        public virtual int ExecuteString(ref string log, ref string fileName) { return Constants.FAIL; }
        public virtual int ExecuteJpeg(ref byte[] binary, ref string fileName) { return Constants.FAIL; }
        public virtual int ExecuteRgb(ref byte[] binary, ref string fileName) { return Constants.FAIL; }
        public virtual int ExecuteStringAttribute(ref string _logheader) { return Constants.FAIL; }

    }
}
