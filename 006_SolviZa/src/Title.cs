/*
 * Builds a title bar: a borderless group with a dark blue background that holds a slot for user
 * content and a close Button. setContent, getContent and removeContent act only on that slot, so
 * the close button stays in place. setContentSize positions the button and the slot, and hides the
 * button when the bar is smaller than MinTitleBarHeight. closeButtonVisibility keeps the
 * visibility the caller asked for, so it can be restored when size or title visibility allows.
 */
using System;
using System.Runtime.InteropServices;

class Title : SolviZa.BorderedScreenGroup
{
    private Button closeButton;
    private bool closeButtonVisibility;

    private SolviZa.ScreenGroup group, userContent;

    public Title() : base(SolviZa.BorderedScreenGroup.BorderStyle.None)
    {
        closeButtonVisibility = true;
        try
        {
            closeButton = new Button();
            group = new SolviZa.ScreenGroup();
            userContent = new SolviZa.ScreenGroup();
            setBackgroundColor(new SolviZa.Color(35, 63, 128));   // Hue 227%/saturation 73%/brightness 50%

            group.add(userContent);
            // The close button is a ButtonSize square, and this call also lays out its X lines.
            closeButton.setContentSize(new SolviZa.ScreenDistance(Module1.ButtonSize), new SolviZa.ScreenDistance(Module1.ButtonSize));
            group.add(closeButton);
            // base.setContent is needed because this class's own setContent only fills the user
            // slot.
            base.setContent(group);
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public void setContent(SolviZa.ScreenGroup gcnewGroup)
    {
        // The slot is cleared first so it holds at most one user group, which getContent returns
        // as its front.
        userContent.clear();
        userContent.add(gcnewGroup);
        GC.KeepAlive(this);
    }

    public SolviZa.ScreenGroup getContent()
    {
        SolviZa.ScreenGroup gcscreenGroup_ret;

        gcscreenGroup_ret = (SolviZa.ScreenGroup)(userContent.getFront());
        GC.KeepAlive(this);
        return gcscreenGroup_ret;
    }

    public void removeContent()
    {
        userContent.clear();
        GC.KeepAlive(this);
    }

    public void setContentSize(SolviZa.ScreenDistance newWidth, SolviZa.ScreenDistance newHeight)
    {
        base.setContentSize(newWidth, newHeight);
        // Both width and height must reach MinTitleBarHeight.
        if (newWidth.PixelValue >= Module1.MinTitleBarHeight && newHeight.PixelValue >= Module1.MinTitleBarHeight)
        {
            // For a 200 by 24 bar and a button size of 16, the button sits at (178, 2). That is 22
            // pixels from the right edge, and (24-16)/2 less 2 from the top.
            closeButton.Position = new SolviZa.ScreenPoint(newWidth.PixelValue - 22, (newHeight.PixelValue - Module1.ButtonSize) / 2 - 2);
            closeButton.Visibility = closeButtonVisibility;
            userContent.Position = new SolviZa.ScreenPoint(0, (int)(newHeight.PixelValue - 1));
        }
        else
        {
            // The stored preference is kept, so a later large enough size shows the button again.
            closeButton.Visibility = false;
        }

        GC.KeepAlive(this);
    }

    public void setTransparency([MarshalAs(UnmanagedType.U1)] bool transparent)
    {
        base.setTransparency(transparent);
        closeButton.setTransparency(transparent);
        GC.KeepAlive(this);
    }

    public void setVisibility([MarshalAs(UnmanagedType.U1)] bool visible)
    {
        base.Visibility = visible;
        // Hiding the title also hides the button, and showing it brings back the stored
        // preference.
        closeButton.Visibility = visible ? closeButtonVisibility : false;
        GC.KeepAlive(this);
    }

    public void setCloseButtonVisibility([MarshalAs(UnmanagedType.U1)] bool visible)
    {
        if (closeButtonVisibility != visible)
        {
            closeButtonVisibility = visible;
            closeButton.Visibility = visible;
        }
        GC.KeepAlive(this);
    }

    public void setBackGroundColor(SolviZa.Color color)
    {
        setBackgroundColor(color);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsUserContentEmpty()
    {
        bool gcboolean_ret;

        gcboolean_ret = userContent.isEmpty();
        GC.KeepAlive(this);
        return gcboolean_ret;
    }

    public Button getCloseButton()
    {
        return closeButton;
    }
}
