/*
 * Holds one activity entry: its text, a numeric id, a start time and duration in milliseconds, and
 * whether it has completed.
 */
using System;
using System.Dynamic;

#nullable enable

namespace iXProcess.EventGroups
{
    public class ActivityMessage
    {
        /// <summary>
        /// The parameterless form leaves IsComplete false, but the other constructor makes a
        /// message complete unless told otherwise.
        /// </summary>
        public ActivityMessage()
        {
            Id = 0; MessageText = "";
        }

        public ActivityMessage(int id, long startMs, string message, bool isComplete = true,
            long duration = 0)
        {
            Id = id;
            MessageText = message;
            IsComplete = isComplete;
            DurationMs = duration;
            StartMs = startMs; 
        }


        public string MessageText { get; set; }
        public Int32 Id { get; set; }
        public bool IsComplete { get; set; }
        public Int64 StartMs { get; set; }
        public Int64 DurationMs { get; set; }
    }
}
