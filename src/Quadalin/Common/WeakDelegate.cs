namespace Quadalin.Common
{
    using System;
    using System.Reflection;

    public sealed class WeakDelegate : WeakDelegate<Delegate>
    {
        public WeakDelegate(Delegate callback)
            : base(callback)
        {
        }
    }

    /// <summary>
    /// Holds a delegate's target weakly and its method strongly so it can be rebuilt later. T must
    /// be Delegate or a subclass; the static constructor throws otherwise.
    /// </summary>
    public class WeakDelegate<T> : WeakReference
        where T : class
    {
        private readonly Type type;

        private readonly MethodInfo _method;

        static WeakDelegate()
        {
            if (typeof(T) != typeof(Delegate) && !typeof(T).IsSubclassOf(typeof(Delegate)))
            {
                throw new InvalidOperationException(typeof(T).Name + " is not a delegate type.");
            }
        }

        /// <summary>
        /// For a static method callback.Target is null, so the weak reference is never alive.
        /// </summary>
        public WeakDelegate(Delegate callback)
            : base(callback.Target)
        {
            if (callback.GetType() != typeof(T) && !callback.GetType().IsSubclassOf(typeof(T)))
            {
                throw new ArgumentException("Type mismatch. The type of the specified argument does not match the type of a type parameter T.");
            }

            this.type = callback.GetType();
            this._method = callback.Method;
        }

        /// <summary>
        /// Returns null when an instance method's target has been collected; callers must check for
        /// this before invoking.
        /// </summary>
        public T CreateDelegate()
        {
            T action = null;

            if (this.Method.IsStatic)
            {
                action = Delegate.CreateDelegate(this.type, this._method) as T;

                // The method is static, so its target will always be null and we don't need to check if the target is still alive.
                // The only thing we need a WeakReference for is to make sure it doesn't prevent the garbage collector from removing it's declaring class from memory
                // when it's no longer needed.
            }
            else if (this.IsAlive)
            {
                action = Delegate.CreateDelegate(this.type, this.Target, this._method) as T;
            }

            return action;
        }

        public new object Target
        {
            get
            {
                return base.Target;
            }
        }

        public MethodInfo Method
        {
            get
            {
                return this._method;
            }
        }
    }
}
