/*
 * Holds one face landmark. Only its integer x and y are read here.
 */
namespace spustac
{
    class FacePoint
    {
        public int x;
        public int y;         
        public double rx;
        public double ry;           
    }
}
