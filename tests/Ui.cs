using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One UI thread with a message loop for the whole test run; ToolKit's window is made once on it,
    /// as Program.Main makes it (its IPC service can be opened once a process).
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// A control whose handle lives on the UI thread, so Invoke runs actions there.
        /// </summary>
        static Control Owner;

        public static void Run(Action action)
        {
            if (Owner == null)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread th = new Thread(() =>
                {
                    Owner = new Control();
                    // The handle must exist before ready is set, or Invoke from the caller would
                    // fail.
                    Owner.CreateControl();
                    ready.Set();
                    // A message loop with no form keeps the thread serving Invoke for the whole
                    // run.
                    Application.Run();
                });
                // Background, so the loop does not keep the test process alive.
                th.IsBackground = true;
                // WinForms needs an STA thread.
                th.SetApartmentState(ApartmentState.STA);
                th.Start();
                ready.WaitOne();
            }
            Owner.Invoke(action);
        }

        /// <summary>Starts action on the UI thread without waiting (for what opens a modal box).</summary>
        public static void Post(Action action)
        {
            // Makes sure the UI thread exists before BeginInvoke.
            Run(() => { });
            Owner.BeginInvoke(action);
        }

        public static T Get<T>(Func<T> f)
        {
            T v = default(T);
            // Invoke waits for the action, so v is set before it is returned.
            Run(() => v = f());
            return v;
        }

        /// <summary>Waits, with the UI running, until cond holds on the UI thread.</summary>
        public static void Wait(Func<bool> cond, string what, int ms = 5000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!Get(cond))
            {
                // Fails only after the time is up, with the condition checked every 30 ms.
                if (sw.ElapsedMilliseconds > ms) Assert.Fail("timed out waiting for " + what);
                Thread.Sleep(30);
            }
        }

        /// <summary>A private field of obj.</summary>
        public static T F<T>(object obj, string name)
        {
            return (T)obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(obj);
        }

        /// <summary>Calls a private method of obj on the UI thread.</summary>
        public static object Call(object obj, string name, params object[] args)
        {
            return Get(() => obj.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(obj, args));
        }
    }
}
