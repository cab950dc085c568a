/*
 * Holds the current Mission for binding, plus a ShowContent flag that starts as true. Assigning a
 * different mission sets ShowContent to false for null and to true otherwise.
 */
using Caliburn.Micro;
using iXProcess.Project;

namespace iXProcess.UiInfo.UiMissionInfo;

internal class UiMissionInfoViewModel : PropertyChangedBase
{
    public UiMissionInfoViewModel()
    {
    }

    Mission _mission;

    bool _showContent = true;

    private void UpdateInfo()
    {
        ShowContent = true; // Override value. We shouldn't show the phase without the mission
    }

    #region Properties
    public bool ShowContent
    {
        get => _showContent;
        set => Set(ref _showContent, value);
    }


    public Mission Mission
    {
        get => _mission;
        set
        {
            // Assigning the same reference again skips both the store and the flag update.
            if (value != Mission)
            {
                Set(ref (_mission), value);

                // With a null mission the method returns early, so UpdateInfo cannot turn the
                // content back on.
                if (_mission is null)
                {
                    ShowContent = false;
                    return;
                }

                UpdateInfo();
            }

        }
    }

    #endregion // Properties
}
