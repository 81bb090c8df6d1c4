/*
 * Base for models and view models: raises PropertyChanged so that WPF bindings refresh after a
 * setter changes a value.
 */
using System.ComponentModel;

namespace Uninstall.Model
{
    class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising an event with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
