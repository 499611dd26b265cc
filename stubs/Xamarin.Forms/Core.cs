// Stand-in for Xamarin.Forms: BindableObject/BindableProperty, Element tree, bindings, templates, commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public sealed class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public object DefaultValue { get; private set; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
        {
            return new BindableProperty { PropertyName = propertyName, ReturnType = returnType, DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null) };
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, BindingBase> bindings = new Dictionary<string, BindingBase>();
        object inheritedContext;
        object explicitContext;
        bool hasExplicitContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get { return hasExplicitContext ? explicitContext : inheritedContext; }
            set
            {
                var old = BindingContext;
                hasExplicitContext = true;
                explicitContext = value;
                if (!ReferenceEquals(old, value))
                    ContextChanged();
            }
        }

        internal void SetInheritedBindingContext(object value)
        {
            var old = BindingContext;
            inheritedContext = value;
            if (!hasExplicitContext && !ReferenceEquals(old, value))
                ContextChanged();
        }

        void ContextChanged()
        {
            foreach (var pair in bindings.ToList())
                pair.Value.Apply(this, pair.Key);
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
        }

        protected T Get<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
        {
            return values.TryGetValue(name, out var value) ? (T)value : defaultValue;
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            SetCore(name, value, true);
        }

        internal object GetValue(string name, object defaultValue)
        {
            return values.TryGetValue(name, out var value) ? value : defaultValue;
        }

        internal void SetCore(string name, object value, bool clearBinding)
        {
            if (clearBinding && bindings.TryGetValue(name, out var binding))
            {
                binding.Detach();
                bindings.Remove(name);
            }
            var old = values.TryGetValue(name, out var stored) ? stored : FindProperty(GetType(), name)?.GetValue(this);
            if (Equals(old, value))
                return;
            values[name] = value;
            OnValueChanged(name, old, value);
            OnPropertyChanged(name);
        }

        internal virtual void OnValueChanged(string name, object oldValue, object newValue)
        {
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property;
            }
            return null;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public object GetValue(BindableProperty property)
        {
            return GetValue(property.PropertyName, property.DefaultValue);
        }

        public void SetValue(BindableProperty property, object value)
        {
            SetCore(property.PropertyName, value, true);
        }

        public void ClearValue(BindableProperty property)
        {
            SetCore(property.PropertyName, property.DefaultValue, false);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (bindings.TryGetValue(targetProperty.PropertyName, out var old))
                old.Detach();
            binding = binding.Clone();
            binding.TargetProperty = targetProperty;
            bindings[targetProperty.PropertyName] = binding;
            binding.Apply(this, targetProperty.PropertyName);
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path)
        {
            self.SetBinding(targetProperty, new Binding(path));
        }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        /// <summary>
        /// Mode is kept but not acted on: every binding here carries values from source to target
        /// only and keeps updating, while Xamarin.Forms writes TwoWay and OneWayToSource changes
        /// back to the source and reads a OneTime binding once.
        /// </summary>
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        internal BindableProperty TargetProperty;
        internal abstract BindingBase Clone();
        internal abstract void Apply(BindableObject target, string name);
        internal abstract void Detach();
    }

    public sealed class Binding : BindingBase
    {
        readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        internal override BindingBase Clone()
        {
            return new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source);
        }

        internal object Evaluate(object source, Action changed, Type targetType)
        {
            var value = source;
            // The path is split on dots only, so a part with an indexer such as Items[0] finds no
            // property and gives null; Xamarin.Forms binding paths accept indexers.
            var parts = string.IsNullOrEmpty(Path) || Path == "." ? new string[0] : Path.Split('.');
            foreach (var part in parts)
            {
                if (value == null)
                    break;
                if (changed != null && value is INotifyPropertyChanged notify)
                {
                    var name = part;
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                            changed();
                    };
                    notify.PropertyChanged += handler;
                    subscriptions.Add((notify, handler));
                }
                value = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance)?.GetValue(value);
            }
            if (Converter != null)
                value = Converter.Convert(value, targetType, ConverterParameter, CultureInfo.CurrentUICulture);
            // StringFormat is applied whatever the target's type; Xamarin.Forms applies it only
            // when the target property is a string.
            if (StringFormat != null)
                value = string.Format(StringFormat, value);
            return value;
        }

        internal override void Apply(BindableObject target, string name)
        {
            Detach();
            var source = Source ?? target.BindingContext;
            if (source == null)
                return;
            var type = TargetProperty?.ReturnType ?? typeof(object);
            var value = Evaluate(source, () => Apply(target, name), type);
            target.SetCore(name, ConvertTo(value, type), false);
        }

        internal override void Detach()
        {
            foreach (var (notify, handler) in subscriptions)
                notify.PropertyChanged -= handler;
            subscriptions.Clear();
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return string.Format(CultureInfo.CurrentCulture, "{0}", value);
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            return value;
        }
    }

    public abstract class Element : BindableObject
    {
        internal readonly List<Element> LogicalChildren = new List<Element>();
        internal Dictionary<string, object> NameScope;

        public Element Parent { get; set; }
        public string StyleId { get; set; }
        public string AutomationId { get; set; }

        internal void AddLogical(Element child)
        {
            if (child == null)
                return;
            child.Parent = this;
            LogicalChildren.Add(child);
            child.SetInheritedBindingContext(BindingContext);
        }

        internal void RemoveLogical(Element child)
        {
            if (child == null)
                return;
            if (child.Parent == this)
                child.Parent = null;
            LogicalChildren.Remove(child);
        }

        internal void ReplaceLogical(Element oldChild, Element newChild)
        {
            RemoveLogical(oldChild);
            AddLogical(newChild);
        }

        internal virtual IEnumerable<Element> VisualChildren => LogicalChildren.Where(c => !(c is GestureRecognizer));

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren.ToList())
                child.SetInheritedBindingContext(BindingContext);
        }
    }

    class ElementCollection<T> : Collection<T> where T : class
    {
        readonly Element owner;

        public ElementCollection(Element owner)
        {
            this.owner = owner;
        }

        internal event Action Changed;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.AddLogical(item as Element);
            Changed?.Invoke();
        }

        protected override void SetItem(int index, T item)
        {
            owner.RemoveLogical(this[index] as Element);
            base.SetItem(index, item);
            owner.AddLogical(item as Element);
            Changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            owner.RemoveLogical(this[index] as Element);
            base.RemoveItem(index);
            Changed?.Invoke();
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                owner.RemoveLogical(item as Element);
            base.ClearItems();
            Changed?.Invoke();
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e.NameScope != null)
                    return e.NameScope.TryGetValue(name, out var found) ? (T)found : default(T);
            return default(T);
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class ResourceDictionary : Dictionary<string, object>
    {
    }

    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate;
        }

        public DataTemplate(Type type)
        {
            loadTemplate = () => Activator.CreateInstance(type);
        }

        public object CreateContent()
        {
            return loadTemplate();
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            return OnSelectTemplate(item, container);
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;

        /// <summary>
        /// A null execute is accepted here and fails only when the command runs; Xamarin.Forms'
        /// Command throws ArgumentNullException in the constructor.
        /// </summary>
        public Command(Action execute)
        {
            this.execute = o => execute();
        }

        public Command(Action<object> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Handlers are dropped, so the event is never raised; Xamarin.Forms' Command keeps them
        /// and raises the event from ChangeCanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
