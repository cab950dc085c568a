/*
 * Tracks timed activities by integer id and reports them through two static events. Start and
 * Status register an ActivityItem under a lock and raise OnActivityStart; Completed, reached
 * through Done or Cancelled, stops the item and raises OnActivityDone. Times given to listeners
 * are millisecond offsets from when the monitor's static fields were initialised, while elapsed
 * times are plain durations.
 */
using System;
using System.Collections.Generic;

namespace iXProcess.Utils
{
    /// <summary>
    /// Holds one activity's wall-clock start and stop in Unix milliseconds; ElapsedMs stays 0 until
    /// Stop is called.
    /// </summary>
    class ActivityItem
    {
        public ActivityItem(int id, string message, long start)
        {
            Id = id;
            Message = message;
            ElapsedMs = 0;
            StartMs = start;
            StopMs = 0;
        }

        public void Stop(long stop)
        {
            StopMs = stop;
            // Example: started at 1000 and stopped at 1250 gives 250, which FormattedMessage shows
            // as "<message> took 250 ms".
            ElapsedMs = StopMs - StartMs;
        }

        public string Message { get; }
        public int Id { get; }
        public long ElapsedMs { get; private set; }
        public long StartMs { get; private set; }
        public long StopMs { get; private set; }
        public string FormattedMessage => $"{Message} took {ElapsedMs} ms";
    }

    static class ActivityMonitor
    {
        private static long _referenceTimeMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        public static event Action<int, long, bool, string> OnActivityStart;
        public static event Action<int, long, string, long> OnActivityDone;
        
        private static int _id = 1;

        private static Dictionary<int, ActivityItem> MessageList = new Dictionary<int, ActivityItem>();

        public static int Start(string message)
        {
            int myId;

            var nowMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            lock (MessageList)
            {
                // Ids start at 1 and are handed out under the same lock as the dictionary, so
                // concurrent callers never receive the same id.
                myId = _id++;
                ActivityItem item = new ActivityItem(myId, message, nowMs);
                MessageList.Add(myId, item);
            }

            // Listeners are called outside the lock; the flag is false for a timed activity and
            // true for a status entry.
            OnActivityStart?.Invoke(myId, nowMs - _referenceTimeMs, false, message);

            return myId;
        }

        public static int Status(string message)
        {
            int myId;

            var nowMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            lock (MessageList)
            {
                myId = _id++;
                ActivityItem item = new ActivityItem(myId, message, nowMs);
                // A status entry is stopped at its start time, so its elapsed time is 0.
                item.Stop(nowMs);
                MessageList.Add(myId, item);
            }

            OnActivityStart?.Invoke(myId, nowMs - _referenceTimeMs, true, message);

            return myId;
        }

        public static void Cancelled(int id)
        {
            Completed(id, "cancelled");
        }

        public static void Done(int id)
        {
            Completed(id);
        }

        /// <summary>
        /// An unknown id raises nothing. A known id stays in the dictionary, so completing it again
        /// restamps the stop time and raises the event again. With a status message the text is the
        /// message plus that status, e.g. "Scan cancelled"; otherwise it is the "took N ms" form.
        /// </summary>
        public static void Completed(int id, string statusMessage = null)
        {
            string msg = null;
            long itemStart = 0;
            long itemElapsedMs = 0;

            lock (MessageList)
            {
                if (MessageList.ContainsKey(id))
                {
                    var now = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                    MessageList[id].Stop(now);
                    if (statusMessage != null)
                    {
                        msg = MessageList[id].Message + " " + statusMessage;
                    }
                    else
                    {
                        msg = MessageList[id].FormattedMessage;
                    }

                    itemElapsedMs = MessageList[id].ElapsedMs;
                    itemStart = MessageList[id].StartMs;
                }
            }

            if (msg != null)
            {
                OnActivityDone?.Invoke(id, itemStart - _referenceTimeMs, msg, itemElapsedMs);
            }
        }

        /// <summary>
        /// Returns a new list that holds the same item objects, so later Stop calls on them show
        /// through.
        /// </summary>
        public static List<ActivityItem> GetAllMessages()
        { 
            var result = new List<ActivityItem>();

            lock (MessageList)
            {
                foreach (var key in MessageList)
                {
                    result.Add(key.Value);
                }
            }

            return result;
        }

    }
}
