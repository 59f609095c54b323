/*
 * Base class for view models. It captures the constructing thread's dispatcher and raises
 * PropertyChanged on that thread, marshalling synchronously when a setter runs on another thread.
 * Derived classes can silence notifications by overriding EnablePropertyChanged, or opt in to
 * exceptions for misspelled property names. A static OnCommand helper runs a command from a table
 * of guard and action pairs.
 */
using System;
using System.Collections.Generic;

namespace PreCad.ViewModel
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows.Threading;

    class ViewModelBase : INotifyPropertyChanged
    {
        public virtual bool EnablePropertyChanged { get; } = true;
        public virtual string DisplayName { get; protected set; } = "";
        public ViewModelBase()
        {
            this.EventDispatcher = Dispatcher.CurrentDispatcher;
        }

        protected Dispatcher EventDispatcher { get; }

        protected bool IsUiThreadAccess
        {
            get
            {
                return EventDispatcher?.Thread == Thread.CurrentThread;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (!EnablePropertyChanged) return;
            // Names are looked up through TypeDescriptor on this instance. A missing name throws
            // only when ThrowOnInvalidPropertyName is overridden to return true; otherwise it is
            // ignored.
            VerifyPropertyName(propertyName);

            if (IsUiThreadAccess)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                // Invoke blocks the calling thread until the handlers have run on the dispatcher
                // thread.
                EventDispatcher?.Invoke(() =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                });
            }
        }

        public void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;
                if (ThrowOnInvalidPropertyName)
                {
                    throw new Exception(msg);
                }
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        /// <summary>
        /// Each table entry pairs a guard with an action. With checkOnly, the guard's result is
        /// returned. Otherwise the guard is evaluated again, the action runs only if it returns
        /// true, and the result reports whether the action ran. A null or unknown command returns
        /// false.
        /// </summary>
        static public bool OnCommand(string cmd, bool checkOnly, Dictionary<string, (Func<bool>, Action)> Actions)
        {
            if (cmd == null) return false;
            if (!Actions.TryGetValue(cmd, out var tuple)) return false;
            if (checkOnly)
            {
                return tuple.Item1();
            }
            else
            {
                bool r = tuple.Item1();
                if (r)
                {
                    tuple.Item2();
                    return true;
                }
                return false;
            }
        }
    }
}
