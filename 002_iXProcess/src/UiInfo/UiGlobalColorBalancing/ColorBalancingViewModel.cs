/*
 * Wraps one ImageData as a bindable row for colour balancing and passes through the image's
 * description and tags. It listens to the image's change event and re-raises only the Tags change.
 * Move and ResetManuallyMoved first mark the row selected, then call the matching callback. The
 * owner must assign these callbacks beforehand, because they are invoked without a null check.
 */
using Caliburn.Micro;
using iXProcess.Project;
using System.ComponentModel;

namespace iXProcess.UiInfo.UiGlobalColorBalancing;

internal class ColorBalancingViewModel : PropertyChangedBase
{
    private bool _isSelected = false;

    public System.Action OnMove;
    public System.Action OnResetManuallyMoved;

    public ColorBalancingViewModel(ImageData image)
    {
        Image = image;
        Image.OnImageDataChanged += OnImageDataChanged;
    }

    private void OnImageDataChanged(ImageData imageData, PropertyChangedEventArgs args)
    {
        // nameof(Tags) is "Tags", so only an image change reported under that name refreshes the
        // binding.
        if (args.PropertyName == nameof(Tags))
        {
            NotifyOfPropertyChange(() => Tags);
        }
    }

    public void Move()
    {
        IsSelected = true;

        OnMove.Invoke();
    }

    public void ResetManuallyMoved()
    {
        IsSelected = true;

        OnResetManuallyMoved.Invoke();
    }

    public string Description
    {
        get
        {
            return Image.GeographicNiceName;
        }
    }

    public string Tags
    {
        get
        {
            return Image.TagsAsText;
        }
    }

    private string _info = "";
    public string Info
    {
        get => _info;
        set => Set(ref _info, value);
    }

    private string _moveText = "";
    public string MoveText
    {
        get => _moveText;
        set => Set(ref _moveText, value);
    }

    private bool _isManuallyMoved;
    public bool IsManuallyMoved
    {
        get => _isManuallyMoved;
        set => Set(ref _isManuallyMoved, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Notifies on every set, even with an unchanged value, so selecting the row again
            // still raises the event.
            _isSelected = value;
            NotifyOfPropertyChange(nameof(IsSelected));
        }
    }

    public ImageData Image { get; }
}
