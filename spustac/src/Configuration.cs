/*
 * Reads application settings from the appSettings section through ConfigurationManager, including
 * the database connection string. The numeric getters use int.Parse on every call, so a missing
 * key throws ArgumentNullException and a non-integer value throws FormatException.
 */
using System.Configuration;

namespace spustac
{
    static public class Configuration
    {
        public static string getConnectionString()
        {
            return ConfigurationManager.AppSettings["connectionString"];
        }

        public static int getNeutralStateInterval()
        {
            return int.Parse(ConfigurationManager.AppSettings["neutralStateInterval"]);
        }

        public static int getDynamicsInterval()
        {
            return int.Parse(ConfigurationManager.AppSettings["dynamicsInterval"]);
        }

        public static int getEmotionsInterval()
        {
            return int.Parse(ConfigurationManager.AppSettings["emotionsInterval"]);
        }

        public static int getCameraStatesCountForNeutralState()
        {
            return int.Parse(ConfigurationManager.AppSettings["neutralStatesCount"]);
        }
    }
}
