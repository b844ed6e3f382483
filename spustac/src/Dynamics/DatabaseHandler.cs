/*
 * Reads and writes the emotion-dynamics tables over one SqlConnection, which the constructor opens
 * and every method shares. A processing run calls these methods in order.
 * retrieveLastProcessedCombinedEmotion returns the stored marker. getLastProcessedCombinedEmotion
 * picks the newest CombinedEmotions Id at or above it. getAllUsers and getCombinedEmotionsForUser
 * read each user's new emotions, writeEmotionSequence stores the sequences built from them, and
 * insertOrUpdateLastProcessedCombinedEmotion saves the new marker. Each read closes its reader in
 * finally, so an open reader never blocks the next command on the shared connection. Every catch
 * rethrows, so failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using log4net;
namespace spustac.Dynamics
{
    class DatabaseHandler
    {
        /// <summary>
        /// Property name and table of the marker row. The queries below write both as literals, so
        /// renaming either means changing those strings too.
        /// </summary>
        public const string LAST_PROCESSED_PROPERTY = "DYNAMICS_LAST_PROCESSED";
        public const string APP_STATUS = "StarterAppStatus";       
        private static readonly ILog logger = LogManager.GetLogger("Database");
        /// <summary>
        /// Opened once in the constructor and reused by every command. ensureDbConnectionIsOk
        /// reopens it before each command when its state is no longer Open.
        /// </summary>
        private SqlConnection conn;
        private string connectionString;
        
        /// <summary>
        /// The connection opens here, so if the database can't be reached, constructing a handler
        /// fails with the SqlConnection exception.
        /// </summary>
        public DatabaseHandler()
        {
            this.connectionString = Configuration.getConnectionString();
            this.conn = new SqlConnection(connectionString);
            conn.Open();
        }      
        

        // Method, which selects distinct userIds from table of combined emotions joined with table of camera states and users
        // Only ids which have id in combined emotion higher then lastProcessed are returned
        public List<int> getAllUsers(int lastProcessed)
        {
            List<int> users = new List<int>();
            SqlDataReader usersReader = null;
            SqlCommand selectComm = null;
            try
            {
                ensureDbConnectionIsOk(this.conn);          
                // DISTINCT gives each user once. Only the lower bound on the emotion Id applies,
                // so a user whose only new rows arrived after processedUpTo was taken still
                // appears and later gets an empty series.
                string comm = "SELECT DISTINCT u.Id FROM TaldeRa_UserActivity.dbo.CombinedEmotions e INNER JOIN TaldeRa_UserActivity.dbo.CameraStates c ON e.CameraState_Id = c.Id JOIN TaldeRa_UserActivity.dbo.Users u ON c.User_Id = u.Id WHERE e.Id > @lastProcessed";
                selectComm = new SqlCommand(comm, this.conn);
                selectComm.Parameters.Add("@lastProcessed", System.Data.SqlDbType.Int).Value = lastProcessed;
                usersReader = selectComm.ExecuteReader();
                while (usersReader.Read())
                {
                    users.Add(Convert.ToInt32(usersReader["Id"]));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (usersReader != null)
                {
                    usersReader.Close();
                }
            }
            return users;
        }

        // Method, which takes all combined emotions for given user, which are after lastProcessed emotion Id
        // and not after processedUpTo
        // Method then returns sorted list where key is time when emotion was processed and value is StateEmotion with all 7 emotions
        public SortedList<DateTime, StateEmotion> getCombinedEmotionsForUser(int user, int lastProcessed, int processedUpTo)
        {
            SortedList<DateTime, StateEmotion> emotions = new SortedList<DateTime, StateEmotion>();
            SqlDataReader emoReader = null;
            SqlCommand emoSelect = null;
            try
            {
                ensureDbConnectionIsOk(this.conn);

                // Reads Ids in the range (lastProcessed, processedUpTo]. For example,
                // lastProcessed 100 and processedUpTo 150 read Ids 101 through 150. The time key
                // comes from the camera state's stateTimestamp, not from the emotion row.
                string comm = "SELECT e.*, c.User_Id, c.stateTimestamp FROM [TaldeRa_UserActivity].[dbo].[CombinedEmotions] e"
                + " INNER JOIN [TaldeRa_UserActivity].[dbo].[CameraStates] c ON e.CameraState_Id = c.Id" +
                " WHERE e.Id > @lastProcessed AND e.Id <= @processedUpTo AND c.User_Id = @User_Id";
                emoSelect = new SqlCommand(comm, conn);
                emoSelect.Parameters.Add("@lastProcessed", System.Data.SqlDbType.Int).Value = lastProcessed;
                emoSelect.Parameters.Add("@processedUpTo", System.Data.SqlDbType.Int).Value = processedUpTo;
                emoSelect.Parameters.Add("@User_Id", System.Data.SqlDbType.Int).Value = user;
                emoReader = emoSelect.ExecuteReader();
                logger.Debug("command: " + emoSelect.CommandText);
                logger.Debug("emoReader.HasRows " + emoReader.HasRows);
                while (emoReader.Read())
                {
                    // Holds up to three labels per row. A label of "-" marks an empty slot, and a
                    // repeated label keeps the first slot's probability.
                    Dictionary<string, double> combinedEmotions = new Dictionary<string, double>();
                    // StateEmotion updates emotions temporarily for all users, but has userId for storing it in database    
                    StateEmotion actualState = new StateEmotion();
                    DateTime time = Convert.ToDateTime(emoReader["stateTimestamp"]);
                    actualState.user_id = user;
                    string first = Convert.ToString(emoReader["first_emotion"]);
                    string second = Convert.ToString(emoReader["second_emotion"]);
                    string third = Convert.ToString(emoReader["third_emotion"]);
                    if (!combinedEmotions.ContainsKey(first) && !first.Equals("-"))
                    {
                        combinedEmotions.Add(first, Convert.ToDouble(emoReader["first_probability"]));
                    }
                    if (!combinedEmotions.ContainsKey(second) && !second.Equals("-"))
                    {
                        combinedEmotions.Add(second, Convert.ToDouble(emoReader["second_probability"]));
                    }
                    if (!combinedEmotions.ContainsKey(third) && !third.Equals("-"))
                    {
                        combinedEmotions.Add(third, Convert.ToDouble(emoReader["third_probability"]));
                    }                   
                    foreach (KeyValuePair<string, double> pair in combinedEmotions)
                    {
                        // Labels other than the seven known names fall to default and are dropped.
                        // Any score not named in this row stays 0.
                        switch (pair.Key)
                        {
                            case "anger":
                                actualState.angerScore = pair.Value;
                                break;
                            case "disgust":
                                actualState.disgustScore = pair.Value;
                                break;
                            case "exhaustion":
                                actualState.exhaustionScore = pair.Value;
                                break;
                            case "fear":
                                actualState.fearScore = pair.Value;
                                break;
                            case "happiness":
                                actualState.happinessScore = pair.Value;
                                break;
                            case "sadness":
                                actualState.sadnessScore = pair.Value;
                                break;
                            case "surprise":
                                // Each label is added at most once per row and actualState is new,
                                // so += gives the same value as assignment here.
                                actualState.surpriseScore += pair.Value;
                                break;
                            default:
                                break;
                        }
                    }
                    // When two rows share a camera timestamp, only the first row read is kept.
                    // SortedList.Add would throw on the duplicate key.
                    if (!emotions.ContainsKey(time)) {
                        emotions.Add(time, actualState);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("ERROR" + user + " " + ex);
                throw ex;                
            }
            finally {
                if (emoReader != null)
                {
                    emoReader.Close();
                }
            }
            return emotions;
        }


        // Method, which writes emotion sequences for user to database. 
        public void writeEmotionSequence(int user, List<EmotionSequence> emotionSequences)
        {
            // A user with no stored sequence comes back as key 0 with dominantEmotion "first",
            // which skips the update branch. Its reader is closed before any command below runs.
            KeyValuePair<int, EmotionSequence> lastEmotion = getLastEmotionForUser(user);
            string lastDominantEmotion = lastEmotion.Value.dominantEmotion;
            SqlCommand emotionInsertOrUpdate = null;
            logger.Debug(">>>>>>>>>>>>IN writeEmotionSequence(user, lastEmotion): " + user + ", " + lastDominantEmotion);
            try
            {          
                ensureDbConnectionIsOk(this.conn);
                // not inserting first sequence && first emotion in db is not new emotion
                if (!lastDominantEmotion.Equals("first"))
                {
                    // Needs at least one sequence, since index 0 is read. The new first sequence
                    // continues the stored one when the emotion matches and it starts no more than
                    // 20 s after the stored end. For example, stored happiness ending 10:00:00
                    // merges with new happiness starting 10:00:15, but not with one starting
                    // 10:00:25.
                    if (lastDominantEmotion.Equals(emotionSequences[0].dominantEmotion) && lastEmotion.Value.to.AddSeconds(20).CompareTo(emotionSequences[0].from) >= 0)
                    {     
                        logger.Debug("updating sequence - connecting two sequences");               
                        // The stored row takes the new sequence's end and is marked finished. That
                        // sequence is then removed from the caller's list so it isn't inserted
                        // again.
                        String commandText = "UPDATE [TaldeRa_UserActivity].[dbo].[EmotionSequence] SET [end]=@end, finished=1 WHERE [Id]=@Sequence_Id";
                        emotionInsertOrUpdate = new SqlCommand(commandText, this.conn);
                        emotionInsertOrUpdate.Parameters.Add("@end", System.Data.SqlDbType.DateTime).Value = emotionSequences[0].to;
                        emotionInsertOrUpdate.Parameters.Add("@Sequence_Id", System.Data.SqlDbType.Int).Value = lastEmotion.Key;
                        emotionInsertOrUpdate.ExecuteNonQuery();
                        emotionSequences.Remove(emotionSequences[0]);
                    }
                    else
                    {
                        logger.Debug("updating sequence - finishing sequence");
                        // Otherwise the stored row is only closed as finished, and every new
                        // sequence is inserted after it.
                        String commandText = "UPDATE [TaldeRa_UserActivity].[dbo].[EmotionSequence] SET finished=1 WHERE Id=@Sequence_Id";
                        emotionInsertOrUpdate = new SqlCommand(commandText, this.conn);
                        emotionInsertOrUpdate.Parameters.Add("@Sequence_Id", System.Data.SqlDbType.Int).Value = lastEmotion.Key;
                        emotionInsertOrUpdate.ExecuteNonQuery();
                    }                   
                }
                logger.Debug("inserting sequences");
                // If the merge removed the only sequence, the list is now empty and nothing is
                // inserted.
                for (int i = 0; i < emotionSequences.Count; i++)
                {
                    String commandText = "INSERT INTO [TaldeRa_UserActivity].[dbo].[EmotionSequence] ([emotion], [start], [end], [finished], [User_Id]) VALUES (@emotion, @start, @end, @finished, @User_Id)";
                    emotionInsertOrUpdate = new SqlCommand(commandText, this.conn);

                    emotionInsertOrUpdate.Parameters.Add("@emotion", System.Data.SqlDbType.NVarChar).Value = emotionSequences[i].dominantEmotion;
                    emotionInsertOrUpdate.Parameters.Add("@start", System.Data.SqlDbType.DateTime).Value = emotionSequences[i].from;
                    emotionInsertOrUpdate.Parameters.Add("@end", System.Data.SqlDbType.DateTime).Value = emotionSequences[i].to;
                    // all but last sequence is finished
                    emotionInsertOrUpdate.Parameters.Add("@finished", System.Data.SqlDbType.Bit).Value = ((emotionSequences.Count - 1 == i) ? 0 : 1);
                    emotionInsertOrUpdate.Parameters.Add("@User_Id", System.Data.SqlDbType.Int).Value = user;
                    emotionInsertOrUpdate.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // Method, which takes last combined emotion Id processed in previous run from database,
        // or -1 when no such value is stored
        public int retrieveLastProcessedCombinedEmotion()
        {
            int last = -1;
            SqlDataReader appStatus = null;
            SqlCommand getExistingProperty = null;
            try
            {
                ensureDbConnectionIsOk(this.conn);
                // Only the first matching row is read. With no row, last stays -1, which
                // insertOrUpdateLastProcessedCombinedEmotion takes as the cue to INSERT rather
                // than UPDATE.
                getExistingProperty = new SqlCommand("select * from StarterAppStatus where property='DYNAMICS_LAST_PROCESSED'", this.conn);
                appStatus = getExistingProperty.ExecuteReader();
                if (appStatus.Read())
                {
                    last = Convert.ToInt32(appStatus["property_value"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally {
                if (appStatus != null)
                {
                    appStatus.Close();
                }
            }
            return last;
        }

        /// <summary>
        /// Returns the user's stored sequence with the latest end, keyed by its row Id, so
        /// writeEmotionSequence can decide whether to extend that row or close it.
        /// </summary>
        public KeyValuePair<int, EmotionSequence> getLastEmotionForUser(int user)
        {
            SqlDataReader lastEmotion = null;
            SqlCommand lastEmotionSelect = null;
            KeyValuePair<int, EmotionSequence> result = new KeyValuePair<int, EmotionSequence>();         
            
            try
            {
                ensureDbConnectionIsOk(this.conn);
                lastEmotionSelect = new SqlCommand("SELECT TOP 1 *FROM [TaldeRa_UserActivity].[dbo].[EmotionSequence] WHERE User_Id=@User_Id ORDER BY [end] DESC", this.conn);
                lastEmotionSelect.Parameters.Add("@User_Id", System.Data.SqlDbType.Int).Value = user;
                lastEmotion = lastEmotionSelect.ExecuteReader();
                if (lastEmotion.Read())
                {
                    EmotionSequence emotion = new EmotionSequence();
                    emotion.dominantEmotion = Convert.ToString(lastEmotion["emotion"]);
                    emotion.from = Convert.ToDateTime(lastEmotion["start"]);
                    emotion.to = Convert.ToDateTime(lastEmotion["end"]);
                    result = new KeyValuePair<int, EmotionSequence>(Convert.ToInt32(lastEmotion["Id"]), emotion);
                    logger.Debug(">>>>>>>>>>>>IN getLastEmotionForUser: " + Convert.ToInt32(lastEmotion["Id"]) + ", " + emotion.dominantEmotion);
                }
                else
                {
                    // for new emotion we set value dominantEmotion="first"
                    EmotionSequence emotion = new EmotionSequence();
                    emotion.dominantEmotion = "first";
                    // from and to keep their defaults. writeEmotionSequence reads neither of them,
                    // nor the key, once it sees "first".
                    result = new KeyValuePair<int, EmotionSequence>(0, emotion);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (lastEmotion != null)
                {
                    lastEmotion.Close();
                }
            }
            return result;            
        }

        // Method, which is called after processing all new combined emotions. The return value is Id of the last processed combined emotion in database
        public int getLastProcessedCombinedEmotion(int processedBefore)
        {
            int last = 0;
            SqlDataReader emotionIds = null;
            SqlCommand lastIdSelect = null;
            try
            {
                ensureDbConnectionIsOk(this.conn);
                // Descending Id order makes the first row the largest Id at or above
                // processedBefore. For example, processedBefore 100 with Ids 100 to 150 present
                // gives 150. When nothing newer exists, the result is processedBefore itself. With
                // no row at all, last stays 0.
                lastIdSelect = new SqlCommand("select * from CombinedEmotions where Id >= @processedBefore ORDER BY(Id) DESC", conn);
                lastIdSelect.Parameters.Add("@processedBefore", System.Data.SqlDbType.Int).Value = processedBefore;
                emotionIds = lastIdSelect.ExecuteReader();
                logger.Debug(">>>>>>>>>>>> Before read of processed combined emotions Id");
                if (emotionIds.Read())
                {
                    logger.Debug(">>>>>>>>>>>> Getting last processed combined emotions Id");
                    last = Convert.ToInt32(emotionIds["Id"]);
                    
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally {
                if (emotionIds != null)
                {
                    emotionIds.Close();
                }
            }
            return last;
        }

        // Method, which updates lastProccessed combined emotion Id after processing dynamics
        public void insertOrUpdateLastProcessedCombinedEmotion(int lastProcessed)
        {                    
            SqlCommand lastProcessedInsertOrUpdate = null;
            // Both statements stamp the row with the server's CURRENT_TIMESTAMP.
            string insertQuery = "INSERT INTO StarterAppStatus (property, property_value, timestamp) VALUES ('DYNAMICS_LAST_PROCESSED', @lastProcessed, CURRENT_TIMESTAMP)";
            string updateQuery = "UPDATE StarterAppStatus SET property_value=@lastProcessed, timestamp=CURRENT_TIMESTAMP WHERE property='DYNAMICS_LAST_PROCESSED'";
            try
            {
                ensureDbConnectionIsOk(this.conn);
                // The existing-row lookup runs first and closes its reader before the insert or
                // update runs on the same connection.
                int existingLastProcessed = retrieveLastProcessedCombinedEmotion();
                // A missing row reads as -1, while a stored marker is 0 or an emotion Id.
                if (existingLastProcessed >= 0)
                {
                    lastProcessedInsertOrUpdate = new SqlCommand(updateQuery, this.conn);
                }
                else
                {
                    lastProcessedInsertOrUpdate = new SqlCommand(insertQuery, this.conn);
                }
                lastProcessedInsertOrUpdate.Parameters.Add("@lastProcessed", System.Data.SqlDbType.Int).Value = lastProcessed;
                lastProcessedInsertOrUpdate.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // Helper method for ensuring, that db connection is opened
        private void ensureDbConnectionIsOk(SqlConnection conn)
        {
            try
            {
                if (conn == null)
                {
                    conn = new SqlConnection(this.connectionString);
                }
                // Reopens only when the state is anything other than Open, for example Closed.
                if (conn != null && conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
