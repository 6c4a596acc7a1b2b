/*
 * Shows a progress dialog on its own thread while the caller keeps working. Start launches a
 * thread that builds a WaitForm and runs it with ShowDialog. Step and Stop first wait in IsLoaded
 * until the form has raised Shown and can take focus, then reach it through Invoke because the
 * form belongs to the dialog thread. The shown flag is written by the dialog thread and read by
 * the caller, hence volatile. Clicks on the cancel button raise CancelRequestEvent on the dialog
 * thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace CyvaRia
{
	public class Wait
	{
		public delegate void CancelRequest ();
		private delegate bool IsLoadedCallback ();
		private delegate int StepCallback ();
		private delegate void UnloadCallback ();

		private WaitForm waitForm;
		private CancelRequest cancelRequestEvent;

		/// <summary>
		/// These options are read when Show builds the form, so changes made after Start do not
		/// reach it.
		/// </summary>
		public int Max = 100;
		public bool Auto = false;
		public bool CanBeCancelled = false;
		public bool TopMost = false;

		/// <summary>
		/// Keeps Start from creating a second dialog and makes Step and Stop do nothing before
		/// Start.
		/// </summary>
		private bool started = false;
		private volatile bool shown = false;


		public event CancelRequest CancelRequestEvent {
			add {
				cancelRequestEvent += value;
			}
			remove {
				cancelRequestEvent -= value;
			}
		}


		public Wait ()
		{
			
		}


		public Wait (int max, bool canBeCancelled)
		{
			Max = max;
			CanBeCancelled = canBeCancelled;
		}


		public Wait (int max, bool auto, bool canBeCancelled)
		{
			Max = max;			
			Auto = auto;
			CanBeCancelled = canBeCancelled;
		}

		
		private void Show ()
		{
			// Runs on the dialog thread. ShowDialog blocks until Unload closes the form, and the
			// form is then disposed on this same thread.
			waitForm = new WaitForm ();
			waitForm.Max = Max;
			waitForm.Auto (Auto);
			waitForm.CancelEnabled = CanBeCancelled;
			waitForm.TopMost = TopMost;

			if (CanBeCancelled) {
				waitForm.WaitCancelButton.Click += (sender, e) => {
					CancelHandler ();
				};
			}

			// Mono gives the form a handle before it knows the form's thread, so the caller waits
			// for Shown before it calls into the form.
			waitForm.Shown += (sender, e) => shown = true;
			waitForm.ShowDialog ();
			waitForm.Dispose ();
		}


		/// <summary>
		/// Polls every 50 ms up to 200 times, about 10 s, first for the form to be shown and then for
		/// it to become focusable.
		/// </summary>
		private bool IsLoaded ()
		{
			int cnt = 0;
			while (waitForm == null || !shown) {
				// Wait for form to load
				Thread.Sleep (50);
				if (++cnt > 200) {
					Alerts.Debug ("Wait dialog not created in 10s");
					return false;
				}			
			}

			if (waitForm.InvokeRequired) {
				// The CanFocus check must run on the form's thread, so the call is repeated
				// through Invoke; shown is already true there, so the first loop is skipped.
				return (bool) waitForm.Invoke (new IsLoadedCallback (IsLoaded));
			}

			cnt = 0;
			while (!waitForm.CanFocus) {
				// Wait for form to load
				Thread.Sleep (50);
				if (++cnt > 200) {
					Alerts.Debug ("Wait dialog does not show up in 10s");
					return false;
				}
			}
			return true;
		}


		private int InvokeStep ()
		{
			if (waitForm.InvokeRequired) {
				// Marshals onto the form's thread and returns whatever WaitForm.Inc returns.
				return (int) waitForm.Invoke (new StepCallback (InvokeStep));
			} else {
				return waitForm.Inc ();
			}
		}


		private void Unload ()
		{
			if (waitForm.InvokeRequired) {
				waitForm.Invoke (new UnloadCallback (Unload));
			} else {
				// Auto is switched off before the form is hidden and closed.
				waitForm.Auto(false);
				waitForm.Hide ();
				waitForm.Close ();
			}
		}
		

		public void Start ()
		{
			if (started) {
				return;
			}
			try {
				Thread th = new Thread (Show);
				shown = false;
				th.Start ();
				started = true;
			} catch (Exception e) {
				Alerts.Error (e);
			}
		}
		
		
		public int Step () 
		{
			if (!started) {
				return -1;
			}
			// Returns -1 before Start, 0 if the form did not appear within about 10 s, and
			// otherwise the result of Inc.
			return IsLoaded () ?  InvokeStep () : 0;
		}
		
		
		public void Stop () 
		{
			if (!started) {
				return;
			}
			// If the form never appears, started stays true, so a later Stop can try again.
			if (IsLoaded ()) {
				Unload ();
				started = false;
			}
		}


		/// <summary>
		/// Steps the dialog and returns the same instance.
		/// </summary>
		public static Wait operator ++ (Wait wait) {
			wait.Step ();
			return wait;
		}


		private void CancelHandler ()
		{
			// Null when nobody has subscribed.
			if (cancelRequestEvent != null) {
				cancelRequestEvent ();
			}
		}
	}
}
