/*
 * Describes one dominant-emotion run: its label, its start and end times, and the averaged scores
 * it was chosen from.
 */
using System;
using System.Linq;

namespace spustac.Dynamics
{
    class EmotionSequence
    {
        public String dominantEmotion = "none";
        public DateTime from;
        public DateTime to;
        public StateEmotion averageForSequence;

        public EmotionSequence() { }

        
    }
}
