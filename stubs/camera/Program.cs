// Stand-in for the face-tracking camera client, which fills the database in production.
// Usage: camera <database file> <user id> <expression> <count>
// expression: neutral, anger, disgust, fear, happiness, sadness, surprise or yawn.
// Writes the Users row if missing, then count CameraStates rows one frame (40 ms) apart, each with
// 66 FacePoints of one face in a 640 x 480 picture: x, y in pixels (y grows downwards) and rx, ry
// relative to the face's 200 x 240 box. The points are numbered as EmotionsCalculator's metrics
// read them: 3/4 lip corners, 54/55 top and bottom of the lips, 12-15 brow ends, 19/20 on the
// left brow, 23-26 round the left eye (corner, top, bottom, corner). Each frame shows the
// expression at 80 to 100 % of its strength, and every point jitters below half a pixel.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Camera
{
    const double FaceLeft = 220, FaceTop = 120, FaceWidth = 200, FaceHeight = 240;

    // The neutral face, point by point, in pixels within the face's box.
    static readonly int[] Neutral =
    {
        100, 240, 60, 230, 140, 230, 70, 190, 130, 190, 25, 205, 175, 205, 8, 160, 192, 160, 2, 110,
        198, 110, 100, 30, 40, 72, 85, 70, 115, 70, 160, 72, 130, 64, 145, 64, 100, 75, 55, 64,
        70, 64, 155, 90, 115, 90, 45, 90, 65, 85, 65, 95, 85, 90, 135, 85, 135, 95, 100, 95,
        100, 115, 100, 135, 100, 150, 88, 150, 112, 150, 82, 142, 118, 142, 100, 158, 85, 186, 115, 186,
        85, 198, 115, 198, 100, 190, 80, 192, 120, 192, 65, 90, 135, 90, 30, 180, 170, 180, 40, 130,
        160, 130, 100, 215, 75, 220, 125, 220, 100, 184, 100, 202, 92, 184, 108, 184, 92, 200, 108, 200,
        50, 50, 150, 50, 15, 60, 185, 60, 60, 15, 140, 15
    };

    static readonly int[] Brows = { 12, 13, 14, 15, 16, 17, 19, 20 };

    // How an expression moves the points: point -> (dx, dy) in pixels at full strength.
    static Dictionary<int, double[]> Expression(string name)
    {
        Dictionary<int, double[]> move = new Dictionary<int, double[]>();
        Action<int, double, double> shift = (point, dx, dy) =>
        {
            double[] d = move.ContainsKey(point) ? move[point] : (move[point] = new double[2]);
            d[0] += dx;
            d[1] += dy;
        };
        Action<double> browsUp = dy => { foreach (int point in Brows) shift(point, 0, -dy); };
        switch (name)
        {
            case "neutral":
                break;
            case "happiness":
                shift(3, -6, -9); shift(4, 6, -9);
                break;
            case "surprise":
                browsUp(10); shift(55, 0, 12); shift(3, 4, 0); shift(4, -4, 0);
                break;
            case "sadness":
                shift(3, 1, 4); shift(4, -1, 4); shift(13, 0, -3); shift(14, 0, -3);
                break;
            case "anger":
                browsUp(-6); shift(13, 4, 0); shift(14, -4, 0); shift(3, 3, 0); shift(4, -3, 0); shift(55, 0, -4);
                break;
            case "disgust":
                browsUp(-3); shift(54, 0, -4); shift(3, 0, 2); shift(4, 0, 2);
                shift(32, 0, -3); shift(33, 0, -3); shift(34, 0, -3);
                break;
            case "fear":
                browsUp(6); shift(13, 3, 0); shift(14, -3, 0); shift(3, -4, 2); shift(4, 4, 2); shift(55, 0, 6);
                break;
            case "yawn":
                shift(55, 0, 16); shift(3, 5, 3); shift(4, -5, 3); shift(24, 0, 3); shift(25, 0, -3);
                break;
            default:
                throw new ArgumentException("unknown expression " + name);
        }
        return move;
    }

    static int Main(string[] args)
    {
        if (args.Length != 4)
        {
            Console.Error.WriteLine("usage: camera <database file> <user id> <expression> <count>");
            return 2;
        }
        int userId = int.Parse(args[1]);
        Dictionary<int, double[]> move = Expression(args[2]);
        int count = int.Parse(args[3]);
        Random random = new Random();

        using (SqliteConnection conn = new SqliteConnection("Data Source=" + args[0]))
        {
            conn.Open();
            Execute(conn, null, "INSERT OR IGNORE INTO Users (Id) VALUES (@id)", "@id", userId);
            for (int frame = 0; frame < count; frame++)
            {
                double strength = 0.8 + 0.2 * random.NextDouble();
                using (SqliteTransaction transaction = conn.BeginTransaction())
                {
                    long stateId = (long)Execute(conn, transaction,
                        "INSERT INTO CameraStates (User_Id, stateTimestamp) VALUES (@user, @time); SELECT last_insert_rowid()",
                        "@user", userId, "@time", DateTime.Now);
                    for (int point = 0; point < 66; point++)
                    {
                        double[] d = move.ContainsKey(point) ? move[point] : new double[2];
                        double bx = Neutral[2 * point] + strength * d[0] + 0.8 * (random.NextDouble() - 0.5);
                        double by = Neutral[2 * point + 1] + strength * d[1] + 0.8 * (random.NextDouble() - 0.5);
                        Execute(conn, transaction,
                            "INSERT INTO FacePoints (CameraState_Id, x, y, rx, ry) VALUES (@state, @x, @y, @rx, @ry)",
                            "@state", stateId, "@x", (int)Math.Round(FaceLeft + bx), "@y", (int)Math.Round(FaceTop + by),
                            "@rx", bx / FaceWidth, "@ry", by / FaceHeight);
                    }
                    transaction.Commit();
                }
                Thread.Sleep(40);
            }
        }
        Console.WriteLine("wrote " + count + " " + args[2] + " frames for user " + userId);
        return 0;
    }

    static object Execute(SqliteConnection conn, SqliteTransaction transaction, string sql, params object[] parameters)
    {
        using (SqliteCommand command = new SqliteCommand(sql, conn, transaction))
        {
            for (int i = 0; i < parameters.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            }
            return command.ExecuteScalar();
        }
    }
}
