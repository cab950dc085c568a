/*
 * Runs manual scenarios of the progress dialog, picked by a numeric string. Tests 1 to 3 share one
 * sequence, and each higher number continues further through it. Test 4 runs two groups side by
 * side, adding a job to the second group partway through. Each step pauses with Thread.Sleep and
 * Yield so the dialog can repaint between updates.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DalveRix.Logging;
using P1WindowsFoundation.Window;

namespace iXProcess.UiProgressBarDialog
{
   static class ProgressBarTest
    {
        public static async void Run(string test)
        {
            var busyCursor = new UiBusyCursor();

            // Convert.ToInt32 throws on text that isn't a number and returns 0 for null; 0 or a
            // negative number passes the <= 3 check and runs the full sequence, like 3. Numbers
            // above 4 only create and dispose the busy cursor.
            int testNo=Convert.ToInt32(test);

            if (testNo <= 3)
            {
                int x = 0;

                int max1 = 40;
                int max2 = 20;
                IProgressBarJobGroup jobGroup1 = MultiProgressBar.Create("Group 1", true,
                                () => Logger.LogDebug("Group 1 done"));
                IProgressBarJobGroup jobGroup2 = null;

                IProgressBar progress1 = jobGroup1.AddJob("Job 1");
                progress1.SetMax(max1);
                progress1.UpdateProgress(1,$"Step {++x}");

                IProgressBar progress2 = jobGroup1.AddJob("Job 2");
                progress2.SetMax(max2);
                progress2.UpdateProgress(1,$"Step {++x}");

                // The loop runs 39 times (i = 1..39). Job 2 gets its last update at i = 19, and
                // "No Cancel" is created at i = 10. x numbers the steps of both bars together, so
                // Job 1 and Job 2 show alternating step numbers.
                for (int i = 1; i < max1; i++)
                {
                    Thread.Sleep(100);
                    await Yield();

                    progress1.UpdateProgress(1,$"Step {++x}");

                    if (i < max2)
                        progress2.UpdateProgress(1,$"Step {++x}");

                    if (i == max2 / 2)
                    {
                        jobGroup2 = MultiProgressBar.Create("No Cancel", true);
                    }
                }

                progress1.Close();
                Thread.Sleep(200);

                progress2.Close();
                Thread.Sleep(1200);

                jobGroup1.Done(true);
                Thread.Sleep(1200);

                jobGroup2?.Done(false);

                // Test 1 stops after both groups are done; test 2 stops after Group 3 is done;
                // test 3 goes on updating Job 3.1.
                if (testNo == 1)
                {
                    busyCursor.Dispose();
                    
                    return;
                }

                IProgressBarJobGroup jobGroup3 = MultiProgressBar.Create("Group 3", true,
                    () => Logger.LogDebug("Group 3 done"));

                IProgressBar progress3 = jobGroup3.AddJob("Job 3.1");
                progress3.SetMax(max1);
                progress3.UpdateProgress(1,"Step 0");

                // Nine updates on top of "Step 0" move Job 3.1 to 10 of its maximum of 40.
                for (int i = 1; i < 10; i++)
                {
                    progress3.UpdateProgress(1,$"Step {i}/10");
                    Thread.Sleep(100);
                }

                jobGroup3.Done(false);

                if (testNo == 2)
                {
                    busyCursor.Dispose();

                    return;
                }

                progress3.SetTextAndProgress("Will complete in 0.5 sec",1);
                Thread.Sleep(500);
                progress3.SetProgress(max1);
                progress3.Close();
            }
            else if (testNo == 4)
            {
                int x = 0;
                int max1 = 40;
                int max2 = 20;

                IProgressBarJobGroup jobGroup1 = MultiProgressBar.Create("Group 3", false,
                    () => Logger.LogDebug("Group 3 cancelled"));

                IProgressBarJobGroup jobGroup2 = MultiProgressBar.Create("Group 4", false,
                    () => Logger.LogDebug("Group 4 done"));


                IProgressBar progress1 = null;
                IProgressBar progress2 = jobGroup1.AddJob("Job 1");
                progress2.SetMax(max1);
                progress2.UpdateProgress(1,$"Step {++x}");

                IProgressBar progress3 = jobGroup1.AddJob("Job 2");
                progress3.SetMax(max2);
                progress3.UpdateProgress(1,$"Step {++x}");

                for (int i = 1; i < max1; i++)
                {
                    Thread.Sleep(100);
                    await Yield();

                    progress2.UpdateProgress(1,$"Step {++x}");

                    if (i < max2)
                        progress3.UpdateProgress(1,$"Step {++x}");

                    if (i == max2 / 2)
                    {
                        // Job 1 of Group 4 is added at i = 10 and then advanced on each remaining
                        // pass, 30 updates up to i = 39.
                        progress1 = jobGroup2.AddJob("Job 1");
                        progress1?.SetMax(max1);
                    }

                    progress1?.UpdateProgress(1,$"Step {++x}");
                }

                progress2.Close();
                Thread.Sleep(200);

                progress3.Close();
                Thread.Sleep(200);

                progress1?.Close();
                Thread.Sleep(200);

                jobGroup1.Done(false);
                jobGroup2.Done(false);
            }

            busyCursor.Dispose();
        }

        /// <summary>
        /// First lets the dispatcher run any queued work down to Background priority, so bindings
        /// and layout catch up, then waits 50 ms more.
        /// </summary>
        static async Task Yield()
        {
            await Dispatcher.Yield(DispatcherPriority.Background);

            await Task.Delay(50);
        }
    }
}
