/*
 * Holds one camera state row: its database id and the id of the user it belongs to.
 */
namespace spustac
{
    class CameraState
    {
        public int cameraStateId;
        public int userId;
    }
}
