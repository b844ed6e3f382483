/*
 * Stores a user's neutral-face baseline: seven trimmed-mean landmark distances computed by
 * NeutralStateHandler.
 */
namespace spustac
{
    class NeutralState
    {
        public double x_eyes;
        public double x_eyebrows;
        public double x_lips_corners;
        public double y_lips_bottom_top;
        public double y_lips_corner_bottom;
        public double y_eye_eyebrow;
        public double y_lips_corner_top;
    }
}
