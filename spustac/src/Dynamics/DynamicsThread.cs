using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;

namespace spustac.Dynamics
{
    class DynamicsThread
    {
        public static int PERIOD = 30;
        public int THREAD_SLEEP = 10000;
        static readonly ILog logger = LogManager.GetLogger(typeof(DynamicsThread));
        // Property where we store last processed combined emotion, this value is stored in db afterwards
        int lastProcessed = 1;
        DatabaseHandler handler = new DatabaseHandler();
        IEmotionProcessor emoProc = new EmoProcessor();        

        public DynamicsThread()
        {
            logger.Debug("Getting last processed combined emotion from database");
            lastProcessed = handler.retrieveLastProcessedCombinedEmotion();
            logger.Debug("Getting last processed combined emotion from database successful, last processed: " + lastProcessed);
            THREAD_SLEEP = Configuration.getDynamicsInterval();
        }


        // Method, which periodically checks for new combined emotions in database and starts their processing
        public void startSequenceProcessing()
        {
            while (true)
            {
                processEmotionSequences();
                Thread.Sleep(THREAD_SLEEP);
            }
        }

        // Method, which processes combined emotions for all users from database
        public void processEmotionSequences() {
            try
            {
                // The newest emotion is taken before any user is read, and only emotions up to it
                // are read, so an emotion inserted during this run is left for the next one.
                int processedUpTo = handler.getLastProcessedCombinedEmotion(lastProcessed);
                List<int> users = handler.getAllUsers(lastProcessed);
                foreach (int user in users)
                {
                    logger.Info("Processing emotional sequences for user with User_Id: " + user);

                    // get all emotions ordered by timestamp for user from handler
                    logger.Debug("Getting all combined emotions for user");
                    SortedList<DateTime, StateEmotion> userProcessedEmo = handler.getCombinedEmotionsForUser(user, lastProcessed, processedUpTo);
                    logger.Debug("Getting combined emotions successful");
                    // count last x  and get dominant emotion for each window
                    
                    logger.Debug("Going to process emotion sequences for user");
                    List<EmotionSequence> sequences = emoProc.countDominantEmotionForPeriods(userProcessedEmo, PERIOD);
                    logger.Debug("Processing of emotion sequences for user finished successfully");
                    logAllSequencesForUser(sequences, user);

                    // write emotion sequences
                    if (sequences != null && sequences.Count > 0)
                    {
                        handler.writeEmotionSequence(user, sequences);
                    }
                }
                // store the Id of the newest combined emotion read in this run
                logger.Debug("Retrieving last processed combined emotion and inserting into database");
                // The marker advances only after all users finish without error; if one throws,
                // the catch skips the update and the next run reprocesses from the old marker.
                lastProcessed = processedUpTo;
                logger.Debug("Last processed combined emotion: " + lastProcessed);
                handler.insertOrUpdateLastProcessedCombinedEmotion(lastProcessed);
                logger.Debug("Retrieving last processed combined emotion and inserting into database was successful");
            }
            catch (Exception ex) {
                logger.Error("Error during processing emotion sequences", ex);
            }
        }

        private void logAllSequencesForUser(List<EmotionSequence> sequences, int user)
        {
            logger.Debug(">>>>>>>>>>> Emotion sequences for user with user_Id: " + user);
            foreach (EmotionSequence sequence in sequences)
            {
                logger.Debug("Emotion: " + sequence.dominantEmotion + ", start: " + sequence.from + ", end: " + sequence.to);
            }
            logger.Debug(">>>>>>>>>>> Sequence end");
        }
    }

    
}
