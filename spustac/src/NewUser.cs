/*
 * Identifies a queued user and the time of their first camera state.
 */
using System;

namespace spustac
{
    class NewUser
    {
        public int userId;
        public DateTime firstState;
    }
}
