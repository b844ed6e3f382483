using System;
using System.Collections.Generic;

namespace spustac.Dynamics
{
    /// <summary>
    /// Turns a user's time-ordered emotion states into sequences of dominant emotion.
    /// Splits a time-ordered series of emotions into periods and returns a dominant emotion for
    /// each period.
    /// </summary>
    interface IEmotionProcessor
    {
        List<EmotionSequence> countDominantEmotionForPeriods(SortedList<DateTime, StateEmotion> series, int period);
    }
}
