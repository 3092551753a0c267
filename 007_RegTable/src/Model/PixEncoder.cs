/*
 * A length-preserving byte scrambler. Each byte is XORed with a key byte chosen by its position
 * within an 8-byte group, then rotated right by a per-position bit count. DecodeData applies the
 * inverse steps in reverse order. The key arrays and rotateBits are per-instance fields set at
 * construction, so an encoder and a decoder stay compatible only while these tables match.
 */
namespace RegTable.Model
{
    public class PixEncoder
    {
        private byte[] k1 = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
        private byte[] k2 = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
        private byte[] k3 = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// These are rotation counts indexed by position within each 8-byte group; every value lies
        /// between 0 and 7, so the shifts stay inside a byte.
        /// </summary>
        private byte[] rotateBits = new byte[8] { 7, 6, 2, 0, 1, 4, 3, 5 };

        public void EncodeData(byte[] dataIn, out byte[] dataOut)
        {
            // dataIn: input binary file content
            // dataOut: encoded file content

            // tempKey: temporary key
            byte[] tempKey = new byte[8];

            int i = 0; // i: index of input
            int l = 8; // l: bytes to do in this loop (fixed size "8")
            int s = dataIn.Length;
            dataOut = new byte[s];

            while (i < s) {
                // Full groups take 8 bytes and the tail takes the rest, so a 20-byte input runs as
                // groups of 8, 8 and 4.
                if (i + 8 < s)
                    l = 8;
                else
                    l = s - i;

                for (int j = 0; j < l; j++) {
                    // expand the key
                    tempKey[j] = (byte)(255 & (k1[j] + 10 * k2[j] + 30 * k3[j]));

                    // key_op 1
                    dataOut[i + j] = (byte)(dataIn[i + j] ^ tempKey[j]);

                    // key_op 2
                    Ror(ref dataOut[i + j], rotateBits[j]);
                }

                i += l;
            }
        }

        public void DecodeData(byte[] dataIn, out byte[] dataOut)
        {
            // dataIn: encoded file content
            // dataOut: decoded file content

            // tempKey: temporary key
            byte[] tempKey = new byte[8];

            int i = 0;
            int l = 8;
            int s = dataIn.Length;
            dataOut = new byte[s];

            while (i < s) {
                if (i + 8 < s)
                    l = 8;
                else
                    l = s - i;

                // Rotating left undoes Ror and is done in place on dataIn, so the caller's encoded
                // array is modified.
                for (int j=0; j < l; j++) {
                    // key_op 2
                    Lol(ref dataIn[i + j], rotateBits[j]);

                    // expand the key
                    tempKey[j] = (byte)(255 & (k1[j] + 10 * k2[j] + 30 * k3[j]));

                    // key_op 1
                    dataOut[i + j] = (byte)(dataIn[i + j] ^ tempKey[j]);
                }

                i += l;
            }
        }

        private void Ror(ref byte c, int num)
        {
            // For c = 0x01 and num = 1, x1 is 0x80 and x2 is 0, giving 0x80; with num = 0 the byte
            // cast drops the 8-bit shift, so c is unchanged.
            byte x1 = (byte)(c << (8 - num));
            byte x2 = (byte)(c >> num);
            c = (byte)(x1 | x2);
            return;
        }

        private void Lol(ref byte c, int num)
        {
            // This mirrors Ror: Lol(0x80, 1) gives x1 = 0x01 and x2 = 0, restoring 0x01.
            byte x1 = (byte)(c >> (8 - num));
            byte x2 = (byte)(c << num);
            c = (byte)(x1 | x2);
            return;
        }
    }
}
