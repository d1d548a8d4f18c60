using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using DecomposeSGS;
using Norvelio.SGS.DAT;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Drives the real MainForm on an STA thread (the tests run under Xvfb), and makes SGS.DAT packages to feed it.
	/// </summary>
	internal static class FormDriver
	{
		/// <summary>
		/// The static initializer starts the single shared STA thread on first use.
		/// </summary>
		private static readonly BlockingCollection<Action> Work = StartUserInterfaceThread();

		/// <summary>
		/// Shows a new MainForm and runs the action on it, on the one thread that all forms share.
		/// </summary>
		public static void Run(Action<MainForm> action)
		{
			// Captured on the interface thread and rethrown on the test thread with its original
			// stack trace.
			ExceptionDispatchInfo error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				Work.Add(() =>
				{
					try
					{
						using (MainForm form = new MainForm())
						{
							form.Show();
							// Lets the shown form process its pending messages before the action
							// runs.
							Application.DoEvents();
							action(form);
						}
					}
					catch (Exception ex)
					{
						error = ExceptionDispatchInfo.Capture(ex);
					}
					// Set after the catch, so done.Wait returns even when the action throws.
					done.Set();
				});
				done.Wait();
			}
			if (error != null)
				error.Throw();
		}

		private static BlockingCollection<Action> StartUserInterfaceThread()
		{
			BlockingCollection<Action> work = new BlockingCollection<Action>();
			Thread thread = new Thread(() =>
			{
				foreach (Action action in work.GetConsumingEnumerable())
					action();
			});
			// A background thread does not keep the test process alive.
			thread.IsBackground = true;
			// Windows Forms controls need a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			return work;
		}

		public static T Find<T>(Form form, string name) where T : Control
		{
			// Searches nested controls too. No match throws IndexOutOfRangeException.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Types the path, picks the profile (and lets <paramref name="setup"/> set custom options), clicks Start
		/// and returns the log lines.
		/// </summary>
		public static List<string> Decompose(string path, string profile, Action<MainForm> setup = null)
		{
			List<string> log = new List<string>();
			Run(form =>
			{
				Find<TextBox>(form, "txtPath").Text = path;
				Find<RadioButton>(form, profile).Checked = true;
				if (setup != null)
					setup(form);
				Find<Button>(form, "btnStart").PerformClick();
				// The log is read on the same thread, right after the click returns.
				foreach (object item in Find<ListBox>(form, "lstLog").Items)
					log.Add(item.ToString());
			});
			return log;
		}

		/// <summary>
		/// Writes the files into a new folder and packs them, through Package, into an SGS.DAT beside them.
		/// </summary>
		public static string MakePackage(IDictionary<string, byte[]> files, bool compress)
		{
			string folder = NewFolder();
			string source = Path.Combine(folder, "source");
			using (Package package = new Package())
			{
				foreach (KeyValuePair<string, byte[]> file in files)
				{
					// Keys use backslashes as package names do. They are converted for the local
					// file system.
					string path = Path.Combine(source, file.Key.Replace('\\', Path.DirectorySeparatorChar));
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllBytes(path, file.Value);
					package.AddFile(path, compress);
				}
				package.Save(Path.Combine(folder, "SGS.DAT"));
			}
			// SGS.DAT sits beside the source folder, so its directory is also where Decompose
			// writes.
			return Path.Combine(folder, "SGS.DAT");
		}

		public static string NewFolder()
		{
			// Each call gets a new unique folder. Nothing here deletes it.
			string folder = Path.Combine(Path.GetTempPath(), "sgs-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}
	}
}
