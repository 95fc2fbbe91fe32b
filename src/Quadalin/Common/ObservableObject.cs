namespace Quadalin.Common
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using Quadalin.Attributes;

    /// <summary>
    /// Base of the view models and models: raises PropertyChanged and reports validation errors
    /// through IDataErrorInfo, so bound views show them.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    [Serializable]
    public abstract class ObservableObject : INotifyPropertyChanged, IDataErrorInfo
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True when no public property of this object has a validation error.
        /// </summary>
        [Bindable(false)]
        public bool IsValid
        {
            get
            {
                return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(property => property.GetIndexParameters().Length == 0)
                    .All(property => GetValidationError(property.Name) == null);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the error of the named property, or null when it is valid.
        /// </summary>
        protected virtual string GetValidationError(string propertyName)
        {
            return null;
        }

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get { return GetValidationError(columnName); }
        }

        #endregion
    }
}
