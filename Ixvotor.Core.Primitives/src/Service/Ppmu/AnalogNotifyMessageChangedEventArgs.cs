/*
 * Event data for analog notifications, carrying the generator state, the action being performed, a
 * severity level and a message text; every property stays settable after construction.
 */
using System;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    public class AnalogNotifyMessageChangedEventArgs : EventArgs
    {
        // AnalogStatus
        public AnalogState State { get; set; }

        // analog action
        public AnalogAction Action { get; set; }

        // NotifyMessageLevel
        public NotifyMessageLevel Level { get; set; }

        // message
        public string Message { get; set; }

        public AnalogNotifyMessageChangedEventArgs()
        {
        }

        /// <summary>
        /// Copies the four values as given; the message may be null.
        /// </summary>
        public AnalogNotifyMessageChangedEventArgs(AnalogState analogStatus, AnalogAction action, NotifyMessageLevel level, string message) : this()
        {
            State = analogStatus;
            Action = action;
            Level = level;
            Message = message;
        }
    }
}
