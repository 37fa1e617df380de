// Stand-in for the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf), which is not served here.
// It holds only what the views use: Interaction.Triggers, EventTrigger (EventName) and
// InvokeCommandAction (Command, CommandParameter). The trigger listens to the named event of the
// element it is attached to and runs its actions; each action binds to that element's DataContext.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    private static readonly DependencyProperty ShadowTriggersProperty = DependencyProperty.RegisterAttached(
        "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

    public static TriggerCollection GetTriggers(DependencyObject obj)
    {
        if (obj.GetValue(ShadowTriggersProperty) is not TriggerCollection triggers)
        {
            triggers = new TriggerCollection(obj);
            obj.SetValue(ShadowTriggersProperty, triggers);
        }
        return triggers;
    }
}

public class TriggerCollection : Collection<EventTrigger>
{
    private readonly DependencyObject _owner;

    internal TriggerCollection(DependencyObject owner)
    {
        _owner = owner;
    }

    /// <summary>
    /// Only insertion is handled. In this stub, a trigger removed from the collection stays hooked
    /// to its event, while the library detaches it.
    /// </summary>
    protected override void InsertItem(int index, EventTrigger item)
    {
        base.InsertItem(index, item);
        item.Attach(_owner);
    }
}

[ContentProperty(nameof(Actions))]
public class EventTrigger : DependencyObject
{
    private DependencyObject? _owner;

    /// <summary>
    /// Read only once, when the trigger is attached, so a later change or a binding has no effect
    /// here. In the library, EventName is a dependency property, and a change moves the handler to
    /// the new event.
    /// </summary>
    public string EventName { get; set; } = "Loaded";

    public EventTrigger()
    {
        Actions = new ActionCollection(this);
    }

    public Collection<InvokeCommandAction> Actions { get; }

    internal void Attach(DependencyObject owner)
    {
        _owner = owner;
        foreach (var action in Actions)
        {
            action.Attach(owner);
        }
        var eventInfo = owner.GetType().GetEvent(EventName)
            ?? throw new ArgumentException($"{owner.GetType().Name} has no event {EventName}");
        var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType!, this,
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!);
        eventInfo.AddEventHandler(owner, handler);
    }

    private void OnEvent(object sender, EventArgs e)
    {
        foreach (var action in Actions)
        {
            action.Invoke();
        }
    }

    private sealed class ActionCollection(EventTrigger trigger) : Collection<InvokeCommandAction>
    {
        protected override void InsertItem(int index, InvokeCommandAction item)
        {
            base.InsertItem(index, item);
            if (trigger._owner != null)
            {
                item.Attach(trigger._owner);
            }
        }
    }
}

public class InvokeCommandAction : FrameworkElement
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
        nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
        nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    internal void Attach(DependencyObject owner)
    {
        BindingOperations.SetBinding(this, DataContextProperty,
            new Binding(nameof(DataContext)) { Source = owner });
    }

    internal void Invoke()
    {
        var command = Command;
        if (command != null && command.CanExecute(CommandParameter))
        {
            command.Execute(CommandParameter);
        }
    }
}
