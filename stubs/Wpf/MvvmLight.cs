// Working replacement for GalaSoft MvvmLight, the MVVM library of 003 (the OS Recovery Tool): observable objects and
// view models, relay commands (plain and WPF), the messenger, the UI dispatcher helper and the SimpleIoc container
// with constructor injection. Only the members that 003 calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        protected bool Set<T>(string propertyName, ref T field, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }

            field = newValue;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool Set<T>(Expression<Func<T>> propertyExpression, ref T field, T newValue)
        {
            return Set(((MemberExpression)propertyExpression.Body).Member.Name, ref field, newValue);
        }

        protected bool Set<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            return Set(propertyName, ref field, newValue);
        }
    }

    public abstract class ViewModelBase : ObservableObject
    {
        /// <summary>True when the code runs inside a designer (Visual Studio, Blend) rather than the program.</summary>
        public static bool IsInDesignModeStatic => LicenseManager.UsageMode == LicenseUsageMode.Designtime;

        public bool IsInDesignMode => IsInDesignModeStatic;
    }
}

namespace GalaSoft.MvvmLight.Messaging
{
    public class PropertyChangedMessage<T>
    {
        public PropertyChangedMessage(T oldValue, T newValue, string propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
            PropertyName = propertyName;
        }

        public T OldValue { get; }

        public T NewValue { get; }

        public string PropertyName { get; }
    }

    /// <summary>Delivers a message to the actions registered for its type and token (no token: those registered without one).</summary>
    public class Messenger
    {
        private readonly List<Tuple<Type, object, object, Delegate>> _registrations = new List<Tuple<Type, object, object, Delegate>>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action) => Register(recipient, null, action);

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (_registrations)
            {
                _registrations.Add(Tuple.Create(typeof(TMessage), recipient, token, (Delegate)action));
            }
        }

        public void Send<TMessage>(TMessage message) => Send(message, null);

        public void Send<TMessage>(TMessage message, object token)
        {
            List<Action<TMessage>> actions;
            lock (_registrations)
            {
                actions = _registrations.Where(r => r.Item1 == typeof(TMessage) && Equals(r.Item3, token)).Select(r => (Action<TMessage>)r.Item4).ToList();
            }

            actions.ForEach(action => action(message));
        }
    }
}

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : System.Windows.Input.ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, bool keepTargetAlive = false)
            : this(execute, null, keepTargetAlive)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute, bool keepTargetAlive = false)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public virtual event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public virtual void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace GalaSoft.MvvmLight.CommandWpf
{
    using System.Windows.Input;

    /// <summary>A relay command whose CanExecuteChanged follows WPF's CommandManager.</summary>
    public class RelayCommand : Command.RelayCommand
    {
        public RelayCommand(Action execute, bool keepTargetAlive = false)
            : base(execute, keepTargetAlive)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute, bool keepTargetAlive = false)
            : base(execute, canExecute, keepTargetAlive)
        {
        }

        public override event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public override void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute, bool keepTargetAlive = false)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }
}

namespace GalaSoft.MvvmLight.Threading
{
    /// <summary>Runs actions on the UI thread's dispatcher, which <see cref="Initialize"/> takes from the calling (UI) thread.</summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize()
        {
            if (UIDispatcher == null || !UIDispatcher.Thread.IsAlive)
            {
                UIDispatcher = Dispatcher.CurrentDispatcher;
            }
        }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher == null || UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UIDispatcher.BeginInvoke(action);
            }
        }

        public static DispatcherOperation RunAsync(Action action) => UIDispatcher.BeginInvoke(action);
    }
}

namespace GalaSoft.MvvmLight.Ioc
{
    using CommonServiceLocator;

    /// <summary>
    /// Holds one instance of each registered type, made on first request: by the factory given, else through the
    /// type's public constructor with its parameters resolved from the container.
    /// </summary>
    public class SimpleIoc : IServiceLocator
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TClass>()
            where TClass : class => Register<TClass, TClass>();

        public void Register<TInterface, TClass>()
            where TInterface : class
            where TClass : class, TInterface => Register(typeof(TInterface), () => Create(typeof(TClass)));

        public void Register<TClass>(Func<TClass> factory)
            where TClass : class => Register(typeof(TClass), factory);

        public TService GetInstance<TService>() => (TService)GetInstance(typeof(TService));

        public object GetInstance(Type serviceType)
        {
            Func<object> factory;
            lock (_factories)
            {
                if (_instances.TryGetValue(serviceType, out object instance))
                {
                    return instance;
                }

                if (!_factories.TryGetValue(serviceType, out factory))
                {
                    throw new ActivationException("Type not registered: " + serviceType.FullName);
                }
            }

            object made = factory();
            lock (_factories)
            {
                if (!_instances.TryGetValue(serviceType, out object first))
                {
                    _instances[serviceType] = first = made;
                }

                return first;
            }
        }

        public object GetInstance(Type serviceType, string key) => GetInstance(serviceType);

        public TService GetInstance<TService>(string key) => GetInstance<TService>();

        public IEnumerable<object> GetAllInstances(Type serviceType) => new[] { GetInstance(serviceType) };

        public IEnumerable<TService> GetAllInstances<TService>() => new[] { GetInstance<TService>() };

        public object GetService(Type serviceType) => GetInstance(serviceType);

        private void Register(Type type, Func<object> factory)
        {
            lock (_factories)
            {
                _factories[type] = factory;
            }
        }

        private object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray());
        }
    }
}
