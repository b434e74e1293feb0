/*
 * Runs every test body on one background STA thread and answers the modal dialogs the forms open.
 * Run queues a body and blocks the caller until it finishes, then rethrows any failure. A 50 ms
 * WinForms timer on that thread checks the open forms. Because the thread pumps messages only
 * while a body calls WaitUntil or a modal loop runs, dialogs are answered only then. Messages and
 * FolderToPick pass results and choices between tests and dialogs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace LegalAIAssistant.Tests
{
    // Runs the windows on one STA thread, as Program does, and answers the modal dialogs
    // that they open: message boxes are closed and their text kept, and a folder dialog
    // picks FolderToPick.
    internal static class Ui
    {
        /// <summary>
        /// Both the timer and the test bodies that read this list run on the Ui thread.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();
        public static string FolderToPick;

        private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            // The timer is created on this thread so its ticks come through this thread's message
            // pumping; between bodies the thread blocks waiting for work, and no ticks fire.
            var thread = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (sender, e) => AnswerDialogs();
                timer.Start();
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            // Windows Forms and its dialogs need an STA thread; being a background thread, it does
            // not keep the test process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        body();
                    }
                    catch (Exception e)
                    {
                        // Catching the failure keeps the thread alive for later Run calls and
                        // still lets done be set.
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                // The rethrow keeps the original stack trace, so xUnit reports the failing
                // assertion.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        // Pumps the window messages until the condition holds, for 20 seconds at most.
        public static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20))
                {
                    throw new TimeoutException("The window did not finish in time.");
                }
                // Handles pending messages, including timer ticks that answer dialogs, then sleeps
                // briefly so the loop does not spin.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static void AnswerDialogs()
        {
            // The loop works on a copy, because answering a dialog can close it.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // A form whose type has a private "msgbox_text" field is treated as a message box:
                // its text is kept, and setting DialogResult ends its modal loop.
                FieldInfo text = form.GetType().GetField("msgbox_text", Hidden);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(form));
                    form.DialogResult = DialogResult.OK;
                    continue;
                }
                Control tree = form.Controls.Cast<Control>().FirstOrDefault(c => c.GetType().Name == "FolderBrowserTreeView");
                if (tree != null)
                {
                    // Picks the folder as selecting its node in the tree does, then presses OK.
                    var dialog = (FolderBrowserDialog)tree.GetType().GetField("parentDialog", Hidden).GetValue(tree);
                    dialog.SelectedPath = FolderToPick;
                    ((Button)typeof(FolderBrowserDialog).GetField("okButton", Hidden).GetValue(dialog)).PerformClick();
                }
            }
        }
    }
}
