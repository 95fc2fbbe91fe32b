/*
 * Message describing a change of one named property from an old to a new value of type T. Blank
 * names and unchanged values are rejected.
 */
namespace Quadalin.Common
{
    using System;
    using Quadalin.Attributes;

    [Author("Sample Author", Version = 1)]
    public sealed class PropertyChangedMessage<T> : Message
    {
        public PropertyChangedMessage(object source, string propertyName, T oldValue, T newValue)
            : base(source)
        {
            // A whitespace-only name also raises ArgumentNullException here.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName", "propertyName is null");
            }

            // Equality is checked only for a non-null oldValue, so null to null passes; 5 to 5
            // throws.
            if (oldValue != null && oldValue.Equals(newValue))
            {
                throw new ArgumentException("oldValue and newValue represent the same object.");
            }

            this.PropertyName = propertyName;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public string PropertyName { get; private set; }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}
