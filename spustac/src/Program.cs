/*
 * Creates a Starter, reads the emotions interval from Configuration, and then loops forever,
 * sleeping for that interval before each call to calculateNewCameraStates, so the first processing
 * waits one full interval. Any exception, including one from the Starter constructor, ends the
 * loop and is logged. The finally block then calls stopStarter if a Starter was created.
 */
using System;
using System.Diagnostics;
using System.Threading;

using log4net;


namespace spustac
{
    internal static class Program
    {

        static readonly ILog logger = LogManager.GetLogger(typeof(Program));

        static Starter starter;


        // sleeping time of main thread
        static int SLEEP_TIME = 10000;

        static void Main()
        {

            try
            {

                logger.Debug("Going to create instance of Starter");
                starter = new Starter();
                SLEEP_TIME = Configuration.getEmotionsInterval();
                logger.Debug("Starter instance created");

                logger.Info("Going to start periodical processing of new cameraStates...");
                while (true)
                {
                    Thread.Sleep(SLEEP_TIME);
                    logger.Debug("Processing new camera states...");
                    starter.calculateNewCameraStates();
                    logger.Debug("New camera states processed");

                }
            }
            catch (Exception e) {
                logger.Error("Main program error", e);
            }
            finally {
                if (starter != null)
                {
                    starter.stopStarter();
                }
            }
        }
    }
}
