using System.Collections.Generic;
using System.ComponentModel;

namespace SYMENIA.WPFLibrary.Support
{
    /// <summary>
    /// You can use this either to declare your own fields that support property
    /// change notification as well as using <see cref="AutoPropertyProxy"/>
    /// </summary>
    public abstract class AutoBindingObject : BindingObject, INotifyPropertyChanging
    {
        /// <summary>
        /// Holds the values behind proxied properties, keyed by property name; created on first
        /// read so objects with no managed properties allocate nothing.
        /// </summary>
        private Dictionary<string, object> managedFields;

        protected AutoBindingObject()
            : base()
        { }

        public event PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanging(string propertyName)
        {
            var handler = this.PropertyChanging;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>
        /// Return the value, this is intended for proprty getters that are about
        /// to return their values
        /// </summary>
        protected virtual T GetManagedValue<T>(string propertyName)
        {
            if (managedFields == null)
                managedFields = new Dictionary<string, object>();

            // A name that was never set reads as default(T) and is stored, so later reads and the
            // equality check in SetManagedValue see the same value.
            if (!managedFields.ContainsKey(propertyName))
                managedFields.Add(propertyName,
                    default(T));

            // The cast throws if the same name was stored under a different type.
            return (T)managedFields[propertyName];
        }

        /// <summary>
        /// Set the passed value and fire property notification. This method
        /// calls <see cref="OnManagedValueChanged"/> after <see cref="OnPropertyChanged"/>
        /// </summary>
        /// <returns>whether the value was changed (i.e. a change notification was fired)</returns>
        protected virtual bool SetManagedValue<T>(string propertyName,
            T value)
        {
            var currentValue = this.GetManagedValue<T>(propertyName);

            // Two nulls count as unchanged, so no notices are raised.
            if (currentValue == null && value == null)
                return false;

            // Equality is checked only when one side implements IEquatable<T>; other types always
            // count as changed and raise notices even when the same instance is set again.
            if (currentValue is System.IEquatable<T> ||
                value is System.IEquatable<T>)
            {
                if (EqualityComparer<T>.Default.Equals(currentValue,
                    value))
                {
                    return false;
                }
            }

            // Order is fixed: changing notice, store, changed notice, then the hook, so
            // PropertyChanging handlers still read the old value.
            this.OnPropertyChanging(propertyName);

            this.managedFields[propertyName] =
                (object)value;

            this.OnPropertyChanged(propertyName);

            this.OnManagedValueChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Called after <see cref="SetManagedValue{T}(string, T)"/>
        /// </summary>
        protected virtual void OnManagedValueChanged(string propertyName)
        { }

        /// <summary>
        /// Field-backed variant for hand-written properties; it does not call
        /// OnManagedValueChanged.
        /// </summary>
        protected bool SetValue<T>(string propertyName, ref T currentValue,
            T value)
        {
            if (currentValue == null && value == null)
                return false;

            // Sameness here is judged by ordering, so a comparable type whose Compare returns 0
            // for unequal values is treated as unchanged; non-comparable values always notify.
            if (currentValue is System.IComparable || value is System.IComparable)
            {
                if (Comparer<T>.Default.Compare(currentValue,
                    value) == 0)
                {
                    return false;
                }
            }

            this.OnPropertyChanging(propertyName);
            currentValue = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
    }
}
