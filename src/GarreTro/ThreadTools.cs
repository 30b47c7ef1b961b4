using System;
using System.Windows;
using System.Windows.Threading;

namespace GarreTro
{
    public static class ThreadTools
    {
        // Runs the action on the dialog's UI thread at the given priority.
        public static void ExecuteOnUIThread(Action action, DispatcherPriority priority)
        {
            Application.Current.Dispatcher.Invoke(action, priority);
        }
    }
}
