/*
 * Declares a packed, native-matching track record of 24 bytes: one sbyte, a one-byte state, a
 * 14-byte smoother and two ints.
 */
using System.Runtime.InteropServices;

namespace Verification.Model
{
    [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct track_id_t
    {
        public sbyte confirmed_id;

        public FaceIDTrackState state;

        public FaceIDSmoother smoother;

        public int low_similarity_counter;

        public int onboarding_confidence;
    }

    /// <summary>
    /// Backed by byte, so the state field takes a single byte.
    /// </summary>
    public enum FaceIDTrackState : byte
    {
        STATE_UNREGISTERED = 0,
        STATE_REGISTERED,
    }
}
