/*
 * Event data carrying one InitializationState, set once by the constructor and unchangeable
 * afterwards.
 */
using System;

namespace Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces
{
    public class InitializationStateEventArgs : EventArgs
    {
        public InitializationState CurrentState { get; }

        public InitializationStateEventArgs(InitializationState currentState)
        {
            CurrentState = currentState;
        }
    }
}
