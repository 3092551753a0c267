/*
 * Routes register reads and writes through static delegates set by platform code, so every
 * instance shares the same handlers. The banked overloads first write the bank number to BANK_ADDR
 * and then access the register. Each call raises the matching before and after events around the
 * access, even when no handler is set, and returns 0. The Before/After device handlers and the
 * keyword handler are stored here but not invoked by this class.
 */
using System;
using System.Windows;

namespace RegTable.Model
{
    public class DevWrapper
    {
        /// <summary>
        /// Address that receives the bank number before a banked access. It is public, static and
        /// not readonly, so changing it affects every instance.
        /// </summary>
        public static int BANK_ADDR = 0x7f;

        // assign platform dependent interface to this read/write handler
        private static RegRead _read = null;
        private static RegReadBurst _readBurst = null;
        private static RegWrite _write = null;
        private static Action _beforeToDevice = null;
        private static Action _afterToDevice = null;
        private static Action _beforeFromDevice = null;
        private static Action _afterFromDevice = null;
        private static GetKeyWord _getKeyword = null;

        /// <summary>
        /// Passes the handlers already stored, so creating an instance this way keeps the current
        /// handlers rather than clearing them.
        /// </summary>
        public DevWrapper() : this(_read, _write) { }
        public DevWrapper(RegRead readCb, RegWrite writeCb)
        {
            register(readCb, writeCb);
        }

        ~DevWrapper()
        {
        }

        public static RegRead DevReadHandler { private get { return _read; } set { _read = value; } }
        public static RegReadBurst DevReadBurstHandler { private get { return _readBurst; } set { _readBurst = value; } }
        public static RegWrite DevWriteHandler { private get { return _write; } set { _write = value; } }

        public static Action BeforeToDviceHandler { get { return _beforeToDevice; } set { _beforeToDevice = value; } }
        public static Action AfterToDviceHandler { get { return _afterToDevice; } set { _afterToDevice = value; } }
        public static Action BeforeFromDviceHandler { get { return _beforeFromDevice; } set { _beforeFromDevice = value; } }
        public static Action AfterFromDviceHandler { get { return _afterFromDevice; } set { _afterFromDevice = value; } }
        public static GetKeyWord GetKeywordHandler { get { return _getKeyword; } set { _getKeyword = value; } }

        public static event Action Read_Before;
        public static event Action Write_Before;
     
        public static event Action Read_After;
        public static event Action Write_After;

        /// <summary>
        /// Overwrites the shared static handlers, so constructing with new delegates replaces them
        /// for all existing instances too.
        /// </summary>
        public void register(RegRead readCb, RegWrite writeCb) {
            _read = readCb;
            _write = writeCb;
        }

        public int reg_read(int Bank, int Addr, ref int Val)
        {
            if (Read_Before != null) Read_Before();
           // Both handlers are needed because selecting the bank is a write. If either is null,
           // nothing is sent and Val keeps its incoming value.
           if (_write != null && _read != null)
            {
                _write(BANK_ADDR, Bank);
                _read(Addr,ref Val);
            }
            if (Read_After != null) Read_After();
            return 0;
        }
        public int reg_read(int Addr, ref int Val)
        {
            if (Read_Before != null) Read_Before();
            if (_read != null)
            {
                _read(Addr,ref Val);
            }
            if (Read_After != null) Read_After();
            return 0;
        }
        public int reg_readBurst(int Addr, int Length, ref int[] Val)
        {
            if (Read_Before != null) Read_Before();
            // Uses only DevReadBurstHandler, which register does not set, and has no banked form.
            if (_readBurst != null)
            {
                _readBurst(Addr, Length, ref Val);
            }
            if (Read_After != null) Read_After();
            return 0;
        }

        public int reg_write(int Bank, int Addr, int Val)
        {
            if (Write_Before != null) Write_Before();
            if ( _write != null)
            {
                // Example: reg_write(2, 0x10, 5) calls the write handler with (0x7f, 2) and then
                // (0x10, 5).
                _write(BANK_ADDR, Bank);
                _write(Addr, Val);
            }
            if (Write_After != null) Write_After();
            return 0;
        }
        public int reg_write(int Addr, int Val)
        {
            if (Write_Before != null) Write_Before();
            if ( _write != null)
            {
                _write(Addr, Val);
            }
            if (Write_After != null) Write_After();
            return 0;
        }
    }
}
