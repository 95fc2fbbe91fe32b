namespace Quadalin.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Quadalin.Attributes;

    /// <summary>
    /// Process-wide message bus keyed by message type. Each entry pairs a token with a weak
    /// delegate, so registering never keeps a recipient alive; dead entries are swept later on the
    /// dispatcher at idle priority, or at once on a thread that has no dispatcher.
    /// </summary>
    [Author("Sample Author", Version = 1)]
    public sealed class Messenger
    {
        private static readonly Messenger _default;
        /// <summary>
        /// Key is the message Type; each list holds (token, delegate) pairs. A type key is removed
        /// once its list becomes empty.
        /// </summary>
        private readonly Dictionary<object, List<KeyValuePair<object, WeakDelegate>>> cache;
        private readonly object locker = new object();
        private bool isCleanupPending;

        static Messenger()
        {
            _default = new Messenger();
        }

        private Messenger()
        {
            this.cache = new Dictionary<object, List<KeyValuePair<object, WeakDelegate>>>();
        }

        /// <summary>
        /// Throws if the same target and method are already registered for this message type,
        /// whatever the token. A null token means the untokened channel.
        /// </summary>
        public void Register<TMessage>(object token, Action<TMessage> responseAction)
            where TMessage : Message
        {
            if (responseAction == null)
            {
                throw new ArgumentNullException("responseAction", "responseAction is null");
            }

            var requestCleanup = false;

            lock (this.locker)
            {
                // First, we need to get a list that will hold all the registered methods.
                List<KeyValuePair<object, WeakDelegate>> list;
                var type = typeof(TMessage);

                this.cache.TryGetValue(type, out list); // If it doesn't exist, this method will set list to null.

                if (list != null)
                {
                    // We need to check if responseAction has been registered before.
                    if (list.Any(action => action.Value.Target == responseAction.Target && action.Value.Method == responseAction.Method))
                    {
                        throw new ArgumentException("The specified response action is already registered.", "responseAction");
                    }

                    // If the method (or a closure - an anonymous method with variables defined outside it) is not static, then a target can have already expired.
                    // For target to expire only the anonymous class that encapsulates variables has to expire and not the closure itself.
                    if (list.Any(action => !action.Value.IsAlive && !action.Value.Method.IsStatic))
                    {
                        requestCleanup = true;
                    }
                }
                else
                {
                    this.cache.Add(type, new List<KeyValuePair<object, WeakDelegate>>());
                }

                this.cache[type].Add(new KeyValuePair<object, WeakDelegate>(token, new WeakDelegate(responseAction)));
            }

            // Called outside the lock, so the sweep is only queued and never runs while the lock
            // is held.
            if (requestCleanup)
            {
                this.RequestCleanup();
            }
        }

        public void Register<TMessage>(Action<TMessage> responseAction)
            where TMessage : Message
        {
            this.Register(null, responseAction);
        }

        /// <summary>
        /// Removes every registration whose target is recipient, across all message types and
        /// tokens. Keys are copied first because emptied types are removed from the cache inside
        /// the loop.
        /// </summary>
        public void Unregister(object recipient)
        {
            if (recipient == null)
            {
                throw new ArgumentNullException("recipient", "recipient is null");
            }

            lock (this.locker)
            {
                List<KeyValuePair<object, WeakDelegate>> list;

                // This way we're removing only delegates targeting recipient.
                foreach (var type in this.cache.Keys.ToList())
                {
                    this.cache.TryGetValue(type, out list);

                    for (var i = list.Count - 1; i > -1; i--)
                    {
                        if (list[i].Value.Target == recipient)
                        {
                            list.RemoveAt(i);
                        }
                    }

                    if (list.Count == 0)
                    {
                        this.cache.Remove(type);
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first entry with an equal token, target and method. Unknown types are
        /// ignored.
        /// </summary>
        public void Unregister<TMessage>(object token, Action<TMessage> responseAction)
            where TMessage : Message
        {
            if (responseAction == null)
            {
                throw new ArgumentNullException("responseAction", "responseAction is null");
            }

            lock (this.locker)
            {
                List<KeyValuePair<object, WeakDelegate>> list;
                var type = typeof(TMessage);

                // If the message type or even token has not been registered, we don't do anything.
                if (!this.cache.ContainsKey(type))
                {
                    return;
                }

                this.cache.TryGetValue(type, out list);

                for (var i = 0; i < list.Count; i++)
                {
                    if (list[i].Key == token)
                    {
                        if (list[i].Value.Method == responseAction.Method && list[i].Value.Target == responseAction.Target)
                        {
                            list.RemoveAt(i);
                            break;
                        }
                    }
                }

                // The list is empty, remove the list of actions from the cache. This way we're making sure that
                // this.cache will not contain keys with no value.
                if (list.Count == 0)
                {
                    this.cache.Remove(type);
                }
            }
        }

        public void Unregister<TMessage>(Action<TMessage> responseAction)
            where TMessage : Message
        {
            this.Unregister(null, responseAction);
        }

        /// <summary>
        /// Removes all entries for this type whose token equals token (compared by reference) and
        /// whose target is recipient.
        /// </summary>
        public void Unregister<TMessage>(object recipient, object token)
            where TMessage : Message
        {
            if (recipient == null)

            {
                throw new ArgumentNullException("recipient", "recipient is null");
            }

            lock (this.locker)
            {
                List<KeyValuePair<object, WeakDelegate>> list;
                var type = typeof(TMessage);

                if (!this.cache.ContainsKey(type))
                {
                    return;
                }

                this.cache.TryGetValue(type, out list);

                for (var i = list.Count - 1; i > -1; i--)
                {
                    if (list[i].Key == token)
                    {
                        if (list[i].Value.Target == recipient)
                        {
                            list.RemoveAt(i);
                        }
                    }
                }

                if (list.Count == 0)
                {
                    this.cache.Remove(type);
                }
            }
        }

        public void Unregister<TMessage>(object recipient)
            where TMessage : Message
        {
            this.Unregister<TMessage>(recipient, null);
        }

        /// <summary>
        /// Delivers only to entries whose token equals token by reference, so a null token reaches
        /// only untokened registrations. Handlers run while the lock is held.
        /// </summary>
        public void Send<TMessage>(TMessage message, object token)
            where TMessage : Message
        {
            if (message == null)
            {
                throw new ArgumentNullException("message", "message is null");
            }

            // This way we're allowing to delay the cache clean up - we're setting an indicator that the operation is required
            // instead of issuing the cleanup immediately, which can be an expensive operation.
            var requestCleanup = false;

            lock (this.locker)
            {
                List<KeyValuePair<object, WeakDelegate>> list;
                var type = typeof(TMessage);

                if (!this.cache.ContainsKey(type))
                {
                    return;
                }

                this.cache.TryGetValue(type, out list);

                // Iterates backwards over a copy, so a handler that registers or unregisters
                // entries does not shift the ones still to be visited.
                list = list.ToList();
                for (var i = list.Count - 1; i > -1; i--)
                {
                    if (list[i].Key != token)
                    {
                        continue;
                    }

                    var weakDelegate = list[i].Value;

                    if (!weakDelegate.IsAlive && !weakDelegate.Method.IsStatic)
                    {
                        requestCleanup = true;
                        continue;
                    }

                    // In case the message is targeting some specific type, we don't want it to reach unwanted destinations.
                    if (message.TargetType != null && weakDelegate.Method.ReflectedType != message.TargetType)
                    {
                        continue;
                    }

                    var action = weakDelegate.CreateDelegate();

                    // We're making sure that the action can be executed only in the owners thread denoted by the Dispatcher property of the owner.
                    if (!(action.Target is DispatcherObject))
                    {
                        message.MarkAsSent();
                        action.DynamicInvoke(message);
                    }
                    else
                    {
                        message.MarkAsSent();
                        ((DispatcherObject)action.Target).Dispatcher.BeginInvoke(
                            new Action(() => action.DynamicInvoke(message)),
                            DispatcherPriority.Normal);
                    }
                }
            }

            if (requestCleanup)
            {
                this.RequestCleanup();
            }
        }

        public void Send<TMessage>(TMessage message)
            where TMessage : Message
        {
            this.Send(message, null);
        }

        /// <summary>
        /// The pending flag stops a second sweep from being queued while one is waiting. The sweep
        /// runs on the dispatcher of whichever thread asked for it, or at once on a thread that
        /// has none, where a new dispatcher would never run it.
        /// </summary>
        private void RequestCleanup()
        {
            if (this.isCleanupPending)
            {
                return;
            }

            var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher == null)
            {
                this.CleanupCore();
                return;
            }

            this.isCleanupPending = true;

            dispatcher.BeginInvoke(
                new Action(() =>
                {
                    this.CleanupCore();
                    this.isCleanupPending = false;
                }),
                DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Removes every entry whose target has been collected. Static handlers, whose target is
        /// always null, stay.
        /// </summary>
        private void CleanupCore()
        {
            lock (this.locker)
            {
                var types = this.cache.Keys;

                for (var j = types.Count - 1; j > -1; j--)
                {
                    var list = this.cache[types.ElementAt(j)];

                    for (var i = list.Count - 1; i > -1; i--)
                    {
                        var weakDelegate = list[i].Value;

                        if (weakDelegate.IsAlive || weakDelegate.Method.IsStatic)
                        {
                            continue;
                        }

                        list.RemoveAt(i);
                    }

                    // The list is empty, which means that we can remove this type key from the cache as well.
                    if (list.Count == 0)
                    {
                        this.cache.Remove(types.ElementAt(j));
                    }
                }
            }
        }

        public static Messenger Default
        {
            get
            {
                return _default;
            }
        }
    }
}
