using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AlroVik.Windows {
	/// <summary>
	/// A simple PrintProgressWindow
	/// </summary>
	public partial class PrintProgressWindow : Window {
		
		/// <summary>
		/// Callback delegate that is called when the Cancel button has been pressed
		/// </summary>
		public delegate void PrintProgressWindowCancelledDelegate();

		bool isCancelled = false;
		bool isBeingDismissed = false;
		public PrintProgressWindowCancelledDelegate cancelDelegate = null;

		public PrintProgressWindow() {
			InitializeComponent();
			this.Closing += new System.ComponentModel.CancelEventHandler(PrintProgressWindow_Closing);
		}

		void PrintProgressWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {

			//If the window isn't being dismissed from within the app, assume the user clicked the close box
			//and attempt to "cancel" printing if printing is in progress
			if (!isBeingDismissed) {
				// The close box never closes this window directly. Closing is vetoed and treated
				// as a cancel, so the window only closes through Dismiss, which sets
				// isBeingDismissed first.
				e.Cancel = true;
				Cancel();
			}
		}

		/// <summary>
		/// Dismisses the print progress window
		/// </summary>
		public void Dismiss() {
			if (!isBeingDismissed) {
				isBeingDismissed = true;
				Close();
			}
		}

		private void Cancel() {
			if (!isCancelled) {
				// With no cancelDelegate set, cancelling still marks the window as cancelled, so
				// any later cancel attempt does nothing.
				isCancelled = true; //to prevent double setting this if the window's close box gets pressed and the cancel button as well
				if (cancelDelegate != null) {
					cancelButton.IsEnabled = false;
					cancelDelegate();
				}
			}
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e) {
			Cancel();
		}
	}
}
