/*
 * View model for a titled group of settings whose visibility follows its children. The group shows
 * only when its base visibility is on and at least one added setting is visible. Settings are
 * appended through AddSetting, and the column count is a bindable property that starts at 1.
 */
using System.Windows;
using Caliburn.Micro;

namespace iXProcess.UiSettings;

internal class SettingsGroupViewModel : SettingsItemBase<SettingsGroupView>
{
    public SettingsGroupViewModel(string groupName)
    {
        Title = groupName;
        // A null or empty name hides the header; otherwise NameVisible keeps its default,
        // Visibility.Visible.
        if (string.IsNullOrEmpty(groupName))
        {
            NameVisible = Visibility.Collapsed;
        }
    }

    #region UI Properties

    public void AddSetting(Settings2Item setting)
    {
        SettingList.Add(setting);
        NotifyOfPropertyChange(() => SettingList);
    }

    public int NoOfColumns
    {
        get
        {
            return _noOfColumns;
        }
        set
        {
            Set(ref _noOfColumns, value);
        }
    }

    public Visibility NameVisible { get; set; }

    public override bool ShowAdvancedSettings
    {
        set
        {
            base.ShowAdvancedSettings = value;
            // Group visibility is computed, so bindings are told to re-read it whenever the
            // advanced-settings switch is written.
            NotifyOfPropertyChange("IsVisible");
        }
    }

    public override bool IsVisible
    {
        get
        {
            if (!base.IsVisible)
            {
                return base.IsVisible;
            }

            // An empty list yields false, so a group without settings stays hidden.
            bool visible = false;
            foreach (var setting in SettingList)
            {
                visible |= setting.IsVisible;
            }
            return visible;
        }
        set
        {
            base.IsVisible = value;
        }
    }

    #endregion UI Properties

    public BindableCollection<Settings2Item> SettingList { get; private set; } = new BindableCollection<Settings2Item>();

    private int _noOfColumns = 1;
}
