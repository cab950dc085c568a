using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /**
     * A screenwidget that provides a bordered content area. Offers several border styles
     * and a white background at the moment.<br>
     * The content has to be set via the setContent method and the content area has to be set via the setContentSize method.<br>
     * You must not set the position of the content group directly but only through the setContent method!<br>
     * Another way than setting the content via setContent is to create basic primitives and working with them, but this implementation
     * is easier to use.
     * @see BasicFill
     * @see ScreenWidget
     */
    internal class BorderedScreenGroup : ScreenGroup
    {
        public enum BorderStyle
        {
            None    = 0,
            Simple  = 1,
            Sunken  = 2,
            Raised  = 3,
            Framed  = 4
        };

        public enum HitTestType
        {
            Outside        = 0,
            Inside         = 1,     //!< Inside the widget-background (content area).
            LeftBorder     = 2,        //!< Over the left border.
            TopBorder      = 3,        //!< Over the upper border.
            RightBorder    = 4,        //!< Over the right border.
            BottomBorder   = 5         //!< Over the lower border.
        }

        /// <summary>
        /// The background colour set here is replaced by init, so the background starts white.
        /// </summary>
        public BorderedScreenGroup( BorderStyle style)
        {
            transparency = false;

            backVisibility = true;
            backColor = new Color((byte)0, (byte)0, (byte)0);

            // init must run before setBorderStyle, which uses the edges and body it creates.
            init();
            setBorderStyle(style);

        }

        /**
         * Constructor.<br>
         * Defaultstyle: Simple
         */
        public BorderedScreenGroup()
        {
            
            transparency = false;

            backVisibility = true;
            backColor = new Color((byte)0, (byte)0, (byte)0);

            init();

            setBorderStyle(BorderedScreenGroup.BorderStyle.Simple);

        }

        /**
         * Sets the content of this widget to an existing group.<br>
         * @param group the group that will be displayed as the content.
         */    
        public void setContent( ScreenGroup group)
        {
            /*
             * Clear, so that multiple calls to setContent do not allocate more than one configuration.
             */ 
            content.clear();

            content.add(group);

            GC.KeepAlive(this);
        }
        /**
         * gets the content
         * @return the content of this widget.
         */
        public ScreenGroup getContent()
        {
            DisplayObject retVal = content.getFront();
            GC.KeepAlive(this);
            // The cast assumes the front child is a ScreenGroup, which holds as long as content is
            // only filled through setContent.
            return (ScreenGroup)retVal;
        }

        public void removeContent()
        {
            content.clear();
            GC.KeepAlive(this);
        }
        /**
         * Sets the style of the borders<br>
         * @param style Either none, simple or sunken
         */
        public void setBorderStyle( BorderStyle style)
        {
            borderStyle = style;

	        /*
	         * Recalculate the border parameters with the new style
	         */
	        recalculateBorder();
	    
	        /*
	         * Set the border as specified
	         */
	        switch(borderStyle) {
	        case BorderStyle.None:
		        /*
		         * Without a border no edges are shown
		         */
		        outerLeftTopEdge.Visibility = false;
		        innerLeftTopEdge.Visibility = false;
		        outerRightBottomEdge.Visibility = false;
		        innerRightBottomEdge.Visibility = false;
		        // The body offset matches the border thickness: 0 for None, 1 for Simple, 2 for
		        // the two-line styles.
		        body.Position = new ScreenPoint(0, 0);
		        break;

	        case BorderStyle.Simple: 
		        /*
		         * Simple borders only show the outer edges
		         */
		        outerLeftTopEdge.Visibility = true;
		        innerLeftTopEdge.Visibility = false;
		        outerRightBottomEdge.Visibility = true;
		        innerRightBottomEdge.Visibility = false;
		        body.Position = new ScreenPoint(1, 1);
		        // Simple uses the shadow colour on both outer edges for a flat outline.
		        outerLeftTopEdge.PrimitiveColor =  shadowColor ;
		        outerRightBottomEdge.PrimitiveColor = shadowColor ;
		        break;
	        case BorderStyle.Sunken:
		        /*
		         * Sunken borders use the same edge visibility as framed borders but
		         * will use different colors for the outer edges.
		         */
		        outerLeftTopEdge.Visibility = true;
		        innerLeftTopEdge.Visibility = true;
		        outerRightBottomEdge.Visibility = true;
		        innerRightBottomEdge.Visibility = true;
		        body.Position = new ScreenPoint(2, 2);
		        outerLeftTopEdge.PrimitiveColor = shadowColor;
		        innerLeftTopEdge.PrimitiveColor = deepShadowColor;
		        outerRightBottomEdge.PrimitiveColor = brightHighlightColor;
		        innerRightBottomEdge.PrimitiveColor = highlightColor;
		        break;
	        case BorderStyle.Raised:
		        /*
		         * Raised borders use the highlight/shadow colors but flip for
		         * the top/bottom edges
		         */
		        outerLeftTopEdge.Visibility = true ;
		        innerLeftTopEdge.Visibility = true ;
		        outerRightBottomEdge.Visibility = true ;
		        innerRightBottomEdge.Visibility =true ;
		        body.Position = new ScreenPoint(2, 2);
		        outerLeftTopEdge.PrimitiveColor = highlightColor;
		        innerLeftTopEdge.PrimitiveColor = brightHighlightColor;
		        outerRightBottomEdge.PrimitiveColor = deepShadowColor;
		        innerRightBottomEdge.PrimitiveColor = shadowColor;
		        break;
	        case BorderStyle.Framed:
		        /*
		         * Framed borders show all edges and feature a highlight
		         * left/top and shadow right/bottom effect
		         */
		        outerLeftTopEdge.Visibility = true;
		        innerLeftTopEdge.Visibility = true;
		        outerRightBottomEdge.Visibility = true;
		        innerRightBottomEdge.Visibility = true;
                body.Position = new ScreenPoint(2, 2);
		        outerLeftTopEdge.PrimitiveColor = highlightColor;
		        innerLeftTopEdge.PrimitiveColor = shadowColor;
		        outerRightBottomEdge.PrimitiveColor = shadowColor;
		        innerRightBottomEdge.PrimitiveColor = highlightColor;
		        break;
            }

            GC.KeepAlive(this);
        }
        /**
         *  gets the borderstyle
         * @return the current style of the border
         * See setBorderStyle for a desription of the modes.
         */
        public BorderStyle getBorderStyle()
        {
            return borderStyle;
        }

        /**
         * Sets the visibility of the background.<br>
         * Note that the background is disabled if transparency is set.
         * @see setTransparency
         * @param visible flag if background should be visible or not.
         */
        public void setBackgroundVisibility([MarshalAs(UnmanagedType.I1)] bool visible)
        {
	        if (backVisibility != visible) {
		        backVisibility = visible;
                var bkground = background;
                Color c;

                // Transparency hides the background even when visibility is on.
                if ( (transparency || !visible) )
                {
                    c = transColor;
                }else{
                    c = backColor;
                }

                bkground.FillColor = c;
            }

            GC.KeepAlive(this);
        }
        
        /**
         * Returns the background visibility.
         * @return The backgroundVisibility
         */
        [return: MarshalAs(UnmanagedType.I1)]
        public bool isBackgroundVisible() { return backVisibility; }

        /**
	     * Sets the background color.<br>
	     * Will set transparency to false!
	     * @param color The backgroundcolor
	     */
        public void setBackgroundColor(Color color)
        {
            if (backColor != color)
            {
                backColor = color;
                // The transparent colour keeps the RGB of the new background with alpha 0.
                var transparentColor = new Color(backColor.Red, backColor.Green, color.Blue, 0);
                var bkground = background;
                Color c;

                // Stored so that later visibility or transparency changes can switch to it without
                // recomputing.
                transColor = transparentColor ;

                /*
                * If the widget is configured as being not transparent,
                * set the background color and make it visible
                */
                if ((!transparency && backVisibility))
                {
                    c = backColor ;
                }
                else
                {
                    c = transparentColor;
                }
                bkground.FillColor = c;
            }

            GC.KeepAlive(this);
        }
        /**
         * Returns the backgroundcolor.
         * @return The backGroundColor
         */ 
        public Color getBackgroundColor() { return backColor;}

        /**
	     * Sets the transparency flag.<br>
	     * Note that Transparency overrules background visibility. 
	     * If transparency is set, the background will not be displayed.
	     * @param flag The state parameter
	     * @see setBackgroundVisibility
	     */
        public void setTransparency([MarshalAs(UnmanagedType.I1)] bool transparent)
        {
            if (transparent != transparency)
            {
                transparency = transparent;
                var contentGroup = content;
                // Content is hidden while transparent and shown again when it ends.
                contentGroup.Visibility = !transparent;
                /*
		        * When making a widget transparent the content is hidden
		        * and neither borders nor background are displayed
		        */ 
                var bkground = background;
                Color c;
                if ((!transparency && backVisibility))
                {
                    c = backColor;
                }
                else
                {
                    c = transColor;
                }
                bkground.FillColor = c;

                if (transparency)
                {
                    // While transparent, two-line styles are drawn as Simple, but the stored style
                    // is put back so leaving transparency restores it.
                    BorderStyle oldBorderStyle = borderStyle;
                    switch (oldBorderStyle)
                    {
                        case BorderStyle.Simple:
                        case BorderStyle.None: break;
                        default:
                            {
                                setBorderStyle(BorderStyle.Simple);
                                borderStyle = oldBorderStyle;
                            }
                            break;
                    }
                }
                else
                {
                    /*
                        * Restore feature setting when becoming non-transparent again
                        */
                    setBorderStyle(borderStyle);
                }
            }
        }
        /**
         *  Returns the boolean transparency flag.
         * @return The transparency flag
         */ 
        [return: MarshalAs(UnmanagedType.I1)]
        public bool isTransparent() {  return transparency; }

        /**
         * Get the width of the whole group
         * @return the width of both borders and the content area.
         */
        public ScreenDistance getWidth()
        {
            // Total size adds 2 pixels per axis for Simple and 4 for the two-line styles; for
            // example, a 100-pixel content is 104 wide when Framed.
            int retVal = 0;

	        switch(borderStyle) {
	        case BorderStyle.None: 
		        retVal = contentWidth.PixelValue;
                break;
	        case BorderStyle.Simple: 
		        retVal = contentWidth.PixelValue + 2;
		        break;
	        case BorderStyle.Sunken:
	        case BorderStyle.Raised:
	        case BorderStyle.Framed:
		        retVal = contentWidth.PixelValue + 4;
		        break;
            }

            GC.KeepAlive(this);
            return new ScreenDistance(retVal);
        }

        /**
         * Get the height of the whole group
         * @return the height of both borders and the content area.
         */
        public ScreenDistance getHeight()
        {
            int retVal = 0;

	        switch(borderStyle) {
	        case BorderStyle.None:
		        retVal = contentHeight.PixelValue;
        		break;
	        case BorderStyle.Simple: 
		        retVal = contentHeight.PixelValue + 2;
        		break;
	        case BorderStyle.Sunken:
	        case BorderStyle.Raised:
	        case BorderStyle.Framed:
		        retVal = contentHeight.PixelValue + 4;
		        break;
	        }

            GC.KeepAlive(this);
            return new ScreenDistance(retVal);
        }

        /**
         * Set the content size (without borders)
         * @param width Width of the content-area 
         * @param height Height of the content-area
         */
        public void setContentSize(ScreenDistance width, ScreenDistance height)
        {
            /*
             * Negative sizes are ignored, unchanged sizes do nothing
             */
            if (width.PixelValue < 0 || height.PixelValue < 0) { return; }

	        // Equal sizes skip the rebuild; a negative width or height is rejected above and
	        // changes nothing.
	        if (contentWidth != width || contentHeight != height) {
                contentWidth = width;
                contentHeight = height;
		        // The background covers only the content area, because the body is offset by the
		        // border width.
		        background.SecondCorner = new ScreenPoint(width, height);

		        /*
		         * Sizechanges may influence the border 
		         */
		        recalculateBorder();
	        }
        }

        /**
         * Return the width of the content area (without borders)
         * @return The content width
         */

         public ScreenDistance getContentWidth() { return contentWidth; }

        /**
         * Return the height of the content area (without borders)
         * @return The content height
         */
        public ScreenDistance getContentHeight() { return contentHeight; }

		/***************************************************************************
        **
        ** Private Methods
        **
        ***************************************************************************/

		/**
        * Recalculate the border points based on given parameters.<br>
        * The method uses the content width and height, as well as the borderstyle.<br>
        * Depending on the style either the content area is used as it is, or it is enlarged according to the border style.
        */
        private void recalculateBorder() {
            var points = new List<ScreenPoint>();

	        switch(borderStyle) {
	        /*
	         * Definition of simple outer border 
	         */
	        case BorderStyle.Simple: 
		        /*
		         * No need to draw the "inner" borders, since the content are equals the widget area
		         */
		        points.Add(new ScreenPoint(0, contentHeight.PixelValue));
		        points.Add(new ScreenPoint(0, 0));
		        points.Add(new ScreenPoint(contentWidth.PixelValue, 0));
		        outerLeftTopEdge.setPoints(points);
                points.Clear();
		        
		        points.Add(new ScreenPoint(1, contentHeight.PixelValue));
		        points.Add(new ScreenPoint(contentWidth.PixelValue, contentHeight.PixelValue));
		        // The right edge ends at -1 so it meets the top edge at the corner pixel.
		        points.Add(new ScreenPoint(contentWidth.PixelValue, -1 ));
		        outerRightBottomEdge.setPoints(points);
        		points.Clear();

		        break;
	        /*
	         * Definition of framed/raised/sunken outer border
	         */
	        case BorderStyle.Sunken:
	        case BorderStyle.Raised:
	        case BorderStyle.Framed:
		        // The outer edges span the content plus 2 pixels; the inner edges sit 1 pixel
		        // inside them.
		        points.Add(new ScreenPoint(0, contentHeight.PixelValue + 2));
		        points.Add(new ScreenPoint(0, 0));
		        points.Add(new ScreenPoint(contentWidth.PixelValue + 2, 0));
		        outerLeftTopEdge.setPoints(points);
		        points.Clear();

		        points.Add(new ScreenPoint(1, contentHeight.PixelValue + 1));
		        points.Add(new ScreenPoint(1, 1));
		        points.Add(new ScreenPoint(contentWidth.PixelValue + 1, 1));
		        innerLeftTopEdge.setPoints(points);
        		points.Clear();
		        
		        points.Add(new ScreenPoint(1, contentHeight.PixelValue + 2));
		        points.Add(new ScreenPoint(contentWidth.PixelValue + 2, contentHeight.PixelValue + 2));
		        points.Add(new ScreenPoint(contentWidth.PixelValue + 2, -1));
		        outerRightBottomEdge.setPoints(points);
		        points.Clear();

		        points.Add(new ScreenPoint(2, contentHeight.PixelValue + 1));
		        points.Add(new ScreenPoint(contentWidth.PixelValue + 1, contentHeight.PixelValue + 1));
		        points.Add(new ScreenPoint(contentWidth.PixelValue + 1, 0));
		        innerRightBottomEdge.setPoints(points);
        		points.Clear();

		        break;
	        // None needs no points because all edges are hidden.
	        case BorderStyle.None: break;
	        }

		    GC.KeepAlive(this);
	    }

        /**
         * Initializes the body-components of the widget.<br>
         * Sets the predefined colors, creates and initializes the edges and the background.
         * @see recalculateBorder();
         */
        private void init(){

            /*
             * Init Colors
             */
            brightHighlightColor = new Color((byte)255, (byte)255, (byte)255);
            highlightColor = new Color((byte)212, (byte)208, (byte)200);
            shadowColor = new Color((byte)128, (byte)128, (byte)128);
            deepShadowColor = new Color((byte)64, (byte)64, (byte)64);

            /*
             * Init border-components
             */
            background = new ScreenRectangle();
            outerLeftTopEdge = new ScreenPolyline();
            innerLeftTopEdge = new ScreenPolyline();
            outerRightBottomEdge = new ScreenPolyline();
            innerRightBottomEdge = new ScreenPolyline();
            contentWidth = new ScreenDistance();
            contentHeight = new ScreenDistance();

            frame = new ScreenGroup();
            body = new ScreenGroup();
            content = new ScreenGroup();


            /*
             * Settings for white background
             */
	        background.EdgeStyle = new BasicLine(BasicLine.BasicLineType.NoLine);
	        // The background is a solid fill with no edge, so only the polylines draw the border.
	        background.Fill = new BasicFill(BasicFill.BasicFillType.Solid);
            backColor = new Color((byte)255, (byte)255, (byte)255);
            background.FillColor = backColor;
            // Stays at its default until setBackgroundColor derives an alpha-0 version of the
            // background colour.
            transColor = new Color();

            /*
             * Construct tree
             */
            body.add(background);
            body.add(content);

            frame.add(body);
            frame.add(outerLeftTopEdge);
            frame.add(innerLeftTopEdge);
            frame.add(outerRightBottomEdge);
            frame.add(innerRightBottomEdge);

            add(frame);
        }

        private ScreenRectangle background;
        private ScreenPolyline outerLeftTopEdge,innerLeftTopEdge;
        private ScreenPolyline outerRightBottomEdge,innerRightBottomEdge;

        private ScreenDistance contentWidth, contentHeight;

        private bool transparency;
        private bool backVisibility;
        private Color backColor, transColor;

        private BorderStyle borderStyle;

        private ScreenGroup frame;
        private ScreenGroup body;
        private ScreenGroup content;

        private Color brightHighlightColor, highlightColor, shadowColor, deepShadowColor;

    }
}
