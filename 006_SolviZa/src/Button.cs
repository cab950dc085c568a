/*
 * Draws a raised button with an X made of two black 2-pixel lines, and keeps its pressed state
 * only in its border style. The constructor puts both lines in a group that becomes the button's
 * content. The lines get no points until setContentSize is called. onPressed sinks the border,
 * onReleased raises it, and isPressed reads the border back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

class Button : SolviZa.BorderedScreenGroup
{
    private SolviZa.ScreenPolyline line1, line2;
    private SolviZa.ScreenGroup group;

    public Button() : base(SolviZa.BorderedScreenGroup.BorderStyle.Raised)
    {
        try
        {
            line1 = new SolviZa.ScreenPolyline();
            line2 = new SolviZa.ScreenPolyline();
            group = new SolviZa.ScreenGroup();
            setBackgroundColor(new SolviZa.Color(212, 208, 201));   // Hue 60%/saturation 15%/brightness 83%

            line1.PrimitiveColor = new SolviZa.Color(0, 0, 0);
            line1.LineWidth = 2;
            group.add(line1);

            line2.PrimitiveColor = new SolviZa.Color(0, 0, 0);
            line2.LineWidth= 2;
            group.add(line2);
            setContent(group);
        }
        catch
        {
            // If any step fails, the partly built object is disposed before the exception is
            // passed on.
            Dispose();
            throw;
        }
    }

    public void setContentSize(SolviZa.ScreenDistance newWidth, SolviZa.ScreenDistance newHeight)
    {
        base.setContentSize(newWidth, newHeight);
        List<SolviZa.ScreenPoint> points = new List<SolviZa.ScreenPoint>();
        points.Add(new SolviZa.ScreenPoint(3, 3));
        // For a 16 by 16 content, line1 runs from (3,3) to (11,11) and line2 from (11,3) to
        // (3,11). The X is inset 3 pixels at the top and left and 5 at the bottom and right.
        points.Add(new SolviZa.ScreenPoint(newWidth.PixelValue - 5, newHeight.PixelValue - 5));
        line1.setPoints(points);
        // The same list is emptied so that line2 gets only its own two points.
        points.Clear();
        points.Add(new SolviZa.ScreenPoint(newWidth.PixelValue - 5, (int)3));
        points.Add(new SolviZa.ScreenPoint(3, newHeight.PixelValue - 5));
        line2.setPoints(points);
        GC.KeepAlive(this);
    }

    public void onPressed()
    {
        setBorderStyle(SolviZa.BorderedScreenGroup.BorderStyle.Sunken);
    }

    public void onReleased()
    {
        setBorderStyle(SolviZa.BorderedScreenGroup.BorderStyle.Raised);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool isPressed()
    {
        // There is no separate pressed flag: a Sunken border means pressed, and any other style
        // means released.
        return ((getBorderStyle() == SolviZa.BorderedScreenGroup.BorderStyle.Sunken ? (byte)1 : (byte)0) != 0);
    }
}
