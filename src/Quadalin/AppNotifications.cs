/*
 * Defines typed message-box notifications: each public static field of AppNotifications wraps a
 * private method that builds an error text and shows it with the product name as the caption.
 * AppNotification<T> and AppNotification only adapt their delegate and parameter to
 * AppNotificationBase, which stores one Func<object, bool?> and calls it from Show. Callers invoke
 * Show on a field, and the result is true when the box returns OK and null otherwise. The caption
 * is read once by the static constructor, which runs before any field's delegate can be called.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

using Quadalin.Attributes;

namespace Quadalin
{
    [Author("Sam Porter", Version = 1.0)]
    internal class AppNotification<T> : AppNotificationBase
    {
        /// <summary>
        /// Casts the boxed argument back to T before calling the typed delegate, so a null argument
        /// only gets through when T is a reference or nullable type.
        /// </summary>
        public AppNotification(Func<T, bool?> function)
            : base(o => function((T)o))
        { }

        /// <summary>
        /// Boxes the typed argument so the shared object-based base path can carry it.
        /// </summary>
        public bool? Show(T param)
        {
            return Show((object)param);
        }
    }

    [Author("Sam Porter", Version = 1.0)]
    internal class AppNotification : AppNotificationBase
    {
        public AppNotification(Func<bool?> function)
            : base(function)
        { }

        /// <summary>
        /// Passes null because the base adapter for Func&lt;bool?&gt; ignores its argument.
        /// </summary>
        public bool? Show()
        {
            return Show(null);
        }
    }

    [Author("Sam Porter", Version = 1.0)]
    internal abstract class AppNotificationBase
    {
        /// <summary>
        /// Adapts a parameterless delegate by wrapping it in a lambda that discards the object
        /// argument.
        /// </summary>
        protected AppNotificationBase(Func<bool?> function) : this(param => function()) { }
        protected AppNotificationBase(Func<object, bool?> function)
        {
            if (function == null)
                throw new ArgumentNullException("function");
            _function = function;
        }

        /// <summary>
        /// Virtual so a subclass can change how the stored delegate is invoked.
        /// </summary>
        protected virtual bool? Show(object param)
        {
            return _function(param);
        }

        private readonly Func<object, bool?> _function;
    }

    [Author("Sam Porter", Version = 1.0)]
    internal static class AppNotifications
    {
        #region Application errors

        /// <summary>
        /// Param (string): message to be displayed.
        /// </summary>
        public static readonly AppNotification<string> ApplicationError = new AppNotification<string>(ApplicationErrorExe);

        /// <summary>
        /// Param (string): path to the file.
        /// </summary>
        public static readonly AppNotification<string> FileNotFoundError = new AppNotification<string>(FileNotFoundErrorExe);

        /// <summary>
        /// Param (string): path to the file.
        /// </summary>
        public static readonly AppNotification<string> MissingFileError = new AppNotification<string>(MissingFileErrorExe);

        /// <summary>
        /// Param (string): system message.
        /// </summary>
        public static readonly AppNotification<string> SettingsCorruptedError = new AppNotification<string>(SettingsCorruptedErrorExe);

        /// <summary>
        /// Param (string): inner exception message.
        /// </summary>
        public static readonly AppNotification<string> UserDataCorruptedError = new AppNotification<string>(UserDataCorruptedErrorExe);

        #endregion

        #region Application errors

        /// <summary>
        /// Shows the text unchanged; returns true for an OK result and null for anything else,
        /// never false.
        /// </summary>
        private static bool? ApplicationErrorExe(string msg)
        {
            return MessageBox.Show(msg, AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.OK
                ? (bool?)true
                : null;
        }

        private static bool? FileNotFoundErrorExe(string path)
        {
            var msg = "The file or folder does not exist." + Environment.NewLine + "File: " + path;
            return MessageBox.Show(msg, AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.OK
                ? (bool?)true
                : null;
        }

        private static bool? MissingFileErrorExe(string param)
        {
            var msg = string.Format("The '{0}' file is missing and the action can't be completed.", param);
            return MessageBox.Show(msg, AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.OK
                ? (bool?)true
                : null;
        }

        /// <summary>
        /// A null message appends nothing; otherwise its line feeds are removed and it follows a
        /// blank line. For example, "Bad\nxml" appends "\n\nBadxml".
        /// </summary>
        private static bool? SettingsCorruptedErrorExe(string param)
        {
            var error = param == null
              ? String.Empty
              : String.Concat("\n\n", param.Replace("\n", String.Empty));
            var msg = "Your preferences file is corrupted and " + AppName + " is unable to recover your settings." + error;
            return MessageBox.Show(msg, AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.OK
                ? (bool?)true
                : null;
        }

        /// <summary>
        /// Builds its appended detail the same way as the settings message, so a null inner message
        /// adds no detail.
        /// </summary>
        private static bool? UserDataCorruptedErrorExe(string param)
        {
            var error = param == null
              ? String.Empty
              : String.Concat("\n\n", param.Replace("\n", String.Empty));
            var msg = AppName + " could not restore your last session because the user data file is invalid or corrupted." + error;
            return MessageBox.Show(msg, AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.OK
                ? (bool?)true
                : null;
        }

        #endregion

        /// <summary>
        /// Read by every message method, both as the caption and within some texts; it is set only
        /// in the static constructor.
        /// </summary>
        private static readonly string AppName;

        /// <summary>
        /// Uses the entry assembly's AssemblyProductAttribute when one exists and falls back to the
        /// assembly's simple name. An entry assembly is required, because a null one makes this
        /// initializer throw.
        /// </summary>
        static AppNotifications()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            var attrs = entryAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), inherit: true);
            AppName = attrs.Length > 0
                ? ((AssemblyProductAttribute)attrs[0]).Product
                : entryAssembly.GetName().Name;
        }
    }
}
