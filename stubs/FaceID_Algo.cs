// Stand-in for the vendor face-id library (FaceID_Algo), which registers and recognises faces
// and draws its result images. The algorithm is not here: no call changes the images and a
// registration never completes. Compiled into Verification.
using Verification.Model.Parser;

static class FaceID_Algo
{
    public static void signal_update_names()
    {
    }

    public static void Reset()
    {
    }

    public static void NoFaceHandler()
    {
    }

    public static bool Registration(int id, FaceIDEventOutput output, byte[] image, byte[] alignedFaceCrop, byte[] faceCropDisplay,
        byte[] messageDisplay, byte[] directionDisplay, byte[] galleryDisplay)
    {
        return false;
    }

    public static void Recognition(FaceIDEventOutput output, byte[] image, byte[] alignedFaceCrop, byte[] faceCropDisplay, byte[] galleryDisplay)
    {
    }
}
