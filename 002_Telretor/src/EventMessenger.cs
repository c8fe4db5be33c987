using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

using TelretorData;

/// <summary>
/// Simple event messaging system which allows events to be sent without the sender having a reference to the receiver and vice versa.
/// </summary>
public static class EventMessenger
{
    #region Private properties and methods

    /// <summary>
    /// Use a weak reference to the listener so that the client does not have to explicitly de-register the listener
    /// when the listener is a MonoBehaviour destroyed between scenes.
    /// <para>See http://www.codeproject.com/KB/cs/WeakReferences.aspx for an in-depth explanation of weak references.</para>
    /// </summary>
    private class WeakListener
    {
        /// <summary>
        /// Weak reference to the listener. Using a weak reference does not prevent the listener
        /// from being garbage collected. This is destroyed objects (i.e Monobehaviours destroyed
        /// during scene change) can be automatically cleaned up.
        /// </summary>
        private readonly WeakReference targetReference;

        /// <summary>
        /// Delegate to be invoked when we receive the corresponding message
        /// </summary>
        private readonly Delegate methodToInvoke;

        /// <summary>
        /// Create a weak listener from a delegate
        /// </summary>
        /// <param name="listener">The delegate to use as a listener</param>
        public WeakListener(Delegate listener)
        {
            // Target is null for static methods, which need no weak reference.
            object target = listener.Target;
            if (target != null)
            {
                targetReference = new WeakReference(target);

                // Instead of storing the delegate, we store its MethodInfo so that we don't create a strong reference to its target.
                Type delegateType = typeof(Action<,>).MakeGenericType(
                    new Type[] {
					target.GetType(),
					listener.Method.GetParameters()[0].ParameterType
				});
                // Builds an open delegate whose first argument is the target. This keeps the
                // method without holding the target. It assumes the listener takes exactly one
                // parameter, as Action<T> does.
                methodToInvoke = Delegate.CreateDelegate(delegateType, listener.Method);
            }
            else
            {
                // We don't have to use a weak reference for static delegates. Delegate instances
                // without a target are instantiated only once per method and are considered static.
                targetReference = null;
                methodToInvoke = listener;
            }
        }

        /// <summary>
        /// Determins whether or not the listener is still alive. 
        /// 
        /// A listener is consideresd alive if it's target reference has not been garbage collected and
        /// the object has not been destroyed.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                if (targetReference == null)
                {
                    return true;
                }
                // Destroyed UnityEngine.Object instances still exist in memory but compare equal
                // to null. This check treats them as dead.
                return targetReference.IsAlive && !targetReference.Target.Equals(null);
            }
        }

        /// <summary>
        /// Invoke the method on the target object and return true if the listener is still alive.
        /// 
        /// Checks to see if the listener is still alive before attempting the invocation. If the listener
        /// is no longer alive, no method is invoked and false is returned.
        /// </summary>
        /// <param name="eventInfo">The event info to serve as the message sent to our listener</param>
        /// <returns>Returns true if the listener is still alive, otherwise false</returns>
        public bool Invoke(object eventInfo)
        {
            if (IsAlive == false)
                return false;

            // Reflection Invoke and DynamicInvoke both wrap listener exceptions in
            // TargetInvocationException, which SendEvent unwraps.
            if (targetReference != null)
                methodToInvoke.Method.Invoke(targetReference.Target, new object[] { eventInfo });
            else
                methodToInvoke.DynamicInvoke(new object[] { eventInfo });

            return true;
        }

        /// <summary>
        /// Helper method to help determine if two delegates have the exact same reference properties 
        /// e.g. Target and Method are the same
        /// </summary>
        /// <param name="listener"></param>
        /// <returns></returns>
        public bool IsReferenceOf(Delegate listener)
        {
            // A collected target reads as null here.
            object target = targetReference != null ? targetReference.Target : null;
            return listener.Target == target && listener.Method.Equals(methodToInvoke.Method);
        }
    }

    /// <summary>
    /// Global listener dictionary mapped from event type to event function
    /// </summary>
    private readonly static Dictionary<Type, List<WeakListener>> globalListeners = new Dictionary<Type, List<WeakListener>>();

    /// <summary>
    /// Keeps track of whether or not we are current in the process of sending an event. If we
    /// are, we have to avoid modifying the listener array while iterating through it.
    /// </summary>
    private static bool isSendingEvents = false;
    /// <summary>
    /// Meaningful only while isSendingEvents is true.
    /// </summary>
    private static Type currentEventType;

    /// <summary>
    /// List of listeners that should be added once the SendEvent method returns.
    /// </summary>
    private readonly static List<WeakListener> listenersToAdd = new List<WeakListener>();

    /// <summary>
    /// Event types of the listeners in listenersToAdd, at the same indices.
    /// </summary>
    private readonly static List<Type> listenerTypesToAdd = new List<Type>();

    #endregion

    #region Public methods

    /// <summary>
    /// Register an event listener for a specific event type
    /// </summary>
    /// <typeparam name="T">The type of event we wish to listen to</typeparam>
    /// <param name="listener"></param>
    public static void AddListener<T>(Action<T> listener) where T : TelretorEvent
    {
        // There is no duplicate check. Adding the same delegate twice registers it twice, and it
        // then runs twice per event.
        Type eventType = typeof(T);

        //If we are in the middle of sending an event and the new
        //listener is for the same event we are currently sending,
        //we don't want to add the listener to the current list, 
        //since that would cause an InvalidOperationException in
        //SendEvent. Instead, we save the listener to be added after
        //SendEvent has returned
        if (isSendingEvents == true && currentEventType == eventType)
        {
            listenersToAdd.Add(new WeakListener(listener));
            // Parallel to listenersToAdd, kept at the same index.
            listenerTypesToAdd.Add(eventType);
        }
        else
            AddListener(eventType, new WeakListener(listener));
    }

    private static void AddListener(Type eventType, WeakListener listener)
    {
        if (globalListeners.ContainsKey(eventType))
        {
            globalListeners[eventType].Add(listener);
        }
        else
        {
            globalListeners[eventType] = new List<WeakListener>();
            globalListeners[eventType].Add(listener);
        }
    }

    /// <summary>
    /// Removes a listener that is listening for a certain event .  Must exactly match reference and target
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="listener"></param>
    public static void RemoveListener<T>(Action<T> listener) where T : TelretorEvent
    {
        Type eventType = typeof(T);

        if (globalListeners.ContainsKey(eventType) == true)
        {
            WeakListener weakListener = null;
            // Keeps the last match, so each call removes at most one registration of a delegate
            // added more than once.
            for (int i = 0; i < globalListeners[eventType].Count; i++)
            {
                WeakListener w = globalListeners[eventType][i];
                if (w.IsReferenceOf(listener) == true)
                    weakListener = w;
            }

            if (weakListener != null)
            {
                globalListeners[eventType].Remove(weakListener);

                // The key is removed once its list empties, so a present key always has at least
                // one listener.
                if (globalListeners[eventType].Count == 0)
                    globalListeners.Remove(eventType);
            }
        }
	}

    /// <summary>
    /// Notifies all the listeners of a certain event and passes in some data.  Creates a new instance of your event and passes it along
    /// </summary>
    /// <typeparam name="T">The type of event we wish to send out to interested listeners</typeparam>
    public static void SendEvent<T>() where T : TelretorEvent, new()
    {
        // Requires a parameterless constructor. Event types that only take arguments must use the
        // overload that takes eventData.
        T eventData = new T();
        SendEvent<T>(eventData);
    }

    /// <summary>
    /// Notifies all listeners of a certain event and passes in some event data based on an event that was prefilled
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="eventData"></param>
    public static void SendEvent<T>(T eventData) where T : TelretorEvent
    {
        // Dispatch uses the exact static type T. Listeners for a base or derived event type are
        // not called.
        Type eventType = typeof(T);

        isSendingEvents = true;
        currentEventType = eventType;

        if (globalListeners.ContainsKey(eventType))
        {
            // Dead listeners are gathered here and removed after the loop, so indices stay valid
            // while iterating.
            List<WeakListener> toRemove = new List<WeakListener>();
            for (int i = 0; i < globalListeners[eventType].Count; i++)
            {
                WeakListener listener = globalListeners[eventType][i];
                try
                {
                    // Listener returns false when it's target was destroyed
                    if (listener.Invoke(eventData) == false)
                        toRemove.Add(listener);
                }
                catch (TargetInvocationException tie)
                {
                    if (tie.InnerException != null)
                        throw tie.InnerException; // To get correct call stack in debugger
                    throw tie;
                }
            }

            //Avoid removing the object while we enumerate it
            for (int i = 0; i < toRemove.Count; i++)
            {
                WeakListener listener = toRemove[i];
                globalListeners[eventType].Remove(listener);
            }

            if (globalListeners[eventType].Count == 0)
                globalListeners.Remove(eventType);
        }

        // Deferred listeners are added only after the send completes, in the order they were
        // registered. They first receive the next event of their type.
        isSendingEvents = false;
        currentEventType = null;

        //Add any listeners that were added during the invocation of the listeners in this event
        for (int i = 0; i < listenersToAdd.Count; i++)
        {
            WeakListener listenerToAdd = listenersToAdd[i];
            AddListener(listenerTypesToAdd[i], listenerToAdd);
        }

        listenersToAdd.Clear();
        listenerTypesToAdd.Clear();
    }
    #endregion
}

/// <summary>
/// Telretor event object serves as a lightweight object encapsulating all data needed for an event 
/// and serves as a unique identifier to the type of event that has been raised. By leverging this 
/// class to simulate the design of events in C#, we can systematically create events in runtime
/// without having to declare delegates, arguments, fields and events.
/// 
/// User defined events must inherit from TelretorEvent for the event sending mechanism to support it.
/// </summary>
public class TelretorEvent
{
}

public class ApplicationStateChangeEvent : TelretorEvent{
    public Modes fromMode;
    public Modes toMode;
    /// <summary>
    /// The listener shown ignores this field.
    /// </summary>
    public TelretorData.Structure structure;   
}

public class ApplicationStateTransitionEvent: TelretorEvent{
    public Modes fromMode;
    public Modes toMode;
    public bool transitionStarted; //True when transition Starts and false when transition ends
}

/// <summary>
/// These events have no parameterless constructor, so they cannot be sent with
/// SendEvent&lt;T&gt;().
/// </summary>
public class PlacementRotationDisplayEvent : TelretorEvent{
    public bool state;

    public PlacementRotationDisplayEvent(bool s){
        state = s;
    }
}

public class PlacementPlanarDisplayEvent : TelretorEvent{
    public bool state;

    public PlacementPlanarDisplayEvent(bool s){
        state = s;
    }
}

public class PlacementVerticalDisplayEvent : TelretorEvent{
    public bool state;

    public PlacementVerticalDisplayEvent(bool s){
        state = s;
    }
}

public class PrintModeEnterEvent : TelretorEvent{
    public bool state;

    public PrintModeEnterEvent(bool s){
        state = s;
    }
}

public class PartJustPulledFromDrawerEvent : TelretorEvent{
    public PartJustPulledFromDrawerEvent(){}
}

public class ActiveStructureChangedEvent : TelretorEvent{
    public BotControl newBotControl;
}

/// <summary>
/// Event class for notifying that the gizmo opened on a certain part
/// </summary>
public class GizmoOpenedOnPartEvent : TelretorEvent{
    public PartControl part;
}

//Moving Camera Event
public class MovingCameraEvent : TelretorEvent{
    public bool isMoving;
}

public class PosingEvent : TelretorEvent{
    public bool isPosing;
}

public class PaintingEvent : TelretorEvent{
    public bool isPainting;
}

public class TexturingEvent : TelretorEvent{
    public bool isTexturing;
}

public class SparkAuthenticatedEvent : TelretorEvent{
    public enum AuthType : byte {
        Guest, 
        Access
    }

    public SparkAuthType Type { get; set; }
}

public class SparkGalleryReceivedEvent : TelretorEvent{
    public List<byte[]> StructureBytes { get; set; }
}

public class SparkGalleryUpdateBegin : TelretorEvent {
    
}

public class SparkGalleryUpdateComplete : TelretorEvent {

}

public class SparkGalleryItemReceivedEvent : TelretorEvent{
    public byte[] StructureBytes { get; set; }
    public long SparkAssetID {get; set;}
    public int Total {get; set;}
    public bool Completed {get; set;}
}

public class EnvironmentTransitionEvent: TelretorEvent{
    public bool goingIn;
    public TelretorData.Structure structure;
}

public class GallerySelectorEnteredEvent: TelretorEvent{
    public GallerySelectorEnteredEvent() { }
}

public class GallerySelectorExitedEvent : TelretorEvent {
    public GallerySelectorExitedEvent () { }
}

public class SparkLoggedOutEvent : TelretorEvent {

}

public class TableSelectorModelSelectedEvent : TelretorEvent {
    public TableSelectorModelSelectedEvent() { }

    public enum SelectorAction : byte {
        Copy, 
        Delete,
        Upload
    }

    public String Guid {get; set;}
    public SelectorAction Action {get; set;}
}

public class RemoteOrLocalPrintingEvent: TelretorEvent{
    public bool isLocal;
}
