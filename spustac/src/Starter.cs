/*
 * Runs emotion recognition over camera states stored in the database, picking up after the last
 * processed id. The constructor reads that id and starts two background threads: one computes
 * neutral faces and one processes emotion sequences. Each calculateNewCameraStates call first
 * sorts the users found in new states. Users whose neutral state is stored go into a set; the
 * others are handed to the neutral state thread. Then, for every new state of a user in the set,
 * it loads the face points, classifies them with the neural network, libSVM and the neutral state
 * method, and saves each result and a combination of all three. It ends by storing the highest id
 * seen, so the next call or the next start continues after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using spustac.Combination;
using GetEmotion;
using System.Data.SqlClient;
using spustac.Dynamics;
using System.Threading;
using NeuralNet;
using SVMdll;

namespace spustac
{
    class Starter
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Starter));

        /// <summary>
        /// Queries take only camera state ids above this value. The constructor overwrites the
        /// initial 0 with the stored id, which is -1 when no status row exists, so the first query
        /// then takes every row.
        /// </summary>
        private int lastProcessedCameraState = 0;
        private Thread neutralStateThread;
        private Thread dynamicsThread;
        
        /// <summary>
        /// One handler, and so one connection, serves every database call made from this class.
        /// </summary>
        private StarterDatabaseHandler startDbHandler = new StarterDatabaseHandler();
        /// <summary>
        /// The same instance runs startNeutralStateCalculation on neutralStateThread and receives
        /// users through addNewUserToList from calculateNewCameraStates, so two threads touch it.
        /// </summary>
        private NeutralStateHandler neutralStateCalculator = new NeutralStateHandler();
        private DynamicsThread sequencesProcessor = new DynamicsThread();
        /// <summary>
        /// Rebuilt on each calculateNewCameraStates call; only camera states of users in this set
        /// are classified.
        /// </summary>
        private HashSet<int> usersWithNeutralState = new HashSet<int>();
        /// <summary>
        /// Both lists hold the results of the latest queries and are replaced on each call.
        /// </summary>
        private List<CameraState> newCameraStates;
        private List<NewUser> newUsers;

        private INeuralNetwork neuralNetwork = new NeuralNetwork();
        private IEmotionsCalculator emoFromNeutral = new EmotionsCalculator();
        private Combine combination = new Combine();

        /// <summary>
        /// The field initializers have already opened a database connection. If reading the last id
        /// throws, the constructor stops before any thread is created or started.
        /// </summary>
        public Starter()
        {
            logger.Info("Starting Starter...");
            //get lastProcessedCameraStateId
            logger.Info("Going to get lastProcessedCameraStateId from database...");
            lastProcessedCameraState = startDbHandler.getLastProcessedCameraState();
            logger.Info("LastCameraStateId retrieved successfully, last processed: " + lastProcessedCameraState);
            //create two threads for calculating emotions and calculating neutral face and emotional sequences
            logger.Debug("Going to create neutral state calculation thread");
            neutralStateThread = new Thread(new ThreadStart(neutralStateCalculator.startNeutralStateCalculation));
            logger.Debug("Neutral state calculation thread created successfully");
            logger.Debug("Going to create emotion sequences processor thread");
            dynamicsThread = new Thread(new ThreadStart(sequencesProcessor.startSequenceProcessing));
            // Background threads end with the process, since stopStarter's Abort is not supported.
            neutralStateThread.IsBackground = true;
            dynamicsThread.IsBackground = true;
            logger.Debug("Emotion sequences processor thread created successfully");

            logger.Info("Going to start neutral state calculation thread");
            neutralStateThread.Start();
            logger.Info("Neutral state calculation thread started successfully");
            logger.Info("Going to start emotion sequences processor thread");
            dynamicsThread.Start();
            logger.Info("Emotion sequences processor thread started successfully");
        }

        /// <summary>
        /// Stops the threads one after the other. An exception from the first thread's Abort or
        /// Join skips the second thread entirely and is only logged, not rethrown.
        /// </summary>
        public void stopStarter()
        {
            try
            {
                logger.Info("Going to cancel neutral state calculation and dynamics threads");
                neutralStateThread.Abort();
                neutralStateThread.Join();
                dynamicsThread.Abort();
                dynamicsThread.Join();
                logger.Info("Neutral state calculation and dynamics threads stopped successfully");
            }catch(Exception e){
                logger.Error("Error during stopping threads", e);
            }
        }

        public void calculateNewCameraStates()
        {
            logger.Info("Starting emotions calculation for new CameraStates, last processed cameraState was: " + lastProcessedCameraState);
            
            logger.Debug("Clear list of users with neutral state");
            // Clearing first keeps users from an earlier call out of the set, so a user counts
            // only if this call's query returned them and their neutral row exists.
            clearUsersWithNeutralState();
            
            // Both queries filter on ids above the same bound. Each user also carries the
            // timestamp of their earliest new state, which the neutral state thread receives.
            newUsers = startDbHandler.getListOfUsers(lastProcessedCameraState);
            newCameraStates = startDbHandler.getListOfUnprocessedCameraStates(lastProcessedCameraState);

            // This loop must finish before the camera state loop, because that loop reads the set
            // it fills.
            foreach (NewUser user in newUsers)
            {
                logger.Info("Processing user with userId: " + user.userId);
                // A user without a stored neutral state goes to the neutral state thread, and
                // their camera states in this batch are not classified.
                if (startDbHandler.hasUserAlreadyNeutralState(user.userId))
                {
                    logger.Debug("Adding user with userId: " + user.userId + " to users with neutral state");
                    usersWithNeutralState.Add(user.userId);
                }
                else
                {
                    logger.Debug("Starting neutral state calculation for user with userId: " + user.userId);
                    neutralStateCalculator.addNewUserToList(user);
                }
            }

            double[] svmEmotions;
            double[] neuralEmotions;
            double[] neutralEmotions;
            // Iterates in id order; the id is advanced for every state, including skipped ones,
            // so the stored value is the highest id seen.
            foreach (CameraState camState in newCameraStates)
            {
                if (usersWithNeutralState.Contains(camState.userId))
                {
                    // Exceptions from loading face points are not caught here, so the call ends
                    // before the id is written to the database. The field then still holds the
                    // previous state's id, so the next call starts again from the failing state.
                    List<FacePoint> facePoints = startDbHandler.getFacePointsForCameraState(camState.cameraStateId);
                    // The three methods run independently: each logs its own failure and returns
                    // null, and the others still run.
                    neuralEmotions = calculateUsingNeuralNetwork(camState, facePoints);
                    svmEmotions = calculateUsingLibSVM(camState, facePoints);
                    neutralEmotions = calculateUsingNeutralState(camState, facePoints);
                    combineResults(camState, neutralEmotions, svmEmotions, neuralEmotions);
                }
                lastProcessedCameraState = camState.cameraStateId;
            }
            // Written even when no state was new; in that case the unchanged id is written again.
            startDbHandler.insertOrUpdateLastProcessedCameraState(lastProcessedCameraState);
        }

        /// <summary>
        /// Returns null when converting, classifying or saving fails; a failed save also discards
        /// probabilities already computed.
        /// </summary>
        private double[] calculateUsingNeuralNetwork(CameraState camState, List<FacePoint> facePoints)
        {
            // A null result from classifyInputData makes the debug line throw
            // NullReferenceException, which is caught, so null is returned and nothing is saved.
            double[] emotionProbabilities = null;
            logger.Debug("Calcualting emotions using neural network for cameraStateId: " + camState.cameraStateId);
            try
            {
                double[] input = DataConvertor.convertDbDataForNeuralNetwork(facePoints);
                emotionProbabilities = neuralNetwork.classifyInputData(input);
                logger.Debug("Neural network method emotions: "+convertDoubleArrayToString(emotionProbabilities));
                logger.Debug("Going to insert emotions from Neural network");
                startDbHandler.saveEmotionsForCameraState(camState, emotionProbabilities, StarterDatabaseHandler.NEURAL_NETWORK); 
                logger.Debug("Insert of emotions from neural network successful");
            }
            catch(Exception e){
                logger.Error("Calculation of emotions using neural network failed!", e);
            }
            return emotionProbabilities;
        }

        /// <summary>
        /// Follows the neural network method, but libSVM takes the face points as one string. If
        /// only the save fails, the probabilities are already assigned and are still returned.
        /// </summary>
        private double[] calculateUsingLibSVM(CameraState camState, List<FacePoint> facePoints)
        {
            double[] emotionProbabilities = null;
            logger.Debug("Calcualting emotions using libSVM for cameraStateId: " + camState.cameraStateId);
            try
            {
                string input = DataConvertor.convertDbDataForLibSVM(facePoints);
                emotionProbabilities = ProbabilityPredictor.getProbability(input);
                logger.Debug("LibSVM method emotions: " + convertDoubleArrayToString(emotionProbabilities));
                logger.Debug("Going to insert emotions from libSVM");
                startDbHandler.saveEmotionsForCameraState(camState, emotionProbabilities, StarterDatabaseHandler.LIB_SVM);
                logger.Debug("Insert of emotions from libSVM successful");
            }
            catch (Exception e)
            {
                logger.Error("Calculation of emotions using libSVM failed!", e);
            }
            return emotionProbabilities;
        }

        /// <summary>
        /// Compares the current points with the user's stored neutral face. The result is saved by
        /// saveEmotionsFromNeutralStateMethod, whose column order differs from the other two
        /// methods.
        /// </summary>
        private double[] calculateUsingNeutralState(CameraState camState, List<FacePoint> facePoints)
        {
            double[] toReturn = null;
            logger.Debug("Calcualting emotions using neutral state for cameraStateId: " + camState.cameraStateId);
            try
            {
                ActualStatePoints actual = DataConvertor.convertDbDataForNeutralStateMethod(facePoints);
                // The user passed the neutral state check in calculateNewCameraStates, so the row
                // existed when that check ran.
                NeutralUserState neu = startDbHandler.getNeutralStateForUser(camState.userId);
                toReturn = emoFromNeutral.getEmotionsFromNeutralState(neu, actual);
                logger.Debug("Neutral state method emotions: " + convertDoubleArrayToString(toReturn));
                logger.Debug("Going to insert emotions from neutral state method");
                startDbHandler.saveEmotionsFromNeutralStateMethod(camState, toReturn);
                logger.Debug("Insert of emotions from neutral state method successful");
            }
            catch(Exception e){
                logger.Error("Calculation of emotions using neutral state failed!", e);
            }
            return toReturn;
        }

        /// <summary>
        /// Any of the three arrays may be null here. A null combination is not saved, and failures
        /// in combining or saving are only logged.
        /// </summary>
        private void combineResults(CameraState camState, double[] neutralEmotions, double[] svmEmotions, double[] neuralEmotions)
        {
            CombinedEmotion combinedEmotion = null;
            logger.Debug("Combining emotions for cameraStateId: " + camState.cameraStateId);
            try
            {
                combinedEmotion = combination.combineEmotions(neutralEmotions, svmEmotions, neuralEmotions);
                if (combinedEmotion != null)
                {
                    logger.Debug("Emotions combination successful, inserting into database");
                    // The handler closes its shared connection after this insert, and its next
                    // call reopens it.
                    startDbHandler.insertCombinedEmotion(combinedEmotion, camState.cameraStateId);
                    logger.Debug("Emotions combination database insert successful");
                }
            }catch(Exception e){
                logger.Error("Combination of emotions failed!", e);
            }
        }

        /// <summary>
        /// Joins the values with commas and then cuts the trailing comma; for example {0.25, 0.5}
        /// becomes "0.25," and then "0.25,0.5". A null array throws NullReferenceException, and an
        /// empty one makes Substring(0, -1) throw ArgumentOutOfRangeException. Inside the calculate
        /// methods either exception is caught and logged.
        /// </summary>
        private String convertDoubleArrayToString(double[] array)
        {
            String toReturn = "";
            for (int i = 0; i < array.Length; i++)
            {
                toReturn += array[i] + ",";
            }
            toReturn = toReturn.Substring(0, toReturn.Length - 1);
            return toReturn;
        }

        private void clearUsersWithNeutralState()
        {
            // The set is created with the object, so this check matters only if the field is later
            // set to null; the set is emptied in place rather than replaced.
            if (usersWithNeutralState != null)
            {
                usersWithNeutralState.Clear();
            }
        }
    }
}
