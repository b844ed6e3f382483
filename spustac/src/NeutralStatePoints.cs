/*
 * Carries the face landmarks of one stored state, named by landmark number. NeutralStateHandler
 * derives eye, eyebrow and lip distances from them. Each field starts as a new FacePoint, so an
 * unset landmark reads as x and y of 0 rather than null.
 */
namespace spustac
{
    class NeutralStatePoints
    {
        public FacePoint Point_3 = new FacePoint(); 
        public FacePoint Point_4 = new FacePoint(); 
        public FacePoint Point_12 = new FacePoint();
        public FacePoint Point_13 = new FacePoint();
        public FacePoint Point_14 = new FacePoint();
        public FacePoint Point_15 = new FacePoint();
        public FacePoint Point_19 = new FacePoint();
        public FacePoint Point_20 = new FacePoint();
        public FacePoint Point_23 = new FacePoint();
        public FacePoint Point_24 = new FacePoint();
        public FacePoint Point_25 = new FacePoint();
        public FacePoint Point_26 = new FacePoint();
        public FacePoint Point_54 = new FacePoint();
        public FacePoint Point_55 = new FacePoint();
    }
}
