using System;
using System.Collections;
using System.Threading;
using System.Collections.Specialized;
using System.Configuration;

using Sydavan;

namespace Sydavan.Client
{
    /// <summary>
    /// Manager for registering callbacks with SYDAVAN.
    /// </summary>
    internal class CallbackManager
    {
        #region Internal struct, variables, and constructor
        /// <summary>
        /// Guards RegisterSydavanCallbacks so later calls return early; AppDomainUnload resets it so a
        /// reload registers again. It is set only after every step succeeds, so a failed attempt is
        /// retried on the next call.
        /// </summary>
        static bool isAppDomainRegistered = false;

        /// <summary>
        /// Callback registered for handling notification events in this AppDomain.
        /// </summary>
        static StateServerEventCallbackHandler appDomainEventCallback;

        /// <summary>
        /// Callback registered for handling method invocation events in this AppDomain.
        /// </summary>
        static StateServerInvokeCallbackHandler appDomainInvokeCallback;

        /// <summary>
        /// AppId used for invocation grid event handling.
        /// </summary>
        private const UInt32 SYDAVAN_IG_EVENT_HANDLING_APP_ID = 805306373;

        /// <summary>
        /// Registers managed delegates as a unmanaged callback function pointers in 
        /// sosslib and the Sydavan server service.
        /// </summary>
        /// <param name="appDomainId">The appDomainId for which to register callbacks.</param>
        internal static void RegisterSydavanCallbacks(MAppDomainID appDomainId)
        {
            // Don't re-register callbacks if the AppDomain is already registered.
            if (isAppDomainRegistered)
            {
                // Returning here leaves the delegates from the first registration in place, so
                // sosslib keeps a single callback per AppDomain.
                return;
            }

            // Call the infinite timeout as a noop to ensure that the Timeouts static 
            // constructor has been called before Sosslib.Init() is called.  This is 
            // necessary so we can be sure that the storage condition (if test 
            // override) has already been resolved for the entire AppDomain.
            DataAccessor.InfiniteTimeout.GetType();

            // Sosslib.Init must succeed before any of the registration calls below, because each
            // of them goes through sosslib; any value other than 1 is a failure.
            int retVal = Sosslib.Init();
            if (retVal != StateServerException.SC_RETURN_TRUE)
            {
                // If initialization failed, throw an exception.
                throw StateServerException.GetException("initialize", retVal, null);
            }

            // Read from the sydavan_RegisterEventCallbacks app setting; when false, the DomainUnload
            // hook and the event and invoke registrations are skipped, but async callbacks are
            // still registered.
            bool isEventRegistrationAllowed = IsEventRegistrationAllowed();

            if (isEventRegistrationAllowed)
            {
                // Register to be notified when AppDomain unloads so that we can
                // clean-up managed and unmanaged resources.
                AppDomain.CurrentDomain.DomainUnload += 
                    new EventHandler(AppDomainUnload);

                // The process-wide sosslib registrations come first; the per-AppDomain delegates
                // are attached only after all of them succeed.
                retVal = RegisterSosslibEventCallback();
                if (retVal != StateServerException.SC_RETURN_TRUE)
                {
                    throw StateServerException.GetException(
                        "register event callback with", retVal, null);
                }

                retVal = RegisterSosslibInvokeCallback();
                if (retVal != StateServerException.SC_RETURN_TRUE)
                {
                    throw StateServerException.GetException(
                        "register invoke callback with", retVal, null);
                }
            }

            // Async callbacks are registered whether or not event registration is allowed.
            retVal = RegisterSosslibAsyncCallback();
            if (retVal != StateServerException.SC_RETURN_TRUE)
            {
                throw StateServerException.GetException(
                    "register async callback with", retVal, null);
            }

            // These delegates are kept in static fields rather than locals so they stay reachable
            // while unmanaged code holds pointers to them, and so AppDomainUnload can pass the
            // same instances back to unregister.
            appDomainEventCallback = 
                new StateServerEventCallbackHandler(StateServerKey.SydavanEventCallback);

            appDomainInvokeCallback = 
                new StateServerInvokeCallbackHandler(
                    MethodInvocationCallbackHelper.SydavanInvokeCallback);

            // The registrations use the delegates stored just above, so the unload handler
            // unregisters exactly what was registered here; without event registration there is
            // no unload handler, so they are not made.
            if (isEventRegistrationAllowed)
            {
                RegisterAppDomainEventCallback(appDomainId, appDomainEventCallback);
                RegisterAppDomainInvokeCallback(appDomainId, appDomainInvokeCallback);
            }

            // Set last, so an exception anywhere above leaves the flag false and the next call
            // tries the full registration again.
            isAppDomainRegistered = true;
        }

        /// <summary>
        /// Calls out to Sosslib to register to receive event callbacks.
        /// </summary>
        static int RegisterSosslibEventCallback()
        {
            return Sosslib.RegisterForEventCallbacks();
        }

        /// <summary>
        /// Registers a callback for handling notification events on a per-AppDomain basis.
        /// </summary>
        static void RegisterAppDomainEventCallback(MAppDomainID appDomainId,
            StateServerEventCallbackHandler appDomainEventCallback)
        {
            Sosslib.RegisterEventCallback(appDomainId, appDomainEventCallback);
        }

        /// <summary>
        /// Unregisters a callback for handling notification events on a per-AppDomain basis.
        /// </summary>
        static void UnRegisterAppDomainEventCallback(MAppDomainID appDomainId,
            StateServerEventCallbackHandler appDomainEventCallback)
        {
            Sosslib.UnRegisterEventCallback(appDomainId, appDomainEventCallback);
        }

        /// <summary>
        /// Registers a handle and appId for handling notification events.
        /// </summary>
        static int StartAppEventHandling(StateServerHandle handle, uint appId)
        {
            return Sosslib.StartAppEventHandling(handle, appId);
        }

        /// <summary>
        /// Unregisters a handle and appId for handling notification events.
        /// </summary>
        static int StopAppEventHandling(StateServerHandle handle, uint appId)
        {
            return Sosslib.StopAppEventHandling(handle, appId);
        }

        /// <summary>
        /// Calls out to Sosslib to register to receive invoke callbacks.
        /// </summary>
        static int RegisterSosslibInvokeCallback()
        {
            return Sosslib.RegisterForInvokeCallbacks();
        }

        /// <summary>
        /// Calls out to sosslib to register to receive async callbacks.
        /// </summary>
        private static int RegisterSosslibAsyncCallback()
        {
            return Sosslib.RegisterForAsyncCallbacks();
        }

        /// <summary>
        /// Registers a callback for handling method invocation events on a 
        /// per-AppDomain basis.
        /// </summary>
        static void RegisterAppDomainInvokeCallback(MAppDomainID appDomainId,
            StateServerInvokeCallbackHandler appDomainInvokeCallback)
        {
            Sosslib.RegisterInvokeCallback(appDomainId, appDomainInvokeCallback);
        }

        /// <summary>
        /// Unregisters a callback for handling method invocation events on a 
        /// per-AppDomain basis.
        /// </summary>
        static void UnRegisterAppDomainInvokeCallback(MAppDomainID appDomainId,
            StateServerInvokeCallbackHandler appDomainInvokeCallback)
        {
            Sosslib.UnRegisterInvokeCallback(appDomainId, appDomainInvokeCallback);
        }

        /// <summary>
        /// Blocks the calling thread until all currently executing SYDAVAN managed code 
        /// callbacks have completed.
        /// </summary>
        static void WaitUntilNoThreadsInManagedCallbacks(MAppDomainID appDomainId)
        {
            Sosslib.WaitUntilNoThreadsInManagedCallbacks(appDomainId);
        }

        /// <summary>
        /// Maps each appId to its RegistrationStatus.
        ///
        /// All of the event registration routines access this mapping inside
        /// a lock on its SyncRoot.
        /// </summary>
        static IDictionary registeredAppIds = new HybridDictionary(5);

        /// <summary>
        /// This event is called when an appDomain is unloaded.
        /// </summary>
        private static void AppDomainUnload(object sender, EventArgs e)
        {
            // When the pool has no ID, the callbacks were never attached for this AppDomain, so
            // only the flag is reset.
            MAppDomainID appDomainId = HandlePool.GetPoolID();

            if (appDomainId != null)
            {
                // Callbacks are unregistered first so no new calls begin; the wait below then
                // drains the ones already running before appIds are torn down.
                UnRegisterAppDomainEventCallback(
                    appDomainId, appDomainEventCallback);

                UnRegisterAppDomainInvokeCallback(
                    appDomainId, appDomainInvokeCallback);

                // Blocks until callbacks already running have finished, so none of them touches
                // managed state while the AppDomain unloads.
                WaitUntilNoThreadsInManagedCallbacks(appDomainId); 

                UnregisterAllAppIds();
            }

            isAppDomainRegistered = false;
        }

        /// <summary>
        /// Used to start up SYDAVAN event handling for any registered appIds that 
        /// have outstanding registered event handlers in the AppDomain.  Called 
        /// after SYDAVAN event handler count is incremented.
        /// </summary>
        private static void StartUpEventHandling()
        {
            // The first failure is rethrown after the loop; each later failure is attached to its
            // Data keyed by appId, so a single bad appId does not stop the others from being
            // tried.
            Exception firstException = null;
            while (true)
            {
                // Each pass selects one NoHandler appId under the lock and registers it outside
                // the lock, because RegisterAppId takes the same lock and may wait on it.
                UInt32 currentAppId = 0;
                bool appIdFound = false;

                // Find an appId with RegistrationStatus.NoHandler.
                lock (registeredAppIds.SyncRoot)
                {
                    // If we are no longer in need of handling events, 
                    // return out here.
                    if (!CallbackManager.HaveEventHandlers)
                    {
                        // The handler count can fall back to zero while this loop runs; stopping
                        // here keeps appIds that nobody is listening to from being registered.
                        return;
                    }

                    IDictionaryEnumerator registeredAppIdsEnum =
                        registeredAppIds.GetEnumerator(); 

                    while (registeredAppIdsEnum.MoveNext())
                    {
                        DictionaryEntry entry = (DictionaryEntry)registeredAppIdsEnum.Current;
                        if ((RegistrationStatus)entry.Value 
                            == RegistrationStatus.NoHandler)
                        {
                            // Removing the entry first lets RegisterAppId treat the appId as new
                            // and record a fresh status; if the entry were left as NoHandler,
                            // RegisterAppId would return at once.
                            object key = entry.Key;

                            // Remove this appId from the cached hashtable since
                            // RegisterAppId() will re-add it to the cache.
                            registeredAppIds.Remove(key);
                            currentAppId = (UInt32)key;
                            appIdFound = true;
                            break;
                        }
                    }
                }

                // If we didn't find an appId that needs to have its event handling
                // started back up, then return.
                if (!appIdFound)
                {
                    // No NoHandler entries remain, so every appId has been tried once in this
                    // round.
                    break;
                }

                try
                {
                    RegisterAppId(currentAppId);  
                }
                catch (StateServerException ex)
                {
                    if (firstException == null)
                    {
                        firstException = ex;
                    }
                    // When several appIds fail, the first exception also stores itself under its
                    // own appId.
                    firstException.Data[currentAppId] = ex;
                }
            }

            if (firstException != null)
            {
                throw firstException;
            }
        }

        /// <summary>
        /// Used to shut down SYDAVAN event handling for any registered appIds with 
        /// SYDAVAN event handling.  Called after SYDAVAN event handler count is 
        /// decremented to zero.
        /// </summary>
        private static void ShutDownEventHandling()
        {
            // Does the reverse of StartUpEventHandling: each Registered appId is stopped, then
            // recorded as NoHandler, so it can be started again when a handler appears. An appId
            // whose stop fails stays Registered and is not picked again in this run.
            ArrayList failedAppIds = new ArrayList();
            while (true)
            {
                UInt32 currentAppId = 0;
                bool appIdFound = false;
                // Find an appId with RegistrationStatus.Registered.
                lock (registeredAppIds.SyncRoot)
                {
                    // If we're in need of handling events again, return out here.
                    if (CallbackManager.HaveEventHandlers)
                    {
                        // A handler may have been added while the loop ran; stopping here keeps
                        // appIds that are needed again from being shut down.
                        return;
                    }

                    IDictionaryEnumerator registeredAppIdsEnum =
                        registeredAppIds.GetEnumerator(); 
                    while (registeredAppIdsEnum.MoveNext())
                    {
                        DictionaryEntry entry = (DictionaryEntry)registeredAppIdsEnum.Current;
                        if ((RegistrationStatus)entry.Value == RegistrationStatus.Registered
                            && !failedAppIds.Contains(entry.Key))
                        {
                            currentAppId = (UInt32)entry.Key;
                            appIdFound = true;
                            break;
                        }
                    }
                }

                // Return if we don't have any appIds left to unregister.
                if (!appIdFound)
                {
                    break;
                }

                try
                {
                    // Unregistering removes the entry; RegisterAppId then finds no handlers and
                    // adds it back as NoHandler, so the appId remains known for a later start-up.
                    UnregisterAppId(currentAppId);

                    // Need to remove and re-add the appId here to ensure the
                    // invoke callback is reregistered.
                    RegisterAppId(currentAppId);
                }
                catch (StateServerException)
                {
                    failedAppIds.Add(currentAppId);
                }
            }
        }

        /// <summary>
        /// A missing or empty setting counts as true; any other value must parse as a bool, so a
        /// value such as "yes" throws FormatException.
        /// </summary>
        private static bool IsEventRegistrationAllowed()
        {
            string settingValue =
                ConfigurationManager.AppSettings.Get(
                    "sydavan_RegisterEventCallbacks");
            return string.IsNullOrEmpty(settingValue) 
                || bool.Parse(settingValue);
        }
        #endregion

        #region Internal Functionality to de/register AppIds for invoke
        /// <summary>
        /// Register an appId as listenable for callbacks.
        ///
        /// This function is called by external components to inform the
        /// service that we will be listening on this appId.
        /// </summary>
        internal static void RegisterAppId(UInt32 appId)
        {
            // The handle is opened before the lock and released by using on every path, including
            // the early returns.
            using (StateServerHandle handle = new StateServerHandle())
            {
                object appIdObj = appId;

                // Maintain a mapping of appIds->status.  Add the appId to
                // this mapping with a status of "Pending".  
                //
                // There are four possible states that an appId can transition
                // to during registration:
                //
                // 1.) Registered                   -- OK
                // 2.) NoHandler                    -- OK
                // 3.) RegistrationFailed           -- BAD
                // 4.) Pending                      -- TRANSIENT
                //
                // The Pending status is transient and should not be 
                // returned by this function.
                lock (registeredAppIds.SyncRoot)
                {
                    // Break out of this loop any time we see that this
                    // appId is Registered already.
                    object objStatus = registeredAppIds[appIdObj];
                    // A Pending entry means another thread is mid-registration; Monitor.Wait
                    // releases the lock until that thread pulses and then re-reads the status. A
                    // RegistrationFailed entry falls out of the loop to a fresh attempt.
                    while (objStatus != null)
                    {
                        RegistrationStatus status = (RegistrationStatus)objStatus;
                        if (status == RegistrationStatus.Pending)
                        {
                            // Wait to get the registration status
                            // from another thread.
                            Monitor.Wait(registeredAppIds.SyncRoot);
                        }
                        else if (status != RegistrationStatus.RegistrationFailed)
                        {
                            // The appId is already recorded as Registered or
                            // NoHandler, so there is nothing more to do.
                            return;
                        }
                        else
                        {
                            // The registration failed, so try re-registering
                            // this appId.
                            break;
                        }

                        objStatus = registeredAppIds[appIdObj];
                    }

                    // See if we should defer registration because the user
                    // hasn't registered any event handlers.
                    if (CallbackManager.HaveEventHandlers)
                    {
                        // Pending is set under the lock so that concurrent callers for this appId
                        // wait instead of calling StartAppEventHandling a second time.
                        registeredAppIds[appIdObj] = RegistrationStatus.Pending;
                    }
                    else
                    {
                        // If no event handlers are registered, record the
                        // appId as NoHandler and return.
                        registeredAppIds[appIdObj] = 
                            RegistrationStatus.NoHandler;
                        // No sosslib call is made here; StartUpEventHandling later registers
                        // NoHandler appIds once the handler count rises to 1.
                        return;
                    }
                }

                // Start listening for notification events.
                int retVal = CallbackManager.StartAppEventHandling(
                    handle, appId);

                // On failure the status becomes RegistrationFailed rather than being removed, so
                // waiting threads wake up and one of them can retry.
                if (retVal != StateServerException.SC_RETURN_TRUE)
                {
                    lock (registeredAppIds.SyncRoot)
                    {
                        registeredAppIds[appIdObj] = RegistrationStatus.RegistrationFailed;
                        // Signal all threads waiting for the RegistrationStatus field, since
                        // waiters for every appId share this SyncRoot.
                        Monitor.PulseAll(registeredAppIds.SyncRoot);
                    }

                    // The exception is thrown only after the status is updated and waiters are
                    // pulsed, so no thread is left waiting on a Pending entry.
                    throw new EventRegistrationException(
                        "register", retVal, appId);
                }

                lock (registeredAppIds.SyncRoot)
                {
                    // PulseAll wakes every thread waiting on any appId, because they all share one
                    // SyncRoot; each re-checks its own entry.
                    registeredAppIds[appIdObj] = RegistrationStatus.Registered;
                    // Signal any threads waiting for
                    // the RegistrationStatus field.
                    Monitor.PulseAll(registeredAppIds.SyncRoot);  
                }
            }
        }

        /// <summary>
        /// Unregisters all appIds that have been registered for 
        /// event callbacks.
        ///
        /// This function should be called when the appDomain is
        /// unloaded.
        /// </summary>
        internal static void UnregisterAllAppIds()
        {
            // UnregisterAppId re-enters the SyncRoot lock, which Monitor allows on the same
            // thread. The outer while repeats until the map is empty, because a failed stop puts
            // an entry back as Registered and so keeps the loop going.
            lock (registeredAppIds.SyncRoot)
            {
                while (registeredAppIds.Count > 0)
                {
                    // The keys are copied into a list because UnregisterAppId removes entries, and
                    // changing a dictionary during enumeration throws.
                    ArrayList appIdList = new ArrayList(registeredAppIds.Keys);
                    for (int i = 0; i < appIdList.Count; i++)
                    {
                        CallbackManager.UnregisterAppId(
                            (UInt32)appIdList[i]);
                    }
                }
            }
        }

        /// <summary>
        /// UnRegister an appId as listenable for callbacks.
        ///
        /// This function is called by external components to inform the
        /// service that we will no longer be listening on this appId.
        /// </summary>
        internal static void UnregisterAppId(UInt32 appId)
        {
            using (StateServerHandle handle = new StateServerHandle())
            {
                object appIdObj = appId;
                lock (registeredAppIds.SyncRoot)
                {
                    // Break out of this loop any time we see that this
                    // appId is Registered.  Any other status that is not
                    // Pending is simply removed from the cached hashtable.
                    object objStatus = registeredAppIds[appIdObj];
                    // NoHandler and RegistrationFailed entries were never started in sosslib, so
                    // they are just removed with no StopAppEventHandling call.
                    while (objStatus != null)
                    {
                        RegistrationStatus status = (RegistrationStatus)objStatus;
                        if (status == RegistrationStatus.Pending)
                        {
                            // Wait to get the registration status
                            // from another thread.
                            Monitor.Wait(registeredAppIds.SyncRoot);
                        }
                        else if (status == RegistrationStatus.Registered)
                        {
                            break;
                        }
                        else
                        {
                            registeredAppIds.Remove(appIdObj);
                            return;
                        }

                        objStatus = registeredAppIds[appIdObj];
                    }

                    // Exit early if the appId has already been removed from
                    // the cached hashtable.
                    if (objStatus == null)
                    {
                        return;
                    }

                    // Pending makes concurrent register and unregister calls for this appId wait
                    // while the stop runs outside the lock.
                    registeredAppIds[appIdObj] = RegistrationStatus.Pending;
                }

                // Stop listening for notification events.
                int retVal = CallbackManager.StopAppEventHandling(
                    handle, appId);

                // On failure the status goes back to Registered, because sosslib is still
                // delivering events for this appId.
                if (retVal != StateServerException.SC_RETURN_TRUE)
                {
                    lock (registeredAppIds.SyncRoot)
                    {
                        registeredAppIds[appIdObj] = RegistrationStatus.Registered;
                        // Signal all threads waiting for the RegistrationStatus field, since
                        // waiters for every appId share this SyncRoot.
                        Monitor.PulseAll(registeredAppIds.SyncRoot);
                    }

                    throw new EventRegistrationException(
                        "unregister", retVal, appId);
                }

                lock (registeredAppIds.SyncRoot)
                {
                    // Remove the entry for this appId from the
                    // cached hashtable.
                    registeredAppIds.Remove(appIdObj);

                    // Signal any threads waiting for the RegistrationStatus 
                    // field.
                    Monitor.PulseAll(registeredAppIds.SyncRoot);
                }
            }
        }

        /// <summary>
        /// Returns a value indicating whether the appId is currently
        /// registered.  Note that there may be ongoing asynchronous
        /// registration, which makes "registered" a transient state.
        /// </summary>
        internal static bool IsAppIdRegistered(UInt32 appId)
        {
            // The status is read under the lock, but it may change as soon as the lock is
            // released.
            object appIdObj = appId;
            object objStatus = null;
            lock (registeredAppIds.SyncRoot)
            {
                objStatus = registeredAppIds[appIdObj];
            }

            if (objStatus == null) 
            {
                return false;
            }

            return (RegistrationStatus)objStatus == RegistrationStatus.Registered;
        }

        /// <summary>
        /// Returns NoRegistration for an appId that has no entry; otherwise returns the stored
        /// status, which may be the transient Pending.
        /// </summary>
        internal static RegistrationStatus GetRegistrationStatus(UInt32 appId)
        {
            object appIdObj = appId;
            object objStatus = null;
            lock (registeredAppIds.SyncRoot)
            {
                objStatus = registeredAppIds[appIdObj];
            }

            if (objStatus == null)
            {
                return RegistrationStatus.NoRegistration;
            }

            return (RegistrationStatus)objStatus;
        }
        #endregion

        /// <summary>
        /// Increment the counter of AppDomains which have an event handler.
        ///
        /// This routine takes the EventHandlerCountLock before doing
        /// the count and the callback registration.
        /// </summary>
        /// <returns>The event handler count.  This return value should really only
        /// be needed by the EventHandlerCount property</returns>
        internal static int IncrementEventHandlerCount()
        {
            // The count changes and the start-up run under the same lock, so two threads cannot
            // both see the 0-to-1 step and start handling twice.
            lock (eventHandlerCountLock)
            {
                eventHandlerCount++;
                if (eventHandlerCount == 1)
                {
                    try
                    {
                        // Runs only when the count goes from 0 to 1; later increments just add to
                        // the count.
                        CallbackManager.StartUpEventHandling();
                    }
                    catch (StateServerException)
                    {
                        // The count is rolled back before ShutDownEventHandling runs; with a count
                        // of zero, that method stops the appIds this attempt managed to start.
                        eventHandlerCount--;

                        try
                        {
                            // Errors from cleanup are ignored so the caller gets the original
                            // StateServerException.
                            CallbackManager.ShutDownEventHandling();
                        }
                        catch {}

                        throw;
                    }
                }

                return eventHandlerCount;
            }
        }

        /// <summary>
        /// Decrement the counter of AppDomains which have an event handler.
        ///
        /// This routine takes the EventHandlerCountLock before doing
        /// the count and the callback unregistration.
        /// </summary>
        /// <returns>The event handler count.  This return value should really only
        /// be needed by the EventHandlerCount property</returns>
        internal static int DecrementEventHandlerCount()
        {
            // Calls beyond the number of increments are ignored and return 0, so the count never
            // becomes negative.
            lock (eventHandlerCountLock)
            {
                // The count should never go below zero.
                if (eventHandlerCount == 0) 
                {
                    return 0;
                }

                eventHandlerCount--;
                // If we just unregistered the last event handler, shut down
                // event handling for the AppDomain.
                if (eventHandlerCount == 0)
                {
                    // Called with the count lock still held, so an increment cannot restart
                    // handling while this shutdown runs.
                    CallbackManager.ShutDownEventHandling();
                }

                return eventHandlerCount;
            }
        }

        /// <summary>
        /// Return true if any AppDomain in this process is interested in event
        /// notifications.
        /// </summary>
        internal static bool HaveEventHandlers
        {
            // Read without eventHandlerCountLock; StartUpEventHandling and ShutDownEventHandling
            // call this again on every pass, so a stale value is corrected on the next pass.
            get { return eventHandlerCount > 0; }
        }

        /// <summary>
        /// Register to start event handling on the invocationGridKey storlib key.
        /// </summary>
        internal static void StartInvocationGridEventHandling(
            StateServerKey invocationGridKey)
        {
            using (StateServerHandle handle = new StateServerHandle())
            {
                // The invocation grid appId must be registered for events before sosslib starts
                // event handling for the grid key; any value other than 1 below is a failure.
                CallbackManager.RegisterAppId(SYDAVAN_IG_EVENT_HANDLING_APP_ID);

                int retVal = Sosslib.StartIgEventHandling(
                        handle, invocationGridKey.StorlibKey);

                if (retVal != StateServerException.SC_RETURN_TRUE)
                {
                    throw new StateServerException(
                        "start IG event handling", retVal, null);
                }
            }
        }

        #region Internal variables and methods to handle event handler count
        /// <summary>
        /// Counter of the number of AppDomains with event handlers.  If this goes
        /// from 0 to 1 we start up event handling for the registered appIds.
        /// Conversely, if the count goes from 1 to 0, we shut it down.  We keep
        /// it in a separate location from notification handlers to plug the race
        /// that would occur with a window between the determination of the count
        /// and the registration with sosslib.
        /// </summary>
        static int eventHandlerCount = 0;
        /// <summary>
        /// Object used to lock access to the AppDomain delegate count.
        /// </summary>
        static object eventHandlerCountLock = new object();

        #endregion
    }
}
