namespace GetEmotion
{
    /// <summary>
    /// Class stores points of actual (evaluated) user's face expression
    /// </summary>
    public class ActualStatePoints
    {
        /// <summary>
        /// Points 3 and 4 are used as the left and right lip corners. Their x difference gives the
        /// lip width, and the mean of their y values is the corner height.
        /// </summary>
        public int Point_3_x, Point_3_y, Point_4_x, Point_4_y;

        /// <summary>
        /// Most left and most right edges of both eyebors
        /// </summary>
        public int Point_12_x, Point_13_x, Point_14_x, Point_15_x;

        /// <summary>
        /// Middle of top and middle of bottom edge of left eye
        /// </summary>
        public int Point_19_y, Point_20_y;

        /// <summary>
        /// Points 24 and 25 are averaged as eyebrow height. Points 23 and 26 give the eye width
        /// that scales every actual distance.
        /// </summary>
        public int Point_23_x, Point_24_y, Point_25_y, Point_26_x;

        /// <summary>
        /// Middle of top and mdidle of bottom edge of upper lip
        /// </summary>
        public int Point_54_y, Point_55_y;
    }
}
