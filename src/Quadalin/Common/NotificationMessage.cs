/*
 * Messages carrying a Guid notification code and a typed payload from a source. The two-parameter
 * variant adds a required callback. A receiver calls Complete on that variant to hand a TF value
 * back through the callback supplied when the message was built.
 */
namespace Quadalin.Common
{
    using System;
    using Quadalin.Attributes;

    [Author("Sample Author", Version = 1)]
    public sealed class NotificationMessage<T, TF> : NotificationMessage<T>
    {
        private readonly Action<object, TF> _callback;

        public NotificationMessage(object source, Guid notification, T data, Action<object, TF> callback)
            : base(source, notification, data)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback is null");
            }

            this._callback = callback;
        }

        /// <summary>
        /// A null sender always throws. When TargetType is set, only a sender of exactly that type,
        /// not a subclass, may complete.
        /// </summary>
        public void Complete(object sender, TF param)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender", "sender is null");
            }

            if (this.TargetType != null && sender.GetType() != this.TargetType)
            {
                throw new InvalidOperationException("The type of the callback sender does not match the type specified in Message.TargetType.");
            }

            this._callback(sender, param);
        }
    }

    [Author("Sample Author", Version = 1)]
    public class NotificationMessage<T> : Message
    {
        public NotificationMessage(object source, Guid notification, T data)
            : base(source)
        {
            this.Notification = notification;
            this.Data = data;
        }

        /// <summary>
        /// Notification and Data are set once in the constructor and are read-only afterwards.
        /// </summary>
        public Guid Notification { get; private set; }

        public T Data { get; private set; }
    }
}
