/*
 * Base class for view models: it raises PropertyChanged for a named property and reads localized
 * resources through LanguageTool. The resource helpers return the object as a string, ImageSource
 * or Brush. They return null when the lookup gives null or, for images and brushes, an object of
 * another type.
 */
using System.ComponentModel;
using System.Windows.Media;
using Install.Utilites;
namespace Install
{
    internal class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // A null or empty name raises no event, so this class never sends the "all properties
            // changed" notification.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            var e = new PropertyChangedEventArgs(propertyName);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        protected string GetResourceString(string key)
        {
            var value = GetResourceObject(key);
            // Any non-null resource is turned into text with ToString, even if it is not a string.
            return value == null ? null : value.ToString();
        }
        protected ImageSource GetResourceImage(string key)
        {
            return GetResourceObject(key) as ImageSource;
        }
        protected Brush GetResourceBrush(string key)
        {
            return GetResourceObject(key) as Brush;
        }
        protected object GetResourceObject(string key)
        {
            return LanguageTool.GetResourceObject(key);
        }
    }
}
