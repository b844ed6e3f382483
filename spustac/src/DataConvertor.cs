/*
 * Turns one camera state's face landmarks into the input each recognizer expects: a flat numeric
 * array, a LibSVM text line, or a subset of named coordinates. Points are read by position with
 * ElementAt. The first two methods therefore need at least 66 points and use the first 66. The
 * neutral-state method needs at least 56. A shorter list throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GetEmotion;

namespace spustac
{
    class DataConvertor
    {
        /// <summary>
        /// Interleaves rx and ry of points 0 to 65, so points[2k] and points[2k+1] come from point
        /// k; 132 values in all.
        /// </summary>
        public static double[] convertDbDataForNeuralNetwork(List<FacePoint> facePoints)
        {
            double[] points = new double[132];

            int cnt = 0;
            for (int i = 0; i < 66; i++)
            {
                FacePoint tempFacePoint = facePoints.ElementAt(i);
                points[cnt] = tempFacePoint.rx;
                points[cnt + 1] = tempFacePoint.ry;
                cnt += 2;
            }
            return points;
        }

        /// <summary>
        /// Builds one sparse-format line: a leading label 1, then feature indices 1 to 132, with x
        /// at odd and y at even indices, e.g. "1 1:x0 2:y0 3:x1 ...".
        /// </summary>
        public static String convertDbDataForLibSVM(List<FacePoint> facePoints)
        {
            String svmPoints = "1 ";
            int cnt = 1;

            for (int i = 0; i < 66; i++)
            {
                FacePoint tempFacePoint = facePoints.ElementAt(i);
                svmPoints = svmPoints + cnt + ":" + tempFacePoint.x + " ";
                cnt++;
                svmPoints = svmPoints + cnt + ":" + tempFacePoint.y + " ";
                cnt++;
            }
            //odstranim poslednu medzeru
            svmPoints = svmPoints.Substring(0, svmPoints.Length - 1);

            return svmPoints;
        }

        /// <summary>
        /// Copies only the coordinates the neutral-state method uses; these are the same point and
        /// axis choices that getUserFacePointsForNeutralState reads from the database.
        /// </summary>
        public static ActualStatePoints convertDbDataForNeutralStateMethod(List<FacePoint> facePoints)
        {
            ActualStatePoints actualPoints = new ActualStatePoints();

            actualPoints.Point_3_x = facePoints.ElementAt(3).x;
            actualPoints.Point_3_y = facePoints.ElementAt(3).y;

            actualPoints.Point_4_x = facePoints.ElementAt(4).x;
            actualPoints.Point_4_y = facePoints.ElementAt(4).y;


            actualPoints.Point_12_x = facePoints.ElementAt(12).x;

            actualPoints.Point_13_x = facePoints.ElementAt(13).x;

            actualPoints.Point_14_x = facePoints.ElementAt(14).x;

            actualPoints.Point_15_x = facePoints.ElementAt(15).x;

            actualPoints.Point_19_y = facePoints.ElementAt(19).y;

            actualPoints.Point_20_y = facePoints.ElementAt(20).y;

            actualPoints.Point_23_x = facePoints.ElementAt(23).x;

            actualPoints.Point_24_y = facePoints.ElementAt(24).y;

            actualPoints.Point_25_y = facePoints.ElementAt(25).y;

            actualPoints.Point_26_x = facePoints.ElementAt(26).x;

            actualPoints.Point_54_y = facePoints.ElementAt(54).y;

            actualPoints.Point_55_y = facePoints.ElementAt(55).y;

            return actualPoints;
        }
    }
}
