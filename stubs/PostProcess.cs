// Stand-in for the vendor post-processing library (PostProcess): skeleton, face key-point and
// hand key-point overlays drawn into the parsers' images. The algorithms are not here: each
// member the parsers call leaves the images as they are. Compiled into Verification.
namespace PostProcess
{
    public class algo_ske
    {
        public void InitialFunc()
        {
        }

        public void skeleton_postprocess(byte[] image, int height, int width, byte[] data, int num, bool smooth, bool plus)
        {
        }
    }

    public class algo_ske_12kp
    {
        public void skeleton_postprocess(byte[] image, int height, int width, byte[] data, int num, bool smooth, bool plus)
        {
        }
    }

    public class algo_fkp
    {
        public void overlay_face_refpts(byte[] image, short[] refpts, short[] direction, byte[] para)
        {
        }

        public void overlay_face_coord(byte[] image, short[] x, short[] y, short[] z, byte[] para)
        {
        }

        public void overlay_euler_angles(byte[] image, short roll, short yaw, short pitch, byte[] para)
        {
        }
    }

    public class algo_hkp
    {
        public void overlay_refpts(byte[] image, short[] refpts, byte[] para)
        {
        }

        public void overlay_coord(byte[] image, short[] x, short[] y, short[] z, byte[] para)
        {
        }

        public void overlay_side(byte[] image, byte side)
        {
        }

        public void overlay_gesture(byte[] image, byte gesture)
        {
        }
    }
}
