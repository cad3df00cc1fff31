/*
 * Lets model classes keep property values that notify an owning BaseModel by name.
 * ModelDependencyProperty<T> stores a value, fires a veto-able before event and an after event,
 * and raises PropertyChanged on its owner for every alias name.
 * AggregatedModelDependencyProperty<T> computes its value on demand and relays changes: when an
 * owner of one of its dependencies reports the dependency's default name, it notifies its own
 * owner under its own name. Dependencies must have their owner registered before an aggregate is
 * built on them. NameReaderExtensions turns lambda expressions into member names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using EldeNo.Model;

namespace EldeNo.Tools
{
    public class BeforeModelDependencyPropertyChangedEventArgs<T> : EventArgs
    {
        public readonly T NewValue;
        /// <summary>
        /// Setting this to false from a BeforePropertyChanged handler cancels the change in Set.
        /// </summary>
        public bool AcceptChanged = true;

        public BeforeModelDependencyPropertyChangedEventArgs(T newValue)
        {
            this.NewValue = newValue;
        }
    }

    public class AfterModelDependencyPropertyChangedEventArgs<T> : EventArgs
    {
        public readonly T OldValue;

        public AfterModelDependencyPropertyChangedEventArgs(T oldValue)
        {
            this.OldValue = oldValue;
        }
    }


    /// <summary>
    /// contains an Owner BaseModel
    /// </summary>
    public abstract class ModelDependencyProperty
    {

        /// <summary>
        /// Set once through RegisterOwner; a second registration throws.
        /// </summary>
        public BaseModel Owner { get; private set; }

        public void RegisterOwner(BaseModel owner)
        {
            if (Owner != null)
                throw new Exception("Only one owner can be declared per DependencyProperty");

            Owner = owner;
        }

        public abstract string DefaultName { get; }

        public abstract void Destroy();
    }

    /// <summary>
    /// calculates the value using getUpdatedValue, and notifies ownwer that the dependencies have been updated
    /// </summary>
    public class AggregatedModelDependencyProperty<T> : ModelDependencyProperty
    {

        /// <summary>
        /// Each entry's Owner must already be set when the constructor runs, since it subscribes to
        /// that owner's PropertyChanged.
        /// </summary>
        readonly ModelDependencyProperty[] _dependencies;
        readonly string _name;
        /// <summary>
        /// Recomputes the value on each call; nothing is cached.
        /// </summary>
        public readonly Func<T> Get;

        public override string DefaultName => _name;

        /// <summary>
        /// Unsubscribes from every dependency owner; call this when the aggregate is discarded so
        /// the owners stop holding it.
        /// </summary>
        public override void Destroy()
        {
            foreach (var dependency in _dependencies)
            {
                if (dependency.Owner != null)
                    dependency.Owner.PropertyChanged -= Owner_PropertyChanged;
            }
        }

        public AggregatedModelDependencyProperty(string name, Func<T> getUpdatedValue, params ModelDependencyProperty[] dependencies)
        {
            _name = name;
            Get = getUpdatedValue;
            _dependencies = dependencies;

            // The names are assigned before this check, but no instance is returned when it
            // throws.
            if (dependencies.Length == 0)
                throw new Exception("No dependencyNames Name given");

            foreach (var dependency in _dependencies)
            {
                dependency.Owner.PropertyChanged += Owner_PropertyChanged;
            }
        }

        /// <summary>
        /// Only each dependency's DefaultName is matched, so a change raised under one of its other
        /// alias names does not refresh the aggregate.
        /// </summary>
        void Owner_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool isDependency = false;
            foreach (var dependency in _dependencies)
            {
                if (dependency.DefaultName == e.PropertyName)
                    isDependency = true;
            }

            if (isDependency)
                Owner?.NotifyPropertyChanged(_name);
        }
    }

    /// <summary>
    /// checks if value was changed, notifies ownder, calls events
    /// </summary>
    public class ModelDependencyProperty<T> : ModelDependencyProperty
    {
        T _currentValue;

        readonly string[] _names;

        public event EventHandler<BeforeModelDependencyPropertyChangedEventArgs<T>> BeforePropertyChanged;
        public event EventHandler<AfterModelDependencyPropertyChangedEventArgs<T>> AfterPropertyChanged;

        /// <summary>
        /// An empty name matches too, as PropertyChanged uses it to mean all properties changed.
        /// </summary>
        public bool CheckPropertyName(string propertyName)
        {
            return propertyName == string.Empty || _names.Any(name => name == propertyName);
        }

        /// <summary>
        /// The first constructor name is the default; the constructor ensures at least one exists.
        /// </summary>
        public override string DefaultName => _names[0];

        /// <summary>
        /// Removes every subscriber of both events, logging instead of throwing if one removal
        /// fails.
        /// </summary>
        public override void Destroy()
        {
            if (this.BeforePropertyChanged != null)
            {
                foreach (Delegate d in this.BeforePropertyChanged.GetInvocationList())
                {
                    try
                    {
                        var z = (EventHandler<BeforeModelDependencyPropertyChangedEventArgs<T>>)d;
                        this.BeforePropertyChanged -= z;
                    }
                    catch (Exception ex)
                    {
                        DebugUtil.LogError("ModelDependencyProperty->Destroy, exception:" + ex.Message + ", stack:" + ex.StackTrace);
                    }
                }
            }

            if (this.AfterPropertyChanged != null)
            {
                foreach (Delegate d in this.AfterPropertyChanged.GetInvocationList())
                {
                    try
                    {
                        var z = (EventHandler<AfterModelDependencyPropertyChangedEventArgs<T>>)d;
                        this.AfterPropertyChanged -= z;
                    }
                    catch (Exception ex)
                    {
                        DebugUtil.LogError("ModelDependencyProperty->Destroy, exception:" + ex.Message + ", stack:" + ex.StackTrace);
                    }
                }
            }
        }

        public ModelDependencyProperty(params string[] names)
        {
            _names = names;

            if (names.Length == 0)
                throw new Exception("No ModelDependencyProperty Name given");
        }

        /// <summary>
        /// Sets the starting value without comparing, raising events or notifying the owner;
        /// returns this for chaining.
        /// </summary>
        public ModelDependencyProperty<T> SetDefault(T value)
        {
            _currentValue = value;
            return this;
        }

        /// <summary>
        /// Order: skip if equal, let BeforePropertyChanged veto, store the value, notify the owner
        /// under each name, then raise AfterPropertyChanged with the old value.
        /// </summary>
        public void Set(T value)
        {
            if (Compare(value))
                return;

            if(BeforePropertyChanged != null)
            {
                var z = new BeforeModelDependencyPropertyChangedEventArgs<T>(value);
                BeforePropertyChanged(this, z);
                if (!z.AcceptChanged)
                    return;

                value = z.NewValue;
            }

            T old = this._currentValue;
            _currentValue = value;
            NotifyOwner();
            AfterPropertyChanged?.Invoke(this, new AfterModelDependencyPropertyChangedEventArgs<T>(old));

        }

        public T Get()
        {
            return _currentValue;
        }

        /// <summary>
        /// True when both values are null or the current value Equals the new one, so setting an
        /// equal value raises nothing.
        /// </summary>
        bool Compare(T value)
        {
            if (value == null && _currentValue == null)
                return true;
            if (value == null && _currentValue != null || value != null && _currentValue == null)
                return false;

            return _currentValue.Equals(value);
        }

        void NotifyOwner()
        {
            if (Owner == null)
                return;

            foreach (var name in _names)
            {
                Owner.NotifyPropertyChanged(name);
            }
        }
    }

    public static class NameReaderExtensions
    {
        private const string ExpressionCannotBeNullMessage = "The expression cannot be null.";
        private const string InvalidExpressionMessage = "Invalid expression.";

        /// <summary>
        /// For x =&gt; x.Name returns "Name"; a value-type member is wrapped in a conversion to
        /// object and is handled through the unary branch.
        /// </summary>
        public static string GetName<T>(this T instance, Expression<Func<T, object>> expression)
        {
            return GetName(expression.Body);
        }

        public static object GetValue<T>(this T instance, Expression<Func<T, object>> expression)
        {
            // Compiles the expression on every call before invoking it on the instance.
            return expression.Compile()(instance);
        }

        public static List<string> GetNames<T>(this T instance, params Expression<Func<T, object>>[] expressions)
        {
            return expressions.Select(cExpression => GetName(cExpression.Body)).ToList();
        }

        public static string GetName<T>(this T instance, Expression<Action<T>> expression)
        {
            return GetName(expression.Body);
        }


        private static string GetName(Expression expression)
        {
            if (expression == null)
                throw new ArgumentException(ExpressionCannotBeNullMessage);

            if (expression is MemberExpression)
            {
                MemberExpression memberExpression = (MemberExpression)expression;
                return memberExpression.Member.Name;
            }

            if (expression is MethodCallExpression)
            {
                MethodCallExpression methodCallExpression = (MethodCallExpression)expression;
                return methodCallExpression.Method.Name;
            }

            if (expression is UnaryExpression)
            {
                UnaryExpression unaryExpression = (UnaryExpression)expression;
                return GetName(unaryExpression);
            }

            throw new ArgumentException(InvalidExpressionMessage);
        }

        /// <summary>
        /// Reads the name under a conversion node: a method call gives the method name, anything
        /// else is treated as a member access.
        /// </summary>
        private static string GetName(UnaryExpression unaryExpression)
        {
            if (unaryExpression.Operand is MethodCallExpression)
            {
                MethodCallExpression methodExpression = (MethodCallExpression)unaryExpression.Operand;
                return methodExpression.Method.Name;
            }

            return ((MemberExpression)unaryExpression.Operand).Member.Name;
        }
    }
}
