using System.ComponentModel;

namespace SYMENIA.WPFLibrary.Support
{
    /// <summary>
    /// Base of the view models: raises <see cref="PropertyChanged"/> for a named property.
    /// </summary>
    public abstract class BindingObject : INotifyPropertyChanged
    {
        protected BindingObject()
        { }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
