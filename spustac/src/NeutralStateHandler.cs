/*
 * Queues users who need a neutral-face baseline and checks each of them every THREAD_SLEEP ms. A
 * user whose first state is 10 minutes old or more is dropped. A user for whom
 * dbHandler.hasUserEnoughPoints returns true gets a baseline built from seven landmark distances,
 * stored as trimmed means, and then leaves the queue. usersToCalculate and usersToCalculateIds are
 * only touched under lockObj. Each pass iterates a copy, so removals made during the pass don't
 * disturb the loop.
 */
using SVM;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using log4net;

namespace spustac
{
	class NeutralStateHandler
	{	         
		static readonly ILog logger = LogManager.GetLogger(typeof(NeutralStateHandler));
        private DateTime lastRun;
        private readonly object lockObj = new object();
        /// <summary>
        /// The default of 90 is replaced in the constructor by the configured count. The trimmed
        /// mean below needs more than 20 points.
        /// </summary>
        public int STATES_NEEDED = 90; 
        public int THREAD_SLEEP = 10000; // 10 s
        /// <summary>
        /// The id set mirrors the list, so addNewUserToList rejects a second NewUser with an id
        /// that is already queued, even if it is a different object.
        /// </summary>
        List<NewUser> usersToCalculate = new List<NewUser>();
        HashSet<int> usersToCalculateIds = new HashSet<int>();
        DatabaseHandler dbHandler = new DatabaseHandler();

        public NeutralStateHandler()  
        {
            STATES_NEEDED = Configuration.getCameraStatesCountForNeutralState();
            THREAD_SLEEP = Configuration.getNeutralStateInterval();
        }

        public void addNewUserToList(NewUser user)
        {            
            lock (lockObj)
            {
                if (!usersToCalculateIds.Contains(user.userId))
                {
                    usersToCalculate.Add(user);
                    usersToCalculateIds.Add(user.userId);
                    logger.Debug("New user added for neutral state calculation with Id: " + user.userId);
                }
            }
        }

        public void startNeutralStateCalculation()
        {
            while (true)
            {
                checkAllUsers();
                lastRun = DateTime.Now;
                Thread.Sleep(THREAD_SLEEP);
            }

        }

        private void checkAllUsers()
        {
            logger.Debug("Checking all users for neutral state calculation");
            try
            {
                // all users, which are calculated to neutral state will be checked in this run, so neutral state for all of them will be testing
                List<NewUser> users;
                lock (lockObj)
                {
                    // Copies the list under the lock, then loops without holding it, so
                    // addNewUserToList isn't blocked while database calls run.
                    users = usersToCalculate.ToList();
                }
                foreach (NewUser user in users)
                {
                    // A user dropped here is still checked below in this same pass, because the
                    // loop runs over the copy.
                    validateUser(user);
                    
                    logger.Debug("Checking user with userId: " + user.userId);
                    if (dbHandler.hasUserEnoughPoints(user, STATES_NEEDED))
                    {
                        logger.Debug("User with Id " + user.userId + " has enough points. Calculating neutral state ...");
                        calculateNeutralStateForUser(user);
                    }
                }

            }
            catch (Exception ex)
            {
                // One user's exception ends the whole pass, so users later in the copy wait for
                // the next run.
                logger.Error("Exception when checking user", ex);                
            }
        }

        private void validateUser(NewUser user)
        {
            // user must collect the required number of camera states within 10 minutes from its first state, otherwise it is removed from the calculation
            TimeSpan timeFromFirstState = DateTime.Now.Subtract(user.firstState);
            // For example, a user whose first state came at 12:00 is dropped from 12:10 onward.
            if(timeFromFirstState.TotalMinutes >= 10) 
            {                                                               
                lock (lockObj)
                {
                    // List.Remove matches by reference, which works because the copy holds the
                    // same NewUser objects.
                    usersToCalculate.Remove(user);
                    usersToCalculateIds.Remove(user.userId);
                }
            }
        }
        
        private void calculateNeutralStateForUser(NewUser user)
        {
            List<NeutralStatePoints> userPoints = null;
            try
            {
                logger.Debug("Getting face points from database for user "+ user.userId);
                userPoints = dbHandler.getUserFacePointsForNeutralState(user, STATES_NEEDED);
                logger.Debug("Getting face points from database successful");
                // if count is less than statesCountForNeutralState, just log it and stop
                if (userPoints == null || userPoints.Count < STATES_NEEDED)
                {
                    logger.Debug("Getting face points unsuccessful");
                    // The user stays queued and is tried again on the next pass.
                    return;
                }   

                int [] x_eyesArr = new int[userPoints.Count];
                int [] x_lips_cornersArr = new int[userPoints.Count];
                int [] y_lips_bottom_top = new int[userPoints.Count];
                int[] y_lips_corner_top = new int[userPoints.Count];
                int[] y_lips_corner_bottom = new int[userPoints.Count];
                int[] y_eye_eyebrow = new int[userPoints.Count];
                int[] x_eyebrowsArr = new int[userPoints.Count];
                logger.Debug(">>>>>>>>>>>>>>> Before first FOR cycle");
                for (int i = 0; i < userPoints.Count; i++)
                {
                    // Each measure is an integer coordinate difference. Midpoints use integer
                    // division, so lip-corner y values 5 and 8 average to 6.
                    x_eyesArr[i] = userPoints[i].Point_26.x - userPoints[i].Point_23.x;                              
                    x_lips_cornersArr[i] = userPoints[i].Point_4.x - userPoints[i].Point_3.x;
                    y_lips_bottom_top[i] = userPoints[i].Point_55.y - userPoints[i].Point_54.y;                    
                    y_lips_corner_top[i] = (userPoints[i].Point_4.y + userPoints[i].Point_3.y) / 2 - userPoints[i].Point_54.y;              
                    y_lips_corner_bottom[i] = userPoints[i].Point_55.y - (userPoints[i].Point_4.y + userPoints[i].Point_3.y) / 2;                   
                    y_eye_eyebrow[i] = (userPoints[i].Point_24.y + userPoints[i].Point_25.y) / 2 - (userPoints[i].Point_19.y + userPoints[i].Point_20.y) / 2;
                    x_eyebrowsArr[i] = userPoints[i].Point_14.x - userPoints[i].Point_13.x;
                }
                logger.Debug(">>>>>>>>>>>>>>> After first FOR cycle");
                logger.Debug(">>>>>>>>>>>>>>> Before sorting");
                // Each array is sorted on its own, so trimming drops extreme values per measure
                // rather than whole states.
                Array.Sort(x_eyesArr);
                Array.Sort(x_lips_cornersArr);
                Array.Sort(y_lips_bottom_top);
                Array.Sort(y_lips_corner_top);
                Array.Sort(y_lips_corner_bottom);
                Array.Sort(y_eye_eyebrow);
                Array.Sort(x_eyebrowsArr);
                logger.Debug(">>>>>>>>>>>>>>> After sorting");

                int trimmedCount = 20; // number of extreme values left out of the average, half of them from each end of the sorted array
                double x_eyes = 0; // w1
                double x_lips_corners = 0; // w2
                double y_lips_bottom_top_final = 0; // W3
                double y_lips_corner_top_final = 0; // w4
                double y_lips_corner_bottom_final = 0; //W5
                double y_eye_eyebrow_final = 0; //w7
                double x_eyebrows = 0; //w6
                logger.Debug(">>>>>>>>>>>>>>>>> Before second FOR cycle");
                // Skips 10 values at each end. With 90 points, indices 10 through 79 are summed,
                // which is 70 values and matches the divisor 90 - 20 below. More than 20 points
                // are needed for the range to hold any values.
                for (int i = trimmedCount / 2; i < userPoints.Count - (trimmedCount / 2); i++)
                {                    
                    x_eyebrows += x_eyebrowsArr[i];
                    x_eyes += x_eyesArr[i];
                    x_lips_corners += x_lips_cornersArr[i];                    
                    y_lips_corner_top_final += y_lips_corner_top[i];
                    y_lips_bottom_top_final += y_lips_bottom_top[i];
                    y_lips_corner_bottom_final += y_lips_corner_bottom[i];
                    y_eye_eyebrow_final += y_eye_eyebrow[i];
                }
                logger.Debug(">>>>>>>>>>>>>>>> After second FOR cycle");
                x_eyes /= userPoints.Count - trimmedCount;               
                x_lips_corners /= userPoints.Count - trimmedCount;                               
                y_lips_corner_top_final /= userPoints.Count - trimmedCount;
                y_lips_bottom_top_final /= userPoints.Count - trimmedCount;
                y_lips_corner_bottom_final /= userPoints.Count - trimmedCount;
                y_eye_eyebrow_final /= userPoints.Count - trimmedCount;
                x_eyebrows /= userPoints.Count - trimmedCount;

                NeutralState state = new NeutralState();
                state.x_eyebrows = x_eyebrows;
                state.x_eyes = x_eyes;
                state.x_lips_corners = x_lips_corners;
                state.y_eye_eyebrow = y_eye_eyebrow_final;
                state.y_lips_bottom_top = y_lips_bottom_top_final;
                state.y_lips_corner_bottom = y_lips_corner_bottom_final;
                state.y_lips_corner_top = y_lips_corner_top_final;

               
                logger.Debug("Inserting neutral state for user " + user.userId + " into database");
                // The user is removed only after the insert returns. If the insert throws, the
                // user stays queued and the exception reaches checkAllUsers.
                dbHandler.insertNeutralStateForUser(user, state);
                logger.Debug("Inserting of neutral state successful");
                logger.Debug("Removing user with userId " + user.userId + " from list");
                lock (lockObj)
                {
                    usersToCalculate.Remove(user);
                    usersToCalculateIds.Remove(user.userId);                   
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }
	}
}
