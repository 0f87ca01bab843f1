using System.Windows.Forms;

namespace AlraLio
{
    public class RunLoop
    {
        /// <summary>
        /// Must run on the UI thread before any Perform call; the dispatcher is null until then.
        /// </summary>
        public static void Init()
        {
            if (dispatchControl == null)
            {
                // Making the control visible and calling CreateControl forces its window handle to
                // exist, which BeginInvoke and Invoke require; the control is then hidden.
                dispatchControl = new System.Windows.Forms.Control();
                dispatchControl.Visible = true;
                dispatchControl.CreateControl();
                dispatchControl.Visible = false;  // hide it
            }
        }

        /// <summary>
        /// A RunLoopDelegate is a delegate function invoked on the application's main thread.
        /// </summary>
        public delegate void RunLoopDelegate();

        /// <summary>
        /// A function for invoking a delegate function on the main event / UI thread. It's a callback that's called
        /// when the run loop is empty.
        /// </summary>
        /// <param name="function"></param>
        public static void PerformFunctionAsynchronouslyOnMainThread(RunLoopDelegate function)
        {
            dispatchControl.BeginInvoke(function);
        }

        /// <summary>
        /// Blocks the caller until the delegate has run on the main thread.
        /// </summary>
        public static void PerformFunctionSynchronouslyOnMainThread(RunLoopDelegate function)
        {
            dispatchControl.Invoke(function);
        }

        static Control dispatchControl;
    }
}
