/*
 * Packed parameter record of 19 bytes for native interop: seven shorts (14 bytes) followed by five
 * byte fields.
 */
using System.Runtime.InteropServices;

namespace Verification.Model
{

    [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct draw_param_fr_t
    {
        public short angle1;

        public short angle2;

        public short angle_shift;

        public short angle_thresh;

        public short face_id_buffer_size;

        public short face_id_buffer_thresh;

        public short face_id_angle_thresh;

        /// <summary>
        /// This and the next four fields are single bytes, so each holds only 0 to 255.
        /// </summary>
        public byte face_id_similarity_thresh_numer;

        public byte face_id_similarity_thresh_denom;

        public byte face_id_onboarding_thresh;

        public byte face_id_invalidation_thresh;

        public byte face_align_fbit;
    }
}
