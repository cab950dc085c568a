/*
 * Offers a static entry point to one shared ProgressViewModel. Initialize must run first to store
 * the view model and subscribe to its ShowProgress event. After that, Create adds job groups to
 * it, and show or hide requests are forwarded to the ShowProgressBar callback. ProgressBarTest
 * drives this API with timed sequences of groups and jobs, chosen by a numeric string, to exercise
 * overlapping and finishing bars.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog.Apartment;
using P1WindowsFoundation.Window;

namespace P1WindowsFoundation.UiProgressBarDialog
{
	public static class MultiProgressBar
	{
		/// <summary>
		/// Receives each show or hide request from the view model; nothing is forwarded while it is
		/// null.
		/// </summary>
		public static Action<bool>? ShowProgressBar { get; set; }

		private static ProgressViewModel? _progressWindow = null;

		/// <summary>
		/// Returns null with a warning if Initialize hasn't run. requireUserToClose and
		/// cancelAction are passed on to AddJobGroup.
		/// </summary>
		public static IProgressBarJobGroup? Create(string title, bool requireUserToClose = false, Action? cancelAction = null)
		{
			if (_progressWindow == null)
			{
				Logger.LogWarning("Progress window is not created yet!");
				return null;
			}

			return _progressWindow.AddJobGroup(title, cancelAction, requireUserToClose);
		}

		public static void Initialize(ProgressViewModel progressWindow)
		{
			_progressWindow = progressWindow;
			// Routes the view model's show or hide requests through UpdateShowProgress to
			// ShowProgressBar.
			_progressWindow.ShowProgress += UpdateShowProgress;
		}

		public static void SetFallbackFocusedWindow(System.Windows.Window window)
		{
			// Ignored before Initialize.
			if (_progressWindow != null)
			{
				_progressWindow.FallbackFocusedWindow = window;
			}
		}

		public static void UpdateShowProgress(bool value)
		{
			ShowProgressBar?.Invoke(value);
		}

		public static void Activate()
		{
			_progressWindow?.Activate();
		}
	}

	// Debugging test application for multi progress bar test
	public static class ProgressBarTest
	{
		/// <summary>
		/// async void, so callers can't await it. The progress methods return completed tasks, so
		/// their awaits continue at once, and the Thread.Sleep calls block the calling thread.
		/// </summary>
		public static async void Run(string test)
		{
			UiBusyCursor busyCursor = new UiBusyCursor();
			// Convert.ToInt32 throws on non-numeric text. Values of 3 or less run the first
			// branch, where 1 and 2 stop early, and 4 runs the second branch. Any other value only
			// creates and disposes the busy cursor.
			int testNo = Convert.ToInt32(test);

			if (testNo <= 3)
			{
				int max1 = 40;
				int max2 = 20;
				int c = 0;
				// The null-forgiving ! relies on Initialize having run; otherwise Create returns
				// null and the AddJob call below fails.
				IProgressBarJobGroup jobGroup1 = MultiProgressBar.Create("Group 1", true, () =>
				{
					Logger.LogDebug($"Group 1 done");
				})!;
				IProgressBarJobGroup? jobGroup2 = null;
				IProgressBar progress1 = jobGroup1.AddJob("Job 1");
				await progress1.SetMax(max1);
				await progress1.UpdateProgress(1, $"Step {++c}");
				IProgressBar progress2 = jobGroup1.AddJob("Job 2");
				await progress2.SetMax(max2);
				await progress2.UpdateProgress(1, $"Step {++c}");
				// Job 1 advances on every pass, while Job 2 advances only while i is below 20, so
				// it reaches 20 of 20 while Job 1 goes on to 40. At i = 10 a second group without
				// a cancel action is created.
				for (int i = 1; i < max1; ++i)
				{
					System.Threading.Thread.Sleep(100);
					await progress1.UpdateProgress(1, $"Step {++c}");
					if (i < max2)
					{
						await progress2.UpdateProgress(1, $"Step {++c}");
					}
					if (i == max2 / 2)
					{
						jobGroup2 = MultiProgressBar.Create("No Cancel", true, null);
					}
				}
				progress1.Close();
				System.Threading.Thread.Sleep(200);
				progress2.Close();
				System.Threading.Thread.Sleep(1200);
				// Done(true) raises JobGroupDone in either removal mode. Group 2 never received a
				// job and gets Done(false).
				jobGroup1.Done(true);
				System.Threading.Thread.Sleep(1200);
				jobGroup2?.Done(false);

				if (testNo == 1)
				{
					busyCursor.Dispose();
					return;
				}

				//// Single overlapping progress
				IProgressBarJobGroup jobGroup3 = MultiProgressBar.Create("Group 3", true, () =>
				{
					Logger.LogDebug($"Group 3 done");
				})!;
				IProgressBar progress3 = jobGroup3.AddJob("Job 3.1");
				await progress3.SetMax(max1);
				await progress3.UpdateProgress(1, "Step 0");
				for (int i = 1; i < 10; ++i)
				{
					await progress3.UpdateProgress(1, $"Step {i}/10");
					System.Threading.Thread.Sleep(100);
				}
				// The group's job is still unfinished here, so Done logs a warning; test 3 goes on
				// updating that same job.
				jobGroup3.Done(false);

				if (testNo == 2)
				{
					busyCursor.Dispose();
					return;
				}

				// Resets progress to 1 with new text, then jumps to the maximum before closing.
				await progress3.SetTextAndProgress("Will complete in 0.5 sec", 1);
				System.Threading.Thread.Sleep(500);
				await progress3.SetProgress(max1);
				progress3.Close();
			}
			else if (testNo == 4)
			{
				int c = 0;
				int max1 = 40;
				int max2 = 20;
				IProgressBarJobGroup jobGroup3 = MultiProgressBar.Create("Group 3", false, () =>
				{
					Logger.LogDebug($"Group 3 cancelled");
				})!;
				IProgressBarJobGroup jobGroup4 = MultiProgressBar.Create("Group 4", false, () =>
				{
					Logger.LogDebug($"Group 4 done");
				})!;
				IProgressBar? progress33 = null;
				IProgressBar progress31 = jobGroup3.AddJob("Job 1");
				await progress31.SetMax(max1);
				await progress31.UpdateProgress(1, $"Step {++c}");
				IProgressBar progress32 = jobGroup3.AddJob("Job 2");
				await progress32.SetMax(max2);
				await progress32.UpdateProgress(1, $"Step {++c}");
				for (int i = 1; i < max1; ++i)
				{
					System.Threading.Thread.Sleep(100);
					// Lets queued dispatcher work at Background priority or higher run between the
					// sleeps.
					await Yield();
					// The following call causes the progress ui being show although the progress jobs collection
					//   is empty, before they were produced.  Hence the method MultiProgressBar.UpdateShowProgress.
					await progress31.UpdateProgress(1, $"Step {++c}");
					if (i < max2)
					{
						await progress32.UpdateProgress(1, $"Step {++c}");
					}
					if (i == max2 / 2)
					{
						progress33 = jobGroup4.AddJob("Job 1");
						// Not awaited, but SetMax returns a completed task, so the result is the
						// same.
						progress33?.SetMax(max1);
					}
					// progress33 stays null until i = 10, so group 4's job advances only from then
					// on.
					progress33?.UpdateProgress(1, $"Step {++c}");
				}
				progress31.Close();
				System.Threading.Thread.Sleep(200);
				progress32.Close();
				System.Threading.Thread.Sleep(200);
				progress33?.Close();
				System.Threading.Thread.Sleep(200);
				jobGroup3.Done(false);
				jobGroup4.Done(false);
			}

			busyCursor.Dispose();
		}

		static private async Task Yield()
		{
			await Dispatcher.Yield(DispatcherPriority.Background);
		}
	}
}
