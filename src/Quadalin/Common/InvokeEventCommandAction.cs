/*
 * Trigger action that runs an ICommand when its trigger fires. The command is the Command property
 * if that is set. Otherwise it is found by reflection as a public property named CommandName on
 * the associated element's DataContext. The argument is the trigger's event parameter when
 * PassEventArgsToCommand is true, and CommandParameter otherwise. The command runs only if
 * CanExecute accepts that argument.
 */
namespace Quadalin.Common
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Interactivity;
    using System.Windows.Input;
    using Quadalin.Attributes;

    [Author("Sample Author", Version = 1)]
    public sealed class InvokeEventCommandAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty CommandParameterProperty;

        static InvokeEventCommandAction()
        {
            // These are dependency properties, so Command and CommandParameter can be binding
            // targets; null metadata leaves both defaults at null.
            CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeEventCommandAction), null);
            CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(InvokeEventCommandAction), null);
        }

        public InvokeEventCommandAction()
        {
        }

        protected override void Invoke(object parameter)
        {
            // The command is resolved again on every firing, so a changed Command or DataContext
            // is picked up.
            var command = this.ResolveCommand();
            // Example: with PassEventArgsToCommand true, a Click trigger passes its event args and
            // CommandParameter is ignored.
            var commandParameter = this.PassEventArgsToCommand ? parameter : this.CommandParameter;

            if (command != null && command.CanExecute(commandParameter))
            {
                command.Execute(commandParameter);
            }
        }

        /// <summary>
        /// Command takes precedence over CommandName. The result is null when no element is
        /// attached, DataContext or CommandName is null, or the named property is missing or not of
        /// an ICommand type.
        /// </summary>
        private ICommand ResolveCommand()
        {
            ICommand command = null;

            if (this.Command != null)
            {
                command = this.Command;
            }
            else
            {
                if (AssociatedObject != null)
                {
                    var dataContext = this.AssociatedObject.DataContext;

                    if (dataContext != null)
                    {
                        if (this.CommandName != null)
                        {
                            var propertyInfo = dataContext.GetType().GetProperty(this.CommandName);

                            // The type check keeps the cast below from throwing; the property's
                            // value may still be null, which Invoke then skips.
                            if (propertyInfo != null && typeof(ICommand).IsAssignableFrom(propertyInfo.PropertyType))
                            {
                                command = (ICommand)propertyInfo.GetValue(dataContext, null);
                            }
                        }
                    }
                }
            }

            return command;
        }

        /// <summary>
        /// CommandName is a plain CLR property, so unlike Command it cannot be a binding target.
        /// </summary>
        [DefaultValue(null)]
        public string CommandName { get; set; }

        /// <summary>
        /// PassEventArgsToCommand is a plain CLR property and cannot be bound either.
        /// </summary>
        [DefaultValue(false)]
        public bool PassEventArgsToCommand { get; set; }

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }
            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }
    }
}
