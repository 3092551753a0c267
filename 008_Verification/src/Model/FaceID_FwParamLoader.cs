using System;
using System.Collections.Generic;

namespace Verification.Model
{
    /// <summary>
    /// Reads the face id firmware parameters: a register script (hex address and hex value per
    /// line, text after // ignored), read by AscReader.
    /// </summary>
    class FaceID_FwParamLoader
    {
        private readonly string path;

        public FaceID_FwParamLoader(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Returns false when the file is missing or cannot be read as a script. Addresses and
        /// values keep their low byte.
        /// </summary>
        public bool Load(out List<Tuple<byte, byte>> arr)
        {
            arr = new List<Tuple<byte, byte>>();
            try
            {
                List<int>[] regs = new AscReader().Load(path);
                for (int i = 0; i < regs[0].Count; i++)
                    arr.Add(Tuple.Create((byte)regs[0][i], (byte)regs[1][i]));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
