/*
 * Writes timing lines to the log through Log.WriteLog. LogEventTime logs the time since the last
 * event on the same stopwatch and then restarts it, so consecutive calls measure the gaps between
 * events. The overloads that take a Stopwatch do the same with one the caller owns. LogRequestTime
 * pairs a start call with an end call on the same thread and logs the wall-clock time between
 * them.
 */
using System;
using System.Diagnostics;

namespace TelvoNex
{
    public class GlobalStopwatch
    {
        #region Fields

        /// <summary>
        /// ThreadStatic gives each thread its own values. The property below creates the stopwatch
        /// lazily because a field initializer would run for only one thread.
        /// </summary>
        [ThreadStatic] private static DateTime _date;
        [ThreadStatic] private static Stopwatch _stopwatch;
        private static Stopwatch Stopwatch => _stopwatch ?? (_stopwatch = new Stopwatch());

        #endregion Fields

        private static void StartStopwatch()
        {
            if (!Stopwatch.IsRunning)
            {
                Stopwatch.Start();
            }
        }

        private static void StartStopwatch(Stopwatch stopwatch){
            if (!stopwatch.IsRunning)
            {
                stopwatch.Start();
            }
        }

        public static void RestartStopwatch()
        {
                Stopwatch.Restart();
        }

        public static void RestartStopwatch(Stopwatch stopwatch)
        {
                stopwatch.Restart();
        }

        private static void LogTime(string eventName)
        {
            var time = Stopwatch.Elapsed;
            // Formats as hours:minutes:seconds.milliseconds, so 65.042 s gives "00:01:05.042".
            // Hours is the 0–23 component, so whole days are dropped.
            var message = $"{eventName} {time.Hours:00}:{time.Minutes:00}:{time.Seconds:00}.{time.Milliseconds:000}";
            Log.WriteLog(LogLevel.Info, "GlobalStopwatch", message);
        }
        private static void LogTime(string eventName, Stopwatch stopwatch)
        {
            var time = stopwatch.Elapsed;
            var message = $"{eventName} {time.Hours:00}:{time.Minutes:00}:{time.Seconds:00}.{time.Milliseconds:000}";
            Log.WriteLog(LogLevel.Info, "GlobalStopwatch", message);
        }

        public static void LogEventTime(string eventName)
        {
            // Starting first makes a thread's very first call log about zero rather than fail to
            // measure. The restart after logging begins the next interval.
            StartStopwatch();
            LogTime(eventName);
            RestartStopwatch();
        }

        public static void LogEventTime(string eventName, Stopwatch stopwatch)
        {
                StartStopwatch(stopwatch);
                LogTime(eventName, stopwatch);
                RestartStopwatch(stopwatch);
        }

        public static void LogRequestTime(bool start)
        {
            string message;
            if (start)
            {
                StartStopwatch();
                _date = DateTime.Now;
                message =  $"Request Start";
                Log.WriteLog(LogLevel.Info, "GlobalStopwatch", message);
            }
            else
            {
                StartStopwatch();
                // Uses DateTime.Now rather than the stopwatch. If no start call ran on this
                // thread, _date is still DateTime.MinValue and the difference is measured from
                // that value.
                var dif = DateTime.Now-_date;
                message = $"Request End {dif.Hours:00}:{dif.Minutes:00}:{dif.Seconds:00}.{dif.Milliseconds:000}";
                Log.WriteLog(LogLevel.Info, "GlobalStopwatch", message);
            }
        }
    }
}
