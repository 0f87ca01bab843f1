/*
 * Creates a hidden control on the thread calling Init and runs delegates on that thread, queued
 * with BeginInvoke or waited for with Invoke; Init must come first, since both use the control.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace AlraLio
{
	public class RunLoop
	{
		public delegate void RunLoopDelegate();

		private static Control dispatchControl;

		public static void Init()
		{
			if (dispatchControl == null)
			{
				dispatchControl = new Control();
				dispatchControl.Visible = true;
				dispatchControl.CreateControl();
				dispatchControl.Visible = false;
			}
		}

		public static void PerformFunctionAsynchronouslyOnMainThread(RunLoopDelegate function)
		{
			dispatchControl.BeginInvoke(function);
		}

		public static void PerformFunctionSynchronouslyOnMainThread(RunLoopDelegate function)
		{
			dispatchControl.Invoke(function);
		}
	}
}
