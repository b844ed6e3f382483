/*
 * Runs every SQL statement the starter needs over one SqlConnection, which is opened in the
 * constructor. Reads load new camera states, the users in them with their first timestamp, face
 * points, stored neutral faces and the last processed id. Writes store per-method emotions,
 * combined emotions and that id. Every method calls ensureDbConnectionIsOk before executing, which
 * reopens the connection after insertCombinedEmotion closes it. Errors are rethrown to the caller,
 * and readers are closed in finally blocks so the connection is free for the next command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using GetEmotion;
using spustac.Dynamics;
using spustac.Combination;

namespace spustac
{
    class StarterDatabaseHandler
    {
        /// <summary>
        /// Table of stored neutral faces, looked up by the user_id_Id column in
        /// hasUserAlreadyNeutralState and getNeutralStateForUser.
        /// </summary>
        public const string NEUTRAL_TABLE = "NeutralEmotionalStates";
        public const string APP_STATUS = "StarterAppStatus";
        /// <summary>
        /// Key of the status row holding the last processed id.
        /// insertOrUpdateLastProcessedCameraState writes the same key as a literal, so the constant
        /// and those queries must change together.
        /// </summary>
        public const string LAST_PROCESSED_PROPERTY = "STARTER_LAST_PROCESSED";

        /// <summary>
        /// These values go into Emotions.method_id_Id to record which method produced a row.
        /// </summary>
        public const int NEUTRAL_STATE = 1;
        public const int LIB_SVM = 2;
        public const int NEURAL_NETWORK = 3;
            
        /// <summary>
        /// Shared by every statement in this class; insertCombinedEmotion closes it and
        /// ensureDbConnectionIsOk opens it again.
        /// </summary>
        private SqlConnection conn;
        private string connectionString;

        /// <summary>
        /// Opens the connection at once, so constructing the handler throws if the database cannot
        /// be reached.
        /// </summary>
        public StarterDatabaseHandler()
        {
            connectionString = Configuration.getConnectionString();
            conn = new SqlConnection(connectionString);
            conn.Open();
        }

        //Method gets list of all ids of new CameraState rows from database
        public List<CameraState> getListOfUnprocessedCameraStates(int lastProcessedCameraState)
        {
            // Rows come back in ascending Id order, which calculateNewCameraStates relies on to
            // leave the highest id in its field. An empty list means no state is newer than the
            // bound.
            List<CameraState> toReturn = new List<CameraState>();

            SqlDataReader reader = null;
            SqlCommand cmd = null;
            try
            {
                ensureDbConnectionIsOk(conn);
                // Only the Id and User_Id columns are read from each row.
                cmd = new SqlCommand("SELECT * FROM CameraStates c WHERE c.Id >@lastProcessed ORDER BY c.Id", conn);
                cmd.Parameters.AddWithValue("@lastProcessed", lastProcessedCameraState);
                
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    CameraState state = new CameraState();
                    state.cameraStateId = Convert.ToInt32(reader["Id"]);
                    state.userId = Convert.ToInt32(reader["User_Id"]);
                    toReturn.Add(state);
                }
            }
            catch (Exception e)
            {
                throw e;
            }finally{
                if(reader!=null)
                    reader.Close();
            }
            return toReturn;
        }

        /// <summary>
        /// Returns each distinct user that has a camera state above the bound, with firstState set
        /// to the earliest timestamp among those states.
        /// </summary>
        public List<NewUser> getListOfUsers(int lastProcessedCameraState)
        {
            List<NewUser> toReturn = new List<NewUser>();
            SqlDataReader reader = null;
            SqlCommand cmd = null;
            try
            {
                ensureDbConnectionIsOk(conn);
                cmd = new SqlCommand("SELECT DISTINCT (User_id) FROM CameraStates c WHERE c.Id >@lastProcessed", conn);
                cmd.Parameters.AddWithValue("@lastProcessed", lastProcessedCameraState);

                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    NewUser user = new NewUser();
                    int userId = Convert.ToInt32(reader["User_Id"]);
                    user.userId = userId;
                    // This runs a second command while the outer reader is still open on the same
                    // connection, which SqlClient allows only when the connection string enables
                    // MultipleActiveResultSets.
                    user.firstState = getFirstCameraStateForUser(lastProcessedCameraState, userId);
                    toReturn.Add(user);
                }
            }
            catch (Exception e)
            {
                throw e;
            }finally{
                if(reader!=null)
                    reader.Close();
            }
            return toReturn;
        }

        /// <summary>
        /// Takes the earliest timestamp. With no row, reading the column throws.
        /// </summary>
        private DateTime getFirstCameraStateForUser(int lastProcessedCameraState, int userId)
        {
            SqlDataReader reader = null;
            SqlCommand cmd = null;
            try
            {
                ensureDbConnectionIsOk(conn);
                // The caller's query used the same id bound, and sorting by stateTimestamp makes
                // the first row read this user's earliest new state.
                cmd = new SqlCommand("SELECT (User_id), stateTimestamp FROM CameraStates c WHERE c.Id >@lastProcessed AND c.User_Id=@userId ORDER BY c.stateTimestamp", conn);
                cmd.Parameters.AddWithValue("@lastProcessed", lastProcessedCameraState);
                cmd.Parameters.AddWithValue("@userId", userId);

                reader = cmd.ExecuteReader();
                reader.Read();
                return Convert.ToDateTime(reader["stateTimestamp"]);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        //Method checks if user has already neutral state calculated 
        public Boolean hasUserAlreadyNeutralState(int userId)
        {
            SqlDataReader reader = null;
            SqlCommand cmd = null;
            try
            {
                ensureDbConnectionIsOk(conn);
                // Any matching row counts, so duplicate rows still give true. Only HasRows is
                // checked and no column is read.
                cmd = new SqlCommand("select * from " + NEUTRAL_TABLE + " where user_id_Id=@userId", conn);
                cmd.Parameters.AddWithValue("@userId", userId);

                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        public List<FacePoint> getFacePointsForCameraState(int cameraStateId)
        {
            List<FacePoint> toReturn = new List<FacePoint>();

            SqlDataReader reader = null;
            SqlCommand cmd = null;

            try
            {
                ensureDbConnectionIsOk(conn);
                // Points come back in Id order, so the converters receive them in stored order. No
                // rows gives an empty list.
                cmd = new SqlCommand("select * from Facepoints where CameraState_Id=@cameraStateId ORDER BY Id", conn);
                cmd.Parameters.AddWithValue("@cameraStateId", cameraStateId);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    FacePoint point = new FacePoint();
                    point.x = Convert.ToInt32(reader["x"]);
                    point.y = Convert.ToInt32(reader["y"]);
                    point.rx = Convert.ToDouble(reader["rx"]);
                    point.ry = Convert.ToDouble(reader["ry"]);
                    
                    toReturn.Add(point);
                }
            }catch(Exception e){
                throw e;
            }finally{
                if(reader!=null)
                    reader.Close();
            }
            return toReturn;
        }

        /// <summary>
        /// Used by the neural network and libSVM paths: emotions[0] to emotions[5] map to anger,
        /// disgust, fear, happiness, sadness and surprise, and method is one of the id constants.
        /// An array shorter than six throws IndexOutOfRangeException before any SQL runs.
        /// </summary>
        public void saveEmotionsForCameraState(CameraState camState, double[] emotions, int method)
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO Emotions (anger, disgust, fear, happiness, sadness, surprise, cam_state_id_Id, method_id_Id)" +
                " VALUES (@anger, @disgust, @fear, @happiness, @sadness, @surprise, @cam_state_id_Id, @method_id_Id)", conn);

            cmd.Parameters.AddWithValue("anger", emotions[0]);
            cmd.Parameters.AddWithValue("disgust", emotions[1]);
            cmd.Parameters.AddWithValue("fear", emotions[2]);
            cmd.Parameters.AddWithValue("happiness", emotions[3]);
            cmd.Parameters.AddWithValue("sadness", emotions[4]);
            cmd.Parameters.AddWithValue("surprise", emotions[5]);
            cmd.Parameters.AddWithValue("cam_state_id_Id", camState.cameraStateId);
            cmd.Parameters.AddWithValue("method_id_Id", method);

            try
            {
                ensureDbConnectionIsOk(conn);
                cmd.ExecuteNonQuery();
            }catch(Exception e){
                throw e;
            }
        }

        //INSERT INTO Emotions (anger, happiness, sadness, surprise, exhaustion, cam_state_id_Id, method_id_Id) VALUES (?, ?, ?, ?, ?, ?, ?);
        public void saveEmotionsFromNeutralStateMethod(CameraState camState, double[] emotions)
        {
            // Parameters bind by name, so they can be added out of column order. Index 0 is
            // happiness, 1 surprise, 2 sadness, 3 anger and 4 exhaustion. Disgust and fear are not
            // written, and the method id is always NEUTRAL_STATE.
            SqlCommand cmd = new SqlCommand("INSERT INTO Emotions (anger, happiness, sadness, surprise, exhaustion, cam_state_id_Id, method_id_Id)" +
                " VALUES (@anger, @happiness, @sadness, @surprise, @exhaustion, @cam_state_id_Id, @method_id_Id)", conn);

            cmd.Parameters.AddWithValue("happiness", emotions[0]);
            cmd.Parameters.AddWithValue("surprise", emotions[1]);
            cmd.Parameters.AddWithValue("sadness", emotions[2]);
            cmd.Parameters.AddWithValue("anger", emotions[3]);
            cmd.Parameters.AddWithValue("exhaustion", emotions[4]);
            cmd.Parameters.AddWithValue("cam_state_id_Id", camState.cameraStateId);
            cmd.Parameters.AddWithValue("method_id_Id", NEUTRAL_STATE);

            try
            {
                ensureDbConnectionIsOk(conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public NeutralUserState getNeutralStateForUser(int userId)
        {
            NeutralUserState toReturn = new NeutralUserState();
            SqlDataReader reader = null;
            SqlCommand cmd = null;
            try
            {
                ensureDbConnectionIsOk(conn);
                // Only the first matching row is read. If none exists, Read returns false and the
                // first column access throws InvalidOperationException, which propagates to the
                // caller.
                cmd = new SqlCommand("select * from "+NEUTRAL_TABLE+" where user_id_Id=@userId", conn);
                cmd.Parameters.AddWithValue("@userId", userId);

                reader = cmd.ExecuteReader();
                reader.Read();
                toReturn.x_eyes = Convert.ToInt32(reader["x_eyes"]);
                toReturn.x_lips_corners = Convert.ToInt32(reader["x_lips_corners"]);
                toReturn.y_eye_eyebrow = Convert.ToInt32(reader["y_eye_eyebrow"]);
                toReturn.y_lips_bottom_top = Convert.ToInt32(reader["y_lips_bottom_top"]);
                toReturn.y_lips_corner_bottom = Convert.ToInt32(reader["y_lips_corner_bottom"]);
                toReturn.y_lips_corner_top = Convert.ToInt32(reader["y_lips_corner_top"]);
                toReturn.x_eyebrows = Convert.ToInt32(reader["x_eyebrows"]);
       
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return toReturn;
        }

        public int getLastProcessedCameraState()
        {
            // -1 stands for a missing status row; Starter then queries ids above -1, which takes
            // every camera state.
            int toReturn = -1;
            SqlDataReader reader = null;
            SqlCommand cmd = null;
            try
            {
                ensureDbConnectionIsOk(conn);
                // The key is a constant, not caller input, and the stored value is parsed as an
                // integer.
                cmd = new SqlCommand("select * from StarterAppStatus where property='"+LAST_PROCESSED_PROPERTY+"'", conn);

                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    toReturn = Convert.ToInt32(reader["property_value"]);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return toReturn;
        }

        public void insertOrUpdateLastProcessedCameraState(int lastProcessed)
        {
            SqlCommand cmd = null;
            String qInsert = "INSERT INTO StarterAppStatus (property, property_value, timestamp) VALUES ('STARTER_LAST_PROCESSED', @lastProcessed, CURRENT_TIMESTAMP)";
            String qUpdate = "UPDATE StarterAppStatus SET property_value=@lastProcessed, timestamp=CURRENT_TIMESTAMP WHERE property='STARTER_LAST_PROCESSED'";
            
            try
            {
                ensureDbConnectionIsOk(conn);
                // A missing row reads as -1 too, so -1 is never inserted: storing it updates the
                // row if there is one, and else leaves the table as it is.
                int lastCameraState = getLastProcessedCameraState();
                // Example: with no row and lastProcessed 42, lastCameraState is -1 and the insert
                // branch runs; a later call with 57 reads 42 and takes the update branch.
                if (lastCameraState >= 0 || lastProcessed < 0)
                {
                    cmd = new SqlCommand(qUpdate, conn);
                }
                else
                {
                    cmd = new SqlCommand(qInsert, conn);
                }
                cmd.Parameters.AddWithValue("@lastProcessed", lastProcessed);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void insertCombinedEmotion(CombinedEmotion combined, int cameraStateId)
        {
            SqlCommand cmd = null;
            try
            {
                ensureDbConnectionIsOk(conn);
                // Writes the three emotion and probability pairs of combined in first, second,
                // third order, tied to the given camera state id.
                cmd = new SqlCommand("INSERT INTO CombinedEmotions (first_emotion, first_probability, second_emotion, second_probability, third_emotion, third_probability, CameraState_Id)"
                    + " VALUES (@first_emotion, @first_probability, @second_emotion, @second_probability, @third_emotion, @third_probability, @CameraState_Id)", conn);
                
                cmd.Parameters.AddWithValue("@first_emotion", combined.emo1);
                cmd.Parameters.AddWithValue("@first_probability", combined.prob1);
                cmd.Parameters.AddWithValue("@second_emotion", combined.emo2);
                cmd.Parameters.AddWithValue("@second_probability", combined.prob2);
                cmd.Parameters.AddWithValue("@third_emotion", combined.emo3);
                cmd.Parameters.AddWithValue("@third_probability", combined.prob3);
                cmd.Parameters.AddWithValue("@CameraState_Id", cameraStateId);

                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                // Closing the shared connection here means the handler's next call reopens it
                // through ensureDbConnectionIsOk.
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Opens the passed connection whenever its state is anything but Open, such as Closed
        /// after insertCombinedEmotion. A failure to open propagates to the calling query.
        /// </summary>
        private void ensureDbConnectionIsOk(SqlConnection conn)
        {
            try
            {
                if (conn == null)
                {
                    conn = new SqlConnection(connectionString);
                }
                if (conn != null && conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
