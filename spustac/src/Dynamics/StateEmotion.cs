using System;

namespace spustac.Dynamics
{
    /// <summary>
    /// Emotion scores of a state, with user_id of user, who the state belongs to
    /// </summary>    
    public class StateEmotion
    {
        /// <summary>
        /// Set from the user being read, not from the row.
        /// </summary>
        public Int32 user_id = 0;
        public double happinessScore = 0.0;
        public double sadnessScore = 0.0;
        public double surpriseScore = 0.0;
        public double fearScore = 0.0;
        public double disgustScore = 0.0;
        public double angerScore = 0.0;
        public double exhaustionScore = 0.0;   
        /// <summary>
        /// Counts states summed into a window average; unused for single states.
        /// </summary>
        public Int32 totalStateCount = 0;
    }
}
