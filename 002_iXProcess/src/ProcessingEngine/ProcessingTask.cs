/*
 * Holds the image inspector event group passed at construction; its dispatcher handler and Start
 * have empty bodies, so calling them has no effect.
 */
using System;
using iXProcess.EventGroups;
using DalveRix.DataEvents;

namespace iXProcess.ProcessingEngine
{
    class ProcessingTask
    {
        UiImageInspectorEventGroup _uiImageInspectorEventGroup;

        public ProcessingTask(IDataEventHandler owner, UiImageInspectorEventGroup group)
        {
            _uiImageInspectorEventGroup = group;
        }

        void HandleDataEventDispatcher(int key, int clientId, DataEventBase dataEvent, Action<DataEventBase> action)
        {
           
        }


        public void Start()
        {
        }
    }
}
