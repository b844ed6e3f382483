using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using Xunit;

// Each test works in a folder of its own made the working directory, as the program runs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace spustac.Tests
{
    /// <summary>
    /// A new database from schema.sql, in a new folder that becomes the working directory, so the
    /// program finds it, alldata.txt, modelp and nnweights.txt by relative name as it does when run.
    /// </summary>
    class TestDatabase
    {
        private readonly SqlConnection conn;

        public TestDatabase()
        {
            string folder = Directory.CreateTempSubdirectory("spustac").FullName;
            foreach (string file in new[] { "alldata.txt", "modelp", "nnweights.txt" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            }
            Environment.CurrentDirectory = folder;
            // A pooled connection would still point at the last test's file of the same name.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            conn = new SqlConnection(Configuration.getConnectionString());
            conn.Open();
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        }

        public void Execute(string sql, params object[] parameters)
        {
            Command(sql, parameters).ExecuteNonQuery();
        }

        public List<object> Column(string sql, string column, params object[] parameters)
        {
            List<object> values = new List<object>();
            SqlDataReader reader = Command(sql, parameters).ExecuteReader();
            while (reader.Read())
            {
                values.Add(reader[column]);
            }
            reader.Close();
            return values;
        }

        public int Count(string table, string where = "1=1", params object[] parameters)
        {
            return Convert.ToInt32(Column("select count(*) as n from " + table + " where " + where, "n", parameters)[0]);
        }

        /// <summary>
        /// Writes a camera state of the user with its 66 points, as the camera client does, and
        /// returns its id.
        /// </summary>
        public int AddCameraState(int user, DateTime time, List<FacePoint> face)
        {
            Execute("BEGIN");
            Execute("INSERT OR IGNORE INTO Users (Id) VALUES (@user)", "@user", user);
            Execute("INSERT INTO CameraStates (User_Id, stateTimestamp) VALUES (@user, @time)", "@user", user, "@time", time);
            int id = Convert.ToInt32(Column("select max(Id) as Id from CameraStates", "Id")[0]);
            foreach (FacePoint point in face)
            {
                Execute("INSERT INTO FacePoints (CameraState_Id, x, y, rx, ry) VALUES (@state, @x, @y, @rx, @ry)",
                    "@state", id, "@x", point.x, "@y", point.y, "@rx", point.rx, "@ry", point.ry);
            }
            Execute("COMMIT");
            return id;
        }

        /// <summary>
        /// A face whose neutral measures are those of Neutral; browRaise lifts the brow, mouthOpen
        /// lowers the bottom of the lips, and every coordinate is multiplied by scale.
        /// </summary>
        public static List<FacePoint> Face(int eyeWidth = 40, int browRaise = 0, int mouthOpen = 0, int scale = 1)
        {
            List<FacePoint> face = new List<FacePoint>();
            for (int i = 0; i < 66; i++)
            {
                face.Add(new FacePoint { x = 300 + i, y = 100 + i });
            }
            Action<int, int, int> set = (i, x, y) => { face[i].x = x; face[i].y = y; };
            set(3, 270, 300); set(4, 330, 300);
            set(54, 300, 294); set(55, 300, 312 + mouthOpen);
            set(13, 285, 170); set(14, 315, 170);
            set(19, 265, 174 - browRaise); set(20, 275, 174 - browRaise);
            set(23, 245, 200); set(24, 265, 195); set(25, 265, 205); set(26, 245 + eyeWidth, 200);
            foreach (FacePoint point in face)
            {
                point.x *= scale;
                point.y *= scale;
                point.rx = point.x / 640.0;
                point.ry = point.y / 480.0;
            }
            return face;
        }

        public static GetEmotion.NeutralUserState Neutral()
        {
            return new GetEmotion.NeutralUserState
            {
                x_eyes = 40, x_eyebrows = 30, x_lips_corners = 60, y_lips_bottom_top = 18,
                y_lips_corner_top = 6, y_lips_corner_bottom = 12, y_eye_eyebrow = 26
            };
        }

        private SqlCommand Command(string sql, object[] parameters)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            for (int i = 0; i < parameters.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            }
            return cmd;
        }
    }
}
