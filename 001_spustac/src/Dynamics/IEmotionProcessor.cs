using System;
using System.Collections.Generic;

namespace spustac.Dynamics
{
    /// <summary>
    /// Turns a user's time-ordered emotion states into sequences of dominant emotion.
    /// </summary>
    interface IEmotionProcessor
    {
        List<EmotionSequence> countDominantEmotionForPeriods(SortedList<DateTime, StateEmotion> series, int period);      
    }
}
