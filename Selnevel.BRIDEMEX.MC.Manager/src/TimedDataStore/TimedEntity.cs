/*
 * Holds one store entry's accumulated strings and progress fields, along with a one-shot timer
 * that calls the supplied release handler after timeout milliseconds. ResetTimer restarts the
 * countdown, so the entry lives on only while it keeps being touched. Dispose disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace Selnevel.BRIDEMEX.MC.Manager.TimedDataStore
{
    internal class TimedEntity : IDisposable
    {
        public enum ProgressLimit
        {
            Start = 0,
            Finish = 100
        }

        public DataType Type { get; set; }
        public string Name { get; set; } = "";
        public bool IsFinished { get; set; }
        public double Progress { get; set; }
        public long TotalCount { get; set; }

        private List<string> contents = new List<string>();
        private readonly Timer timer;

        public TimedEntity(ElapsedEventHandler releaseEntityFunc, int timeout)
        {
            // timeout is in milliseconds; System.Timers.Timer throws ArgumentException for a value
            // of zero or less.
            timer = new Timer(timeout);
            // The handler fires once; after that, only ResetTimer starts a new countdown.
            timer.AutoReset = false;
            timer.Elapsed += releaseEntityFunc;
            // The countdown starts at construction, not at the first use.
            timer.Start();
        }

        public void Add(ICollection<string> contents)
        {
            if (contents == null)
            {
                return;
            }

            // A null collection is ignored and adds nothing.
            this.contents.AddRange(contents);
        }

        public void Add(string content)
        {
            if (contents == null)
            {
                return;
            }

            contents.Add(content);
        }

        public void ResetTimer()
        {
            // Stopping and then starting restarts the full interval from zero.
            timer.Stop();
            timer.Start();
        }

        public ICollection<string> Get()
        {
            // Returns the live list, not a copy, so later Add calls show through it.
            return contents;
        }

        public void Clear()
        {
            // A new list is assigned rather than cleared in place, so a collection returned
            // earlier by Get keeps its items.
            contents = new List<string>();
        }

        #region IDisposable Support
        private bool disposedValue = false; // 偵測多餘的呼叫

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    timer?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
