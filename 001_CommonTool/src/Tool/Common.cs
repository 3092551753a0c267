/*
 * Shared enums and plain structs: a rotation direction, a log level, a bundle of register read,
 * write and bank-switch delegates with a bank count, and one register setting that can instead act
 * as a delay step.
 */
using System;
using System.Windows;

namespace CommonTool.Tool
{
    public enum RotateOrientation
    {
        Clockwise,
        CounterClockwise
    }

    public enum LogLevel
    {
        DEBUG,
        INFO,
        ERROR
    }

    public struct RegisterTool
    {
        public Func<byte, byte> ReadRegister;
        public Action<byte, byte> WriteRegister;
        public Action<int> SwitchBank;
        public int NumberOfBank;
    }

    public struct RegisterSetting
    {
        public byte Address;
        public byte Data;
        public bool IsDelayCommand;
        public int DelayInMillisecond;
    }
}
