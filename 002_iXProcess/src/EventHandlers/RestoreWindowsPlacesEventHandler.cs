/*
 * Restores the application's window positions when a restore-window-places event arrives from the
 * UI configuration event group. The constructor subscribes through a dispatcher tied to the
 * creating thread, and HandleDataEvent then calls the App's restore method.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Threading;
using iXProcess.EventGroups;
using DalveRix.DataEvents;
using DalveRix.Logging;
using Application = System.Windows.Application;

namespace iXProcess.EventHandlers;

internal class RestoreWindowsPlacesEventHandler : IDataEventHandler
{
    private DataEventDispatcher _dataEventDispatcher;

    public RestoreWindowsPlacesEventHandler(UiConfigurationEventGroup uiConfigurationEventGroup)
    {
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        uiConfigurationEventGroup.RestoreWindowsPlaces.Subscribe(_dataEventDispatcher);
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // Only client id 0 triggers the restore; events for any other client id are dropped.
        if (clientId == 0)
        {
            ((App)Application.Current).RestoreWindowsPositions();
        }
    }
}
