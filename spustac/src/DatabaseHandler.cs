/*
 * Wraps one SQL Server connection, opened in the constructor and shared by every call. It reads a
 * user's recorded camera states and stores computed neutral states. hasUserEnoughPoints counts
 * states since the user's firstState, and getUserFacePointsForNeutralState reads the landmarks of
 * those same states. insertNeutralStateForUser writes a derived neutral state back. All queries
 * pass values as parameters, and readers are closed in finally blocks so the shared connection is
 * free for the next command.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using spustac;

namespace spustac
{
    class DatabaseHandler
    {
        private SqlConnection conn;
        private String connectionString;

        /// <summary>
        /// Opening here means construction throws the connection error if the database is
        /// unreachable, and every later call reuses this connection.
        /// </summary>
        public DatabaseHandler()
        {
            connectionString = Configuration.getConnectionString();

            conn = new SqlConnection(connectionString);
            conn.Open();
        }

        /// <summary>
        /// Returns true when the user has at least limit camera states stamped at or after
        /// firstState. COUNT without GROUP BY always returns one row, so a missing row is only a
        /// fallback path.
        /// </summary>
        public bool hasUserEnoughPoints(NewUser user, int limit)
        {
            int statesCount = 0;
            SqlDataReader reader = null;
            String query = "SELECT COUNT(cam.Id) as statesCount FROM CameraStates AS cam WHERE User_Id=@userId AND cam.stateTimestamp>=@firstState";

            SqlCommand command = new SqlCommand(query, conn);
            command.Parameters.AddWithValue("userId", user.userId);
            command.Parameters.AddWithValue("firstState", user.firstState);
            try
            {
                reader = command.ExecuteReader();

                if (reader.Read())
                {
                    if (reader["statesCount"] != null)
                    {
                        statesCount = Convert.ToInt32(reader["statesCount"]);
                    }

                    // Example: limit 20 with 20 states returns true; with 19 it returns false.
                    if (statesCount >= limit)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Returns one NeutralStatePoints per camera state of the user since firstState, holding
        /// only the landmark coordinates the neutral-state method needs; the other rows of each
        /// state are read and skipped.
        /// </summary>
        public List<NeutralStatePoints> getUserFacePointsForNeutralState(NewUser user, int limit)
        {
            List<NeutralStatePoints> neutralStatePoints = new List<NeutralStatePoints>();
            // Position of the current row within its state's 66 points. It stays aligned only if
            // each state has exactly 66 stored points; otherwise later groups take points from
            // neighbouring states.
            int pointIndex = 0;
            SqlDataReader reader = null;
            // Ordered by state and then by point, which the camera client inserts in point order,
            // so the grouping below gets each state's 66 points together and in point order.
            String query = "SELECT x,y FROM CameraStates C INNER JOIN FacePoints F ON C.Id=F.CameraState_Id WHERE C.User_Id=@userId AND stateTimestamp >= @firstState ORDER BY C.Id, F.Id";

            try
            {
                // Reopens the shared connection if it was closed after construction.
                ensureDbConnectionIsOk(conn);
                    
                SqlCommand command = new SqlCommand(query, conn);
                command.Parameters.AddWithValue("userId", user.userId);
                command.Parameters.AddWithValue("firstState", user.firstState);
                    reader = command.ExecuteReader();
                    NeutralStatePoints currentPoints = new NeutralStatePoints();
                    while (reader.Read())
                    {
                        // Each index takes the axis that convertDbDataForNeutralStateMethod also
                        // takes for that point; points 3 and 4 keep both x and y.
                        if (pointIndex == 13) currentPoints.Point_13.x = Convert.ToInt32(reader["x"]);
                        if (pointIndex == 19) currentPoints.Point_19.y = Convert.ToInt32(reader["y"]);                                
                        if (pointIndex == 12) currentPoints.Point_12.x = Convert.ToInt32(reader["x"]);
                        if (pointIndex == 24) currentPoints.Point_24.y = Convert.ToInt32(reader["y"]);
                        if (pointIndex == 23) currentPoints.Point_23.x = Convert.ToInt32(reader["x"]);
                        if (pointIndex == 14) currentPoints.Point_14.x = Convert.ToInt32(reader["x"]);
                        if (pointIndex == 20) currentPoints.Point_20.y = Convert.ToInt32(reader["y"]);
                        if (pointIndex == 15) currentPoints.Point_15.x = Convert.ToInt32(reader["x"]);
                        if (pointIndex == 25) currentPoints.Point_25.y = Convert.ToInt32(reader["y"]);
                        if (pointIndex == 26) currentPoints.Point_26.x = Convert.ToInt32(reader["x"]);
                        if (pointIndex == 3)
                        {
                            currentPoints.Point_3.x = Convert.ToInt32(reader["x"]);
                            currentPoints.Point_3.y = Convert.ToInt32(reader["y"]);
                        }
                        if (pointIndex == 4)
                        {
                            currentPoints.Point_4.x = Convert.ToInt32(reader["x"]);
                            currentPoints.Point_4.y = Convert.ToInt32(reader["y"]);
                        }
                        if (pointIndex == 54) currentPoints.Point_54.y = Convert.ToInt32(reader["y"]);
                        if (pointIndex == 55) currentPoints.Point_55.y = Convert.ToInt32(reader["y"]);
                        pointIndex++;

                        // After the 66th row the finished state is stored and a fresh object is
                        // started, so states never share an instance; rows after the last full
                        // group of 66 are dropped.
                        if (pointIndex == 66)
                        {
                            neutralStatePoints.Add(currentPoints);
                            pointIndex = 0;
                            currentPoints = new NeutralStatePoints();
                        }
                    }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            
            return neutralStatePoints;
        }

        /// <summary>
        /// Stores seven neutral-state measurements for the user, stamped with the local
        /// DateTime.Now at the moment of insertion.
        /// </summary>
        public void insertNeutralStateForUser(NewUser user, NeutralState neutralState)
        {
            SqlCommand command = null;

            String query = "INSERT into NeutralEmotionalStates (x_eyes, x_eyebrows, x_lips_corners, y_lips_bottom_top, y_lips_corner_top, y_lips_corner_bottom, y_eye_eyebrow, logTime, user_id_Id) ";
            query += "VALUES (@x_eyes, @x_eyebrows, @x_lips_corners, @y_lips_bottom_top, @y_lips_corner_top, @y_lips_corner_bottom, @y_eye_eyebrow, @logTime, @user_id_Id)";
            try
            {
                // Runs before the command is built so that a closed connection is reopened first.
                ensureDbConnectionIsOk(conn);

                command = new SqlCommand(query, conn);
                command.Parameters.AddWithValue("x_eyes", neutralState.x_eyes);
                command.Parameters.AddWithValue("x_eyebrows", neutralState.x_eyebrows);
                command.Parameters.AddWithValue("x_lips_corners", neutralState.x_lips_corners);
                command.Parameters.AddWithValue("y_lips_bottom_top", neutralState.y_lips_bottom_top);
                command.Parameters.AddWithValue("y_lips_corner_top", neutralState.y_lips_corner_top);
                command.Parameters.AddWithValue("y_lips_corner_bottom", neutralState.y_lips_corner_bottom);
                command.Parameters.AddWithValue("y_eye_eyebrow", neutralState.y_eye_eyebrow);
                command.Parameters.AddWithValue("logTime", DateTime.Now);
                command.Parameters.AddWithValue("user_id_Id", user.userId);

                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }        
        }

        /// <summary>
        /// Opens the connection when it exists but is not open, so callers can run commands after
        /// it has been closed.
        /// </summary>
        private void ensureDbConnectionIsOk(SqlConnection conn)
        {
            try
            {
                if (conn == null)
                {
                    conn = new SqlConnection(connectionString);
                }

                if (conn != null && conn.State != ConnectionState.Open)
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
