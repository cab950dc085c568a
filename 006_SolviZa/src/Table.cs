using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /// <summary>
    /// Table nests a title bar, a bordered body and a frame rectangle inside an outer border group,
    /// and the title text group is added straight to the table so it draws over the title bar.
    /// Every setter that changes a size, border or visibility calls updateLayout so the outer
    /// border, the frame and the body position stay consistent.
    /// </summary>
    public class Table : ScreenPresentation
    {
        private bool transparencyEnabled;   //!< Whether transparency is currently enabled or not.
        /// <summary>
        /// Kept in step with ContentBorderStyle: 0 for None, 1 for Simple, 2 for the bevelled and
        /// framed styles. updateLayout reads it for the edge sums.
        /// </summary>
        private uint contentEdgeWidth;  //!< The width of the table content edge, it depends on the table border style.
        /// <summary>
        /// Either 2 or 0, set by FrameVisibility. It offsets the title and body from the outer
        /// border.
        /// </summary>
        private uint frameWidth;        //!< The width of the table frame (if any).
        private ScreenGroup title;      //!< The title widget.
        private ScreenGroup border;     //!< The table border.
        private ScreenGroup _content;    //!< The table content.
        private ScreenGroup group;      //!< The group that contains the table.
        private ScreenGroup titleGroup; //!< The title bar content.
        private ScreenRectangle frame;  //!< The table frame.
        private ScreenString _titleText; //!< The table title.
        /*! Table border styles.
         The border styles define the border rendering of the table content. */
        public enum BorderStyle
        {
            None = 0, //!< No border rendering.
            Simple,   //!< 1-pixel black line.
            Sunken,   //!< 2-pixel sunken bevel.
            Raised,   //!< 2-pixel raised bevel.
            Framed    //!< 2-pixel gray line.
        }

        /*! Parts of the table a point can fall in.
         \sa hitTest */
        public enum HitTestType
        {
            Outside = 0,  //!< The point is outside the table.
            Inside,       //!< The point is inside the table body.
            LeftBorder,   //!< The point is on the left border.
            TopBorder,    //!< The point is on the top border.
            RightBorder,  //!< The point is on the right border.
            BottomBorder, //!< The point is on the bottom border.
            CloseButton,  //!< The point is on the close button.
            TitleBar      //!< The point is on the title bar.
        }

        /*! Constructs a new table widget.
         The title bar height will be the minimum size specified in Module1, see MinTitleBarHeight.
         You can change the content size later using the #setContentSize method. */
        public Table() : base()
        {
            // Transparency only reaches the child groups while this stays true; nothing shown here
            // sets it false.
            transparencyEnabled = true;
            frameWidth = 2;
            try
            {
                group = new ScreenGroup();
                titleGroup = new ScreenGroup();
                frame = new ScreenRectangle();
                _titleText = new ScreenString();

                // The outer border and the body are both bordered groups so each can carry its own
                // bevel style and background.
                border = new BorderedScreenGroup();
                _content = new BorderedScreenGroup();
                title = new Title();
                // create title
                ((Title)title).Position = new ScreenPoint((int)frameWidth, (int)frameWidth);

                // group title and table content together
                group.add(title);
                group.add(_content);

                // add frame
                frame.PrimitiveColor = new Color(255, 0, 0);
                frame.EdgeWidth = frameWidth;

                // The frame goes in after the title and body, so it is the last child of the
                // group.
                group.add(frame);

                // group title and content inside a border
                ((BorderedScreenGroup)(border)).setContent(group);
                // set border background
                ((BorderedScreenGroup)(border)).setBackgroundColor(new Color(0, 0, 0));

                // add border to the table
                add((BorderedScreenGroup)(border));

                // Setting the styles and the title height through the properties runs updateLayout
                // each time, so the sizes are consistent once construction finishes.
                Pickability = true;
                ((BorderedScreenGroup)_content).setBorderStyle(BorderedScreenGroup.BorderStyle.Sunken);
                // contentEdgeWidth is still 0 here, so this layout pass treats the body edge as
                // missing. The ContentBorderStyle call on the next line sets it to 2 and lays out
                // again.
                TableBorderStyle = BorderStyle.Raised;
                ContentBorderStyle = BorderStyle.Sunken;
                TitleBarHeight = new ScreenDistance(Module1.MinTitleBarHeight);
                TitleBarVisibility = true;
                FrameVisibility = true;
                // This replaces the red frame colour set above before the table is ever shown.
                FrameColor = new Color(212, 208, 200); // Saturation 15%/brightness 83%
                // setup title text
                _titleText.Font = new BasicFont("Arial", BasicFont.BasicFontStyle.Bold);
                _titleText.FontSize = (uint)Module1.TITLE_FONT_SIZE;
                _titleText.PrimitiveColor = new Color(255, 255, 255);
                _titleText.VAlignment = ScreenString.VerticalAlignment.VerticalBaselineToBottom;
                // The title text is empty at first; TitleText sets it later.
                _titleText.Text = "";
                titleGroup.Position = new ScreenPoint(6, 6);
                titleGroup.add(_titleText);
                titleGroup.Visibility = true;
                // add title text scree group to the title
                add(titleGroup);
            }
            catch
            {
                // Releases whatever was already built before the exception is passed on to the
                // caller.
                Dispose();
                throw;
            }
        }

        /*! The table content. This is the content of the table body, not the title bar.
         Setting it replaces any previous body content; to remove the body content use #removeContent.
         \sa TitleBarContent
         */
        public ScreenGroup Content
        {
            get
            {
                ScreenGroup gcscreenGroup_ret;

                // This returns what the body group holds, not the body group itself.
                gcscreenGroup_ret = ((BorderedScreenGroup)(_content)).getContent();
                GC.KeepAlive(this);
                return gcscreenGroup_ret;
            }
            set
            {
                ((BorderedScreenGroup)(_content)).removeContent();
                ((BorderedScreenGroup)(_content)).setContent(value);
                GC.KeepAlive(this);
            }
        }

        /*! Removes the table body content set by a previous call to #Content.
         This has no effect if the table body is empty. */
        public void removeContent()
        {
            ((BorderedScreenGroup)(_content)).removeContent();
            GC.KeepAlive(this);
        }

        /*! The table title bar content.
         Setting it replaces any previous title bar content and hides the title text; to remove
         the title content use #removeTitleBarContent.
         \sa Content
         */
        public ScreenGroup TitleBarContent
        {
            get
            {
                ScreenGroup gcscreenGroup_ret;

                gcscreenGroup_ret = ((Title)title).getContent();
                GC.KeepAlive(this);
                return gcscreenGroup_ret;
            }
            set
            {
                ((Title)title).setContent(value);
                // Custom title content and the title text are not shown together: once content is
                // present, the text group is hidden.
                if (!(((Title)title).IsUserContentEmpty()) && titleGroup.Visibility)
                    titleGroup.Visibility = false;
                GC.KeepAlive(this);
            }
        }

        /*! Removes the table title bar content set by a previous call to #TitleBarContent.
         This has no effect if the title bar content is empty. */
        public void removeTitleBarContent()
        {
            ((Title)title).removeContent();
            // Shows the title text again only when no custom content is left.
            if ((((Title)title).IsUserContentEmpty()) && !titleGroup.Visibility)
                titleGroup.Visibility = true;
            GC.KeepAlive(this);
        }

        /*! The height of the table title bar.
         The default value is Module1.MinTitleBarHeight.
         \sa ContentHeight, TitleBarVisibility, ScreenDistance */
        public ScreenDistance TitleBarHeight
        {
            set
            {
                // Keeps the current width so only the height changes. The title may adjust the
                // stored height, which is why TitleBarContentHeight can differ from the value set.
                ScreenDistance width = ((Title)title).getContentWidth();
                ScreenDistance oldHeight = ((Title)title).getContentHeight();

                ((Title)title).setContentSize(width, value);
                updateLayout();
            }
        }

        /*! Returns the height of the title bar content size. It might be different from the value passed to #TitleBarHeight. */
        public ScreenDistance TitleBarContentHeight
        {
            get
            {
                ScreenDistance gcscreenDistance_ret;

                gcscreenDistance_ret = ((Title)title).getContentHeight();
                GC.KeepAlive(this);
                return gcscreenDistance_ret;
            }
        }

        /*! Returns the width of the title bar content size. */
        public ScreenDistance TitleBarContentWidth
        {
            get
            {
                ScreenDistance gcscreenDistance_ret;

                gcscreenDistance_ret = ((Title)title).getContentWidth();
                GC.KeepAlive(this);
                return gcscreenDistance_ret;
            }
        }

        /*! The border style for the table, independent of the content border style. 
         The default value is #Raised.
         \sa ContentBorderStyle, BorderStyle
         */
        public BorderStyle TableBorderStyle
        {
            get
            {
                BorderedScreenGroup.BorderStyle style;

                style = ((BorderedScreenGroup)(border)).getBorderStyle();
                GC.KeepAlive(this);
                return (BorderStyle)(style);
            }
            set
            {
                ((BorderedScreenGroup)(border)).setBorderStyle((BorderedScreenGroup.BorderStyle)value);
                updateLayout();
            }
        }

        /*! Sets the size of the table contents to the given size.
         Sizes that are not positive are ignored.
         \param width The new table content width.
         \param height The new table content height.
         */
        public void setContentSize(ScreenDistance width, ScreenDistance height)
        {
            // Both sizes must be above zero, or the call does nothing at all and no layout runs.
            if (width.PixelValue > 0 && height.PixelValue > 0)
            {
                ((BorderedScreenGroup)_content).setContentSize(width, height);
                updateLayout();
            }
        }

        /*! The border content height. It might be different than the one passed to #setContentSize. */
        public ScreenDistance ContentHeight
        {
            get
            {
                ScreenDistance titleHeight, gcscreenDistance_ret;

                titleHeight = ((Title)title).getContentHeight();
                gcscreenDistance_ret = ((BorderedScreenGroup)(border)).getContentHeight();
                // The outer border height includes the title bar, so the title height is taken
                // away while the bar is visible.
                if (TitleBarVisibility)
                    gcscreenDistance_ret = new ScreenDistance(gcscreenDistance_ret.PixelValue - titleHeight.PixelValue);
                GC.KeepAlive(this);
                return (gcscreenDistance_ret);
            }
        }

        /*! The border content width. It might be different than the one passed to #setContentSize. */
        public ScreenDistance ContentWidth
        {
            get
            {
                ScreenDistance gcscreenDistance_ret;

                gcscreenDistance_ret = ((BorderedScreenGroup)(border)).getContentWidth();
                GC.KeepAlive(this);
                return (gcscreenDistance_ret);
            }
        }

        /*! The border style for the table content. The content border is used to insert the user content.
         The default value is #Sunken.
         \sa TableBorderStyle, BorderStyle
         */
        public BorderStyle ContentBorderStyle
        {
            get
            {
                BorderedScreenGroup.BorderStyle style;

                style = ((BorderedScreenGroup)(_content)).getBorderStyle();
                GC.KeepAlive(this);
                return (BorderStyle)style;
            }
            set
            {
                // Values outside the enum leave contentEdgeWidth as it was.
                switch (value)
                {
                    case BorderStyle.None:
                        contentEdgeWidth = 0;
                        break;
                    case BorderStyle.Simple:
                        contentEdgeWidth = 1;
                        break;
                    case BorderStyle.Sunken:
                    case BorderStyle.Raised:
                    case BorderStyle.Framed:
                        contentEdgeWidth = 2;
                        break;
                }
                ((BorderedScreenGroup)(_content)).setBorderStyle((BorderedScreenGroup.BorderStyle)value);
                updateLayout();
            }
        }

        /*! Enables or disables table transparency. */
        public bool Transparency
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                var gcboolean_ret = ((BorderedScreenGroup)(border)).isTransparent();
                GC.KeepAlive(this);
                return (gcboolean_ret);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // The title, the outer border and the body change together, so their transparency
                // never differs from one another.
                if (transparencyEnabled)
                {
                    ((Title)title).setTransparency(value);
                    ((BorderedScreenGroup)(border)).setTransparency(value);
                    ((BorderedScreenGroup)(_content)).setTransparency(value);
                }
                GC.KeepAlive(this);
            }
        }

        /*! Controls the visibility of the table frame, if any.
         The default value is \c true.
         \sa FrameColor */
        public bool FrameVisibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                var gcboolean_ret = ((DisplayObject)frame).Visibility;
                GC.KeepAlive(this);
                return (gcboolean_ret);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Hiding the frame also removes its 2-pixel inset from the layout, so the body
                // moves out to the outer border.
                if (value)
                    frameWidth = 2;
                else
                    frameWidth = 0;
                frame.Visibility = value;
                updateLayout();
            }
        }

        /*! Sets the frame color.
         The default color is (212, 208, 200). */
        public Color FrameColor
        {
            get
            {
                Color gcscreenPrimitiveColor_ret;

                gcscreenPrimitiveColor_ret = ((Primitive)frame).PrimitiveColor;
                GC.KeepAlive(this);
                return (gcscreenPrimitiveColor_ret);
            }
            set
            {
                ((Primitive)frame).PrimitiveColor = value;
                GC.KeepAlive(this);
            }
        }

        /*! Controls the visibility of the table title bar.
         The default value is \c true.
         \sa TitleBarHeight */
        public bool TitleBarVisibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                var gcboolean_ret = ((DisplayObject)title).Visibility;
                GC.KeepAlive(this);
                return (gcboolean_ret);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // An unchanged value is skipped so layout is not run again for nothing.
                if (value != TitleBarVisibility)
                {
                    ((Title)title).Visibility = value;
                    // The title text follows the bar's visibility only when there is no custom
                    // content. With custom content the text stays hidden.
                    if (((Title)title).IsUserContentEmpty())
                        titleGroup.Visibility = value;
                    updateLayout();
                }
            }
        }

        /*! Controls the visibility of the close button. */
        public bool CloseButtonVisibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // This reads the button's actual visibility, which the title turns off when it is
                // too small to hold the button.
                var gcboolean_ret = ((DisplayObject)((Title)title).getCloseButton()).Visibility;
                GC.KeepAlive(this);
                return (gcboolean_ret);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                ((Title)title).setCloseButtonVisibility(value);
                GC.KeepAlive(this);
            }
        }

        /*! Controls the visibility of the background rectangle that belongs to the table.
         \sa BackgroundColor */
        public bool BackgroundVisibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                var gcboolean_ret = ((BorderedScreenGroup)(border)).isBackgroundVisible();
                GC.KeepAlive(this);
                return (gcboolean_ret);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                ((Title)title).setBackgroundVisibility(value);
                ((BorderedScreenGroup)(border)).setBackgroundVisibility(value);
                ((BorderedScreenGroup)(_content)).setBackgroundVisibility(value);
                GC.KeepAlive(this);
            }
        }

        /*! Sets the background color of the table border and content containers. */
        public Color BackgroundColor
        {
            get
            {
                Color gcscreenPrimitiveColor_ret;

                gcscreenPrimitiveColor_ret = ((BorderedScreenGroup)(border)).getBackgroundColor();
                GC.KeepAlive(this);
                return (gcscreenPrimitiveColor_ret);
            }
            set
            {
                ((BorderedScreenGroup)(border)).setBackgroundColor(value);
                ((BorderedScreenGroup)(_content)).setBackgroundColor(value);
                GC.KeepAlive(this);
            }
        }

        /*! Sets the title bar background color only. */
        public Color TitleBarBackgroundColor
        {
            get
            {
                Color gcscreenPrimitiveColor_ret;

                gcscreenPrimitiveColor_ret = ((Title)title).getBackgroundColor();
                GC.KeepAlive(this);
                return (gcscreenPrimitiveColor_ret);
            }
            set
            {
                ((Title)title).setBackgroundColor(value);
                GC.KeepAlive(this);
            }
        }

        /*! Sets the title text. The string can contain a carriage return character to form a multi-line text.
         */
        public string TitleText
        {
            set
            {
                // Setting text brings the text group back if it was hidden and no custom content
                // is present. A hidden title bar will still not show it.
                if (((Title)title).IsUserContentEmpty() && !titleGroup.Visibility && TitleBarVisibility)
                {
                    titleGroup.Visibility = true;
                }
                _titleText.Text = value;
                GC.KeepAlive(this);
            }
        }

        /*! Sets the title bar text color.
         The default color is (255,255,255). */
        public Color TitleBarTextColor
        {
            get
            {
                Color gcscreenPrimitiveColor_ret;

                gcscreenPrimitiveColor_ret = ((Primitive)_titleText).PrimitiveColor;
                GC.KeepAlive(this);
                return (gcscreenPrimitiveColor_ret);
            }
            set
            {
                ((Primitive)_titleText).PrimitiveColor = value;
                GC.KeepAlive(this);
            }
        }

        /*! Determines whether a point in screen coordinates falls in any part of the table.
         \param point The point in screen coordinates.
         \return The part of the table the point falls in. */
        public HitTestType hitTest(ScreenPoint point)
        {
            HitTestType gctableHitTestType_ret;

            // The title is tested first because it lies inside the outer border, which would
            // otherwise report the point as Inside.
            if (TitleBarVisibility)
            {
                var hitTest = ((Title)title).hitTest(point);
                if (hitTest == BorderedScreenGroup.HitTestType.Inside)
                {
                    // check if the point falls in the close button
                    if (CloseButtonVisibility && ((Title)title).getCloseButton().hitTest(point) != BorderedScreenGroup.HitTestType.Outside)
                    {
                        gctableHitTestType_ret = Table.HitTestType.CloseButton;
                        GC.KeepAlive(this);
                        return gctableHitTestType_ret;
                    }
                    gctableHitTestType_ret = Table.HitTestType.TitleBar;
                    GC.KeepAlive(this);
                    return gctableHitTestType_ret;
                }
                switch (hitTest)
                {
                    // The title's bottom edge touches the body, so a hit there counts as the title
                    // bar, not a border of the table.
                    case BorderedScreenGroup.HitTestType.BottomBorder:
                        gctableHitTestType_ret = Table.HitTestType.TitleBar;
                        GC.KeepAlive(this);
                        return gctableHitTestType_ret;
                    case BorderedScreenGroup.HitTestType.LeftBorder:
                    case BorderedScreenGroup.HitTestType.TopBorder:
                    case BorderedScreenGroup.HitTestType.RightBorder:
                        // The cast relies on the matching numeric order of the two hit-test enums.
                        gctableHitTestType_ret = (SolviZa.Table.HitTestType)(hitTest);
                        GC.KeepAlive(this);
                        return gctableHitTestType_ret;
                }
            }

            // no title, check at table level
            var tableHitTest = ((BorderedScreenGroup)(border)).hitTest(point);
            // A hit test on the outer border; points on the title's other parts have already
            // returned.
            gctableHitTestType_ret = (SolviZa.Table.HitTestType)(tableHitTest);
            GC.KeepAlive(this);
            return gctableHitTestType_ret;
        }

        /*! Handles the pressing and releasing of the table close button.
         \param pressed Whether the close button is pressed or released. */
        public void onCloseButton([MarshalAs(UnmanagedType.U1)] bool pressed)
        {
            // The press only changes how the button looks; closing the table is left to the
            // caller.
            if (pressed)
                ((Title)title).getCloseButton().onPressed();
            else
                ((Title)title).getCloseButton().onReleased();
            GC.KeepAlive(this);
        }

        /// Layout changed, update the title position.
        private void updateLayout()
        {
            // Starts at 1 so that, with no title bar, the "-1" terms below come to zero.
            ScreenDistance verSize = new ScreenDistance(1);
            ScreenDistance contentWidth = ((BorderedScreenGroup)_content).getContentWidth();
            ScreenDistance contentHeight = ((BorderedScreenGroup)_content).getContentHeight();
            // The frame and the body edge count once on each side. Example: a frame of 2 and an
            // edge of 2 give 8.
            int edgeSize = (int)(frameWidth + contentEdgeWidth) * 2;
            int totalHeight;

            if (title.Visibility)
            {
                _ = ((Title)title).getContentWidth();
                verSize = ((Title)title).getContentHeight();

                ((Title)title).setContentSize(new ScreenDistance(contentWidth.PixelValue + (int)(contentEdgeWidth) * 2), verSize);
                ((Title)title).Position = new ScreenPoint((int)frameWidth, (int)frameWidth);
            }
            // The "-1" terms below overlap the title's last row with the body's first row by one
            // pixel.
            totalHeight = contentHeight.PixelValue + verSize.PixelValue;
            ((BorderedScreenGroup)(border)).setContentSize(new ScreenDistance(contentWidth.PixelValue + edgeSize),
                                                        new ScreenDistance(edgeSize + totalHeight - 1));
            ((BorderedScreenGroup)_content).Position = new ScreenPoint((int)frameWidth, (int)frameWidth + verSize.PixelValue - 1);

            frame.FirstCorner = new ScreenPoint(1, 1);
            // Example: a body of 200 by 100, a title 20 high and edges summing to 8 give corners
            // (1,1) and (207,126).
            frame.SecondCorner = new ScreenPoint(contentWidth.PixelValue + (edgeSize - 1), edgeSize + totalHeight - 2);
            GC.KeepAlive(this);
        }
    }

}
