/*
 * Gives bindable classes a PropertyChanged event and a setter helper that raises it only when a
 * value really changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GarreTro
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChangedEvent(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Stores a changed value and raises the change for the calling property.
        protected bool SetValue<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false without an event, so repeating a value does not refresh
            // bindings; CallerMemberName gives, for example, "Selected" when called from
            // LicenseInfo.Selected.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            RaisePropertyChangedEvent(propertyName);
            return true;
        }
    }
}
