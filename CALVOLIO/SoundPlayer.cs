/*
 * Plays a file, the system default sound or a fixed-pitch beep through Win32 calls, either
 * straight on the caller's thread or on one background worker. A single play with no worker
 * running takes the fast path. Repeated plays, and every play once a worker exists, go through the
 * static fields sound, repeat, delay and beep, which the caller writes before signalling Ready.
 * WorkerLoop waits on Ready, copies those fields and plays the request. StopWorker aborts the
 * worker, and a later PlayFile, PlayBeep or StartWorker creates a fresh one.
 */
#region Using Directives
using System.Threading;
using System.Media;

#endregion

namespace CALVOLIO {
	/// <summary>
	/// Plays sounds and beeps, repeated ones on a background thread.
	/// </summary>
internal class SoundPlayer
    {
        /// <summary>
        /// szSound is a file path or a system sound alias, as chosen by the flags; hMod is passed
        /// as 0 because no resource module is used.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winmm.dll")]
        private static extern bool PlaySound(string szSound, int hMod, int flags);
        /// <summary>
        /// Beep returns only after the tone ends, so a call blocks its thread for dwDuration
        /// milliseconds.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool Beep(int dwFreq, int dwDuration);

        /// <summary>
        /// Bit values OR-ed into PlaySound's flags argument: FileFlag makes the string a file path,
        /// AliasFlag makes it a system sound alias, and Async lets the call return before the sound
        /// finishes.
        /// </summary>
        private class SoundFlags
        {
            public const int FileFlag = 0x00020000;
            public const int NoFlags = 0x0;
            public const int Async = 0x0001;
            public const int NoDefault = 0x0002;
            public const int Loop = 0x0008;
            public const int NoStop = 0x0010;
            public const int AliasFlag = 0x00010000;
            public const int Purge = 0x0040;
            public const int NoWait = 0x00002000;
        }

        private static Thread workerThread = null;
        /// <summary>
        /// Created signalled, so the first WaitOne of a newly started worker returns at once and
        /// runs whatever request is already stored; PlayFile and PlayBeep rely on this when they
        /// return right after Start without calling Set.
        /// </summary>
        private static AutoResetEvent Ready = new AutoResetEvent(true);
        private static string sound = null;
        private static int repeat = 0;
        private static int delay = 0;
        private static bool beep = false;

        private static void WorkerLoop()
        {
            // Local copies taken once per request, so a new request written while this one plays
            // does not change it; the new one runs on the next pass, because its Set leaves Ready
            // signalled.
            string sound;
            int repeat;
            int delay;
            bool beep;

            while (true)
            {
                // Wait the next request 
                Ready.WaitOne();

                try
                {
                    // A wake-up with no pending request, such as the first pass after StartWorker
                    // or the Set in StopWorker, plays nothing.
                    if (SoundPlayer.repeat > 0)
                    {
                        // common setup
                        sound = SoundPlayer.sound;
                        repeat = SoundPlayer.repeat;
                        delay = SoundPlayer.delay;
                        beep = SoundPlayer.beep;

                        // process the request
                        while (repeat > 0)
                        {
                            // For a file, Async makes PlaySound return at once, so delay is the
                            // gap between starts; a beep lasts delay ms itself and is followed by
                            // another delay of silence.
                            if (!beep)
                            {
                                if (sound != null)
                                    PlaySound(sound, 0, SoundFlags.FileFlag | SoundFlags.NoDefault | SoundFlags.Async);
                                else
                                    PlaySound("SystemDefault", 0, SoundFlags.AliasFlag | SoundFlags.NoDefault | SoundFlags.Async);
                            }
                            else
                            {
                                Beep(1000, delay);
                            }

                            repeat--;

                            // No sleep after the last play: repeat 3 with delay 200 gives play,
                            // sleep, play, sleep, play.
                            if (repeat > 0)
                                Thread.Sleep(delay);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // the task has finished
                    break;
                }
                catch
                {
                    // avoid bucle 
                    SoundPlayer.repeat = 0;
                }
            }
        }

        /// <summary>
        /// repeat below 1 does nothing. Several calls before the worker wakes collapse into one,
        /// because Ready is an AutoResetEvent and only the last stored values are read.
        /// </summary>
        public static void PlayFile(string sound, int repeat, int delay)
        {
            // The fast path is only taken while no worker exists, so once a worker runs even
            // single plays are queued behind its current request.
            if (workerThread == null && repeat == 1)
            {
                try
                {
                    // try the fast way
                    if (sound != null)
                        PlaySound(sound, 0, SoundFlags.FileFlag | SoundFlags.NoDefault | SoundFlags.Async);
                    else
                        PlaySound("SystemDefault", 0, SoundFlags.AliasFlag | SoundFlags.NoDefault | SoundFlags.Async);
                }
                catch
                {
                }
            }
            else if (repeat >= 1)
            {

                // Send the common values
                SoundPlayer.sound = sound;
                SoundPlayer.repeat = repeat;
                SoundPlayer.delay = delay;
                SoundPlayer.beep = false;

                if (workerThread == null)
                {
                    workerThread = new Thread(new ThreadStart(SoundPlayer.WorkerLoop));
                    // A background worker does not keep the process alive after the window closes.
                    workerThread.IsBackground = true;
                    workerThread.Start();
                    return;
                }

                // allow the thread
                Ready.Set();
            }
        }

        /// <summary>
        /// Same routing as PlayFile, but the fast path beeps on the caller's thread and blocks it
        /// for delay ms.
        /// </summary>
        public static void PlayBeep(int repeat, int delay)
        {
            if (workerThread == null && repeat == 1)
            {
                try
                {
                    // try the fast way
                    Beep(1000, delay);
                }
                catch
                {
                }
            }
            else if (repeat >= 1)
            {

                // Send the common values
                SoundPlayer.sound = null;
                SoundPlayer.repeat = repeat;
                SoundPlayer.delay = delay;
                SoundPlayer.beep = true;

                if (workerThread == null)
                {
                    workerThread = new Thread(new ThreadStart(SoundPlayer.WorkerLoop));
                    workerThread.IsBackground = true;
                    workerThread.Start();
                    return;
                }

                // allow the thread
                Ready.Set();
            }
        }

        /// <summary>
        /// Starts an idle worker ahead of time; its first pass consumes the initial signal and
        /// plays nothing while repeat is 0.
        /// </summary>
        public static void StartWorker()
        {
            if (workerThread == null)
            {
                // Load the sound thread if not loaded
                workerThread = new Thread(new ThreadStart(SoundPlayer.WorkerLoop));
                workerThread.IsBackground = true;
                workerThread.Name = "Sound";
                workerThread.Start();
            }
        }

        /// <summary>
        /// Abort raises ThreadAbortException in WorkerLoop, whose handler breaks out of the loop;
        /// the Set after it wakes a worker blocked in WaitOne so the abort can take effect.
        /// </summary>
        public static void StopWorker()
        {
            if (workerThread != null)
            {
                // Remove the thread if loaded
                workerThread.Abort();
                workerThread = null;
                // The played request is dropped, so a worker started later does not replay it.
                SoundPlayer.repeat = 0;
                Ready.Set();
            }
        }
    }
}
