/*
 * Holds a required source object and an optional target type. Once internal code calls MarkAsSent,
 * the target type can no longer be set, and derived classes can see that state through IsSent.
 */
using System;

using Quadalin.Attributes;

namespace Quadalin.Common
{
    [Author("John Doe", Version = 1.0)]
    [Serializable]
    public class Message
    {
        public Message(object source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source", "source is null");
            }

            this._source = source;
        }

        internal void MarkAsSent()
        {
            sent = true;
        }

        public object Source { get { return _source; } }

        public Type TargetType
        {
            get { return _targetType; }
            set
            {
                // The sent check runs before the equality check, so after sending, even assigning
                // the current value throws.
                if (sent)
                {
                    throw new InvalidOperationException("Cannot change the Message property after the Message is sent.");
                }
                else if (value != _targetType)
                {
                    _targetType = value;
                }
            }
        }

        protected bool IsSent { get { return sent; } }


        readonly object _source;
        Type _targetType;
        bool sent;
    }
}
