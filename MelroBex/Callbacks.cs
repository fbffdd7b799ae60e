/*
 * Holds the result of a host overridable. The host calls a Completed overload, which stores any
 * value, sets Error and then signals. The Addon waits with Wait or checks IsCompleted. Each typed
 * subclass stores its value before signalling, so a waiter that wakes sees it.
 */
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MelroBex
{
    // Answer of an overridable; error 0 = success.
    public abstract class CompletedCallback
    {
        private readonly ManualResetEventSlim iDone = new ManualResetEventSlim();
        /// <summary>
        /// Stays -1 until Completed runs, so a callback that is never completed still reads as a
        /// failure.
        /// </summary>
        public int Error { get; private set; } = -1;
        public bool IsCompleted => iDone.IsSet;

        public void Completed(int aError)
        {
            Error = aError;
            iDone.Set();
        }

        internal bool Wait(int aMilliseconds) => iDone.Wait(aMilliseconds);
    }

    public class IntCompletedCallback : CompletedCallback { }

    public class StringCompletedCallback : CompletedCallback
    {
        public string Value { get; private set; }

        public void Completed(string aValue, int aError)
        {
            Value = aValue;
            Completed(aError);
        }
    }

    public class StringsCompletedCallback : CompletedCallback
    {
        public string[] Values { get; private set; }

        public void Completed(string aFirst, string aSecond, int aError)
        {
            // Always holds exactly two entries; Fetch reads them as user name and password.
            Values = new[] { aFirst, aSecond };
            Completed(aError);
        }
    }

    public class JsonCompletedCallback : CompletedCallback
    {
        public JObject Value { get; private set; }

        public void Completed(JObject aValue, int aError)
        {
            Value = aValue;
            Completed(aError);
        }
    }
}
