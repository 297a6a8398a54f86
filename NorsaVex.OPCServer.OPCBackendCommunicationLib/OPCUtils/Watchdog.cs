using System;
using System.Threading;

namespace NorsaVex.OPCServer.OPCUtils
{
    /// <summary>
    /// A one-shot countdown: start() arms it, trigger() restarts it, stop() disarms it.
    /// When the countdown runs out, OnBowWow is raised once, outside the watchdog's own lock.
    /// </summary>
    public class Watchdog
    {
        private readonly object sync = new object();
        private readonly double interval;
        private Timer timer;
        private int generation;
        private bool enabled;
        private bool running;

        public event EventHandler OnBowWow;

        public Watchdog(string name, double intervalMs)
        {
            Name = name;
            interval = intervalMs;
        }

        public string Name { get; private set; }

        public string DebugText { get; set; }

        public void start()
        {
            lock (sync)
            {
                enabled = true;
                Arm();
            }
        }

        /// <summary>
        /// Restarts the countdown of a started watchdog, also after it has fired.
        /// </summary>
        public void trigger()
        {
            lock (sync)
            {
                if (enabled) Arm();
            }
        }

        public void stop()
        {
            lock (sync)
            {
                enabled = false;
                running = false;
                generation++;
                if (timer != null) timer.Dispose();
                timer = null;
            }
        }

        public bool IsRunning()
        {
            lock (sync) return running;
        }

        private void Arm()
        {
            running = true;
            if (timer != null) timer.Dispose();
            timer = new Timer(Elapsed, ++generation, (long)interval, Timeout.Infinite);
        }

        private void Elapsed(object armedGeneration)
        {
            lock (sync)
            {
                if (!running || (int)armedGeneration != generation) return;
                running = false;
            }
            var handler = OnBowWow;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
