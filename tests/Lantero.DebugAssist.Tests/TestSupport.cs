using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using DevenvHost;

namespace Lantero.DebugAssist.Tests
{
	/// <summary>One thread for all window work, as the IDE's UI thread.</summary>
	public static class Ui
	{
		private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

		static Ui()
		{
			Thread thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public static void Run(Action action)
		{
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			work.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
			if (!done.Wait(120000))
				throw new TimeoutException("The UI thread did not finish");
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}
	}

	/// <summary>
	/// Answers the modal windows the code under test opens, as a user would: message boxes are
	/// recorded and confirmed, other forms go to the handlers in order (closed when none is left).
	/// </summary>
	public sealed class Dialogs : IDisposable
	{
		public readonly List<string> Messages = new List<string>();
		public readonly List<string> Forms = new List<string>();
		private readonly Queue<Action<Form>> handlers = new Queue<Action<Form>>();
		private readonly HashSet<Form> seen = new HashSet<Form>();
		private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		public DialogResult MessageAnswer = DialogResult.OK;

		public Dialogs(params Action<Form>[] answers)
		{
			foreach (Action<Form> a in answers)
				handlers.Enqueue(a);
			// Windows already showing belong to an earlier driver; a hidden one may be shown again.
			foreach (Form f in OpenForms())
				if (f.Visible)
					seen.Add(f);
			timer.Interval = 30;
			timer.Tick += delegate { Answer(); };
			timer.Start();
		}

		private void Answer()
		{
			foreach (Form f in new List<Form>(OpenForms()))
			{
				if (!f.Visible || !f.Modal || seen.Contains(f))
					continue;
				seen.Add(f);
				if (f.GetType().Name == "MessageBoxForm")
				{
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					Messages.Add(text != null ? (string)text.GetValue(f) : f.Text);
					f.DialogResult = MessageAnswer;
					continue;
				}
				Forms.Add(f.GetType().Name);
				// Answered from the form's own message loop, so that a window the answer opens is
				// answered in turn.
				Action<Form> handler = handlers.Count > 0 ? handlers.Dequeue() : (Action<Form>)(x => x.Close());
				f.BeginInvoke(new Action(() => handler(f)));
			}
		}

		private static IEnumerable<Form> OpenForms()
		{
			foreach (Form f in Application.OpenForms)
				yield return f;
		}

		public void Dispose()
		{
			timer.Stop();
			timer.Dispose();
		}
	}

	/// <summary>The package loaded in the devenv stand-in on a copy of the sample solution.</summary>
	public sealed class HostedPackage
	{
		public Host Host;
		public string SolutionDir;

		public static HostedPackage Load()
		{
			HostedPackage hp = new HostedPackage();
			hp.SolutionDir = Path.Combine(Path.GetTempPath(), "lantero-sample-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(hp.SolutionDir);
			string sample = Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "Sample");
			foreach (string file in Directory.GetFiles(sample))
				File.Copy(file, Path.Combine(hp.SolutionDir, Path.GetFileName(file)));
			string settings = Path.Combine(Path.GetDirectoryName(typeof(DebugAssist).Assembly.Location), "VS8.0", "TraceSetting_Sample.dat");
			if (File.Exists(settings))
				File.Delete(settings);
			Ui.Run(() =>
			{
				using (new Dialogs())
				{
					Host.RegisterPackage();
					hp.Host = new Host(Path.Combine(hp.SolutionDir, "Sample.sln"));
					hp.Host.LoadPackage();
				}
			});
			return hp;
		}

		public TraceControl Control
		{
			get { return ((TraceWindow)Host.Package.FindToolWindow(typeof(TraceWindow), 0, false)).control; }
		}

		/// <summary>Runs a menu command as the host's menu does, answering its dialogs.</summary>
		public Dialogs Invoke(int id, params Action<Form>[] answers)
		{
			Dialogs dialogs = null;
			Ui.Run(() =>
			{
				dialogs = new Dialogs(answers);
				try
				{
					MenuCommand cmd = Host.QueryCommand(id);
					cmd.Invoke();
				}
				finally
				{
					dialogs.Dispose();
				}
			});
			return dialogs;
		}

		public bool IsEnabled(int id)
		{
			bool enabled = false;
			Ui.Run(() => enabled = Host.QueryCommand(id).Enabled);
			return enabled;
		}
	}

	public static class FormExtensions
	{
		public static T Find<T>(this Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		public static T Field<T>(this object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}
	}
}
