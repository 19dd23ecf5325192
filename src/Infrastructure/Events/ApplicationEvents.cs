/*
 * Declares the Prism event types that modules exchange through the event aggregator. Each class is
 * an empty subclass of CompositePresentationEvent whose type argument is the payload passed from
 * Publish to every subscriber. Subscribers obtain the shared instance with GetEvent of the class,
 * so the class itself is the event's identity and needs no members. Events typed on object carry
 * an untyped payload, which subscribers must cast themselves.
 */
using Microsoft.Practices.Prism.Events;

namespace Infrastructure.Events
{
    /// <summary>
    /// Carries a BalanceDisplayedVibrationChangedEventArgs payload rather than a plain value.
    /// </summary>
    public class BalanceDisplayedVibrationChanged : CompositePresentationEvent<BalanceDisplayedVibrationChangedEventArgs>
    {
    }

    public class ShellViewTitleChangedEvent : CompositePresentationEvent<string>
    {        
    }
    public class ArenaFileChanged : CompositePresentationEvent<string>
    {
    }
    public class DeviceStatusTextChangedEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Object-typed like most events below; publishers can pass null when there is no data to send.
    /// </summary>
    public class LoggerStatusPeriodicCheckEvent : CompositePresentationEvent<object>
    {
    }

    public class DeviceInfoRemoved : CompositePresentationEvent<object>
    {   
    }

    public class DeviceInfoAttached : CompositePresentationEvent<object>
    {
    }

    public class ConsoleWritelineEvent : CompositePresentationEvent<string>
    {
    }

    public class CoordinatorRemoved : CompositePresentationEvent<object>
    {
    }

    public class CoordinatorAttached : CompositePresentationEvent<object>
    {
    }

    public class CoordinatorChange : CompositePresentationEvent<object>
    {
    }

    public class CaptureCompleted : CompositePresentationEvent<object>
    {
    }

    public class CaptureProgressChanged : CompositePresentationEvent<object>
    {
    }

    public class CaptureRunningChanged : CompositePresentationEvent<object>
    {
    }

    public class CaptureTriggerBeep : CompositePresentationEvent<object>
    {
    }
    public class DigitalChannelsItemHeightChanged : CompositePresentationEvent<object>
    {
    }

    public class DigitalChannelsVisualChanged : CompositePresentationEvent<object>
    {
    }

    public class NewCursorPosition : CompositePresentationEvent<object>
    {
    }

    public class CursorPositionMoved : CompositePresentationEvent<object>
    {
    }

    /// <summary>
    /// One of two events here whose payload is a dedicated arguments class.
    /// </summary>
    public class AnalogTriggerMoved : CompositePresentationEvent<AnalogTriggerMovedEventArgs>
    {
    }

    public class PropertyChangeRequest : CompositePresentationEvent<object>
    {
    }
    public class DeviceModeChanged : CompositePresentationEvent<object>
    { 
    }

    public class InterpreterActivated : CompositePresentationEvent<object>
    {
    }

    public class RefreshScrollBars : CompositePresentationEvent<object>
    {   
    }

    public class DeviceInfoSelected : CompositePresentationEvent<object>
    {   
    }

    public class RotationDirectionChanged : CompositePresentationEvent<string>
    {   
    }

    public class BalanceMeasureChanged : CompositePresentationEvent<object>
    {
    }

    public class VibroOptionChanged : CompositePresentationEvent<object>
    {
    }

    public class AutoStartRequired : CompositePresentationEvent<object>
    {
    }

    public class OptionsSyncRequired : CompositePresentationEvent<object>
    {
    }

    /// <summary>
    /// Its payload is an int, so Publish needs an int argument and subscribers receive an int.
    /// </summary>
    public class RequestSCursorSet : CompositePresentationEvent<int>
    {
    }
}
