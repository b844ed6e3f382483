namespace GetEmotion
{
    /// <summary>
    /// Class to stores user's neutral face expression
    /// </summary>
    public class NeutralUserState
    {
        /// <summary>
        /// The values must be in the same units as the actual points. x_eyes is the scaling
        /// reference and must be nonzero.
        /// </summary>
        public double x_eyes, x_eyebrows,
        x_lips_corners, y_lips_bottom_top, y_lips_corner_bottom,
        y_eye_eyebrow, y_lips_corner_top;
    }
}
