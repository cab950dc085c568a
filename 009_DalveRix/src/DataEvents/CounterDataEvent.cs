using System.Text.Json;
using DalveRix.Logging;

namespace DalveRix.DataEvents
{
    public class CounterDataEvent : DataEventBase
    {
        private int _data;
        private int _defaultValue;

        public CounterDataEvent(string name, int initialValue=0) : base(name)
        {
            _data = initialValue;
            _defaultValue = initialValue;
        }
        public void Increment(int step=1)
        {
            Step(step);
        }
        public void Decrement(int step = 1) 
        { 
            Step(-step);
        }

        public int Data 
        { 
            get
            {
                bool haveLock = false;
                // The value is read under the lock so that reads and writes on other threads do
                // not interleave.
                _lock.Enter(ref haveLock);
                var data = _data;
                _lock.Exit(false);
                return data;
            }
            set 
            {
                bool haveLock = false;
                _lock.Enter(ref haveLock);
                try
                {
                    if (_data != value)
                    {
                        _data = value;
                        // The lock is released before logging and Signal because subscribers may
                        // read Data, and a SpinLock is not reentrant.
                        _lock.Exit(false);
                        haveLock = false;
                        if(EnableNotify)
                            Logger.LogInformation(string.Format("DataEvent: {0}={1}",Name, _data.ToString()));
                        Signal();
                        return;
                    }
                    _lock.Exit(false);
                }
                catch
                {
                    if (haveLock)
                        _lock.Exit(false);
                }
            }
        }

        /// <summary>
        /// Goes through the Data setter, so resetting notifies subscribers only when the value
        /// changes.
        /// </summary>
        public override void SetToDefault() => Data = _defaultValue;

        #region Private
        private void Step(int step)
        {
            bool haveLock = false;
            _lock.Enter(ref haveLock);
            try
            {
                // The step is added without any equality test, so every Increment or Decrement
                // signals, even with a step of 0.
                _data += step;
                _lock.Exit(false);
                haveLock = false;
                if (EnableNotify)
                    Logger.LogInformation(string.Format("DataEvent: {0}={1}", Name, _data.ToString()));
                Signal();
                return;
            }
            catch
            {
                if (haveLock)
                    _lock.Exit(false);
            }
        }

        public override string Serialize()
        {
            try
            {
                return JsonSerializer.Serialize(_data);
            }
            catch
            {
                Logger.LogError("Unable to serialize {0}", typeof(int));
                return "";
            }
        }
        public override void Deserialize(string text)
        {
            try
            {
                int? val = JsonSerializer.Deserialize<int>(text);
                // A successful parse goes through the Data setter, so a loaded value notifies
                // subscribers only when it differs.
                Data = (int)val;
            }
            catch
            {
                Logger.LogError("Unable to deserialize {0} from {1}", typeof(int), text);
            }
        }
        #endregion
    }
}
