/*
 * Base for bindable view models: SetProperty stores a new value in the caller's backing field and
 * raises PropertyChanged with the calling property's name, optionally running a callback
 * afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Survey.Mvvm
{
	public abstract class BindableBase : INotifyPropertyChanged
	{
		/// <summary>
		/// The Conditional DEBUG attribute removes calls to this method from release builds.
		/// </summary>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		private void VerifyPropertyName(string propertyName)
		{
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				string msg = "Invalid property name: " + propertyName;
				
				if (ThrowOnInvalidPropertyName)
					throw new Exception(msg);
			}
		}

		protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate first stops a concurrent unsubscribe from nulling it between
			// the check and the call.
			var handler = PropertyChanged;
			
			if (handler != null)
			{
				PropertyChangedEventArgs arg = new PropertyChangedEventArgs(propertyName);
				handler(this, arg);
			}
		}

		protected void SetProperty<T>(
			ref T filed, T value, [CallerMemberName] string propertyName = null)
		{
			// The event is raised even when the value is unchanged.
			filed = value;

			OnPropertyChanged(propertyName);
		}

		protected void SetProperty<T>(
			ref T filed, T value, Action onChanged, [CallerMemberName] string propertyName = null)
		{
			filed = value;

			OnPropertyChanged(propertyName);

			if (onChanged != null)
				onChanged();
		}
	}
}
