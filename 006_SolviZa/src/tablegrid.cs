/*
 * Draws a table's background, outer border and interior grid lines, sized from the column widths,
 * margins and cell heights reported by a TabularDataPeer. One rectangle, backGround, serves as
 * both fill and outline. Its edge shows the border colour when the border is visible, otherwise
 * the grid colour when the grid is visible, and otherwise no edge. Transparency overrides both,
 * hiding the grid group, the edge and the opaque fill. onSize rebuilds the grid lines and resizes
 * the rectangle, and it is the only method here that does so.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
  internal class TableGrid : ScreenGroup
  {
    private TabularDataPeer tabular;

    private ScreenRectangle backGround;  // only closed filled shape so that mouse event can be captured  
    private ScreenGroup gridGroup;  

    private Color backColor;
    private Color transBackColor;
    private Color gridColor;
    private Color borderColor;

    private bool gridVisibility;
    private bool borderVisibility;
    private bool backVisibility;
    private bool transparency;   // background transparency; not affects that of grid and border 

    /// <summary>
    /// Kept so that setGridColor can recolour existing lines; onSize refills them.
    /// </summary>
    private List<ScreenPolyline> hLines;
    private List<ScreenPolyline> vLines;

    // construction
    public TableGrid(TabularDataPeer parent)
    {
        tabular = parent;
        backGround = new ScreenRectangle();
        gridGroup = new ScreenGroup();

        backColor = new Color();
        transBackColor = new Color();
        gridColor = new Color();
        borderColor = new Color();

        hLines = new List<ScreenPolyline>();
        vLines = new List<ScreenPolyline>();

        backColor = new Color(0,0,0);
        gridColor = new Color(0, 0, 0);
        borderColor = new Color(255,255, 0);

        gridVisibility = false;
        borderVisibility = true;
        backVisibility = true;
        transparency = false;

        backGround.EdgeStyle = new BasicLine();
        backGround.Fill = new BasicFill(BasicFill.BasicFillType.Transparent);  // to enable the group usable for mouse event
        // The border starts visible, so the edge takes the border colour.
        backGround.PrimitiveColor = borderColor;
        // This white replaces the black set above; it reaches FillColor only when a background or
        // transparency setter changes state.
        backColor = new Color(255,255,255);
        
        add(backGround);

        // gridGroup
        gridGroup.Visibility = gridVisibility;
        add(gridGroup);
    }

    // interface
    public void setGridVisibility(bool visible)
    {
        // Setters act only on a real change of state; while transparency is on, only the flag is
        // stored, and setTransparency(false) later applies it to the grid group.
        if (gridVisibility != visible)
        {
            gridVisibility = visible;
            if (transparency == false)
            {
                gridGroup.Visibility = visible;

                // update the border and background
                if (borderVisibility == false) 
                {
                    if (gridVisibility == true)
                    {
                        backGround.EdgeStyle = new BasicLine();
                        backGround.PrimitiveColor = gridColor;
                    }
                    else
                    {
                        backGround.EdgeStyle = new BasicLine(BasicLine.BasicLineType.Transparent);
                    }
                }

            }
        }
        GC.KeepAlive(this);
    }

    public Boolean isGridVisible()
    {
        return gridVisibility;
    }

    public void setGridColor(Color color)
    {
        if (gridColor != color)
        {
            gridColor = color;
            foreach (ScreenPolyline line in vLines)
                line.PrimitiveColor = gridColor;
            foreach (ScreenPolyline line in hLines)
                line.PrimitiveColor = gridColor;
            // update the border
            if ((gridVisibility == true) && (borderVisibility == false))
            {
                backGround.PrimitiveColor = gridColor;
            }
        }
        GC.KeepAlive(this);
    }

    public Color getGridColor()
    {
        return gridColor;
    }


    // Border
    public void setBorderVisibility(Boolean visible)
    {
        if (borderVisibility != visible)
        {
            borderVisibility = visible;
            if (transparency == false)
            {
                if (visible == true)
                {
                    backGround.EdgeStyle = new BasicLine();
                    backGround.PrimitiveColor = borderColor;
                }
                else if (gridVisibility == true)
                {
                    backGround.EdgeStyle = new BasicLine();
                    backGround.PrimitiveColor = gridColor;
                }
                else
                {
                    backGround.EdgeStyle = new BasicLine(BasicLine.BasicLineType.Transparent);
                }

            }
        }
        GC.KeepAlive(this);
    }

    public Boolean isBorderVisible()
    {
        return borderVisibility;
    }

    public void setBorderColor(Color color)
    {
        if (borderColor != color)
        {
            borderColor = color;
            // A hidden border just keeps the new colour; setBorderVisibility(true) applies the
            // stored colour later.
            if (borderVisibility == true)
            {
                backGround.PrimitiveColor = color;
            }
        }
        GC.KeepAlive(this);
    }

    public Color getBorderColor()
    {
        return borderColor;
    }

    public void setBackgroundVisibility(Boolean visible)
    {
        if (backVisibility != visible)
        {
            backVisibility = visible;
            backGround.FillColor = ((transparency == false) && (visible == true)) ? 
                backColor : transBackColor;
        }
        GC.KeepAlive(this);
    }

    public Boolean isBackgroundVisible()
    {
        return backVisibility;
    }

    public void setBackgroundColor(Color color)
    {
        if (backColor != color)
        {
            backColor = color;
            // transBackColor keeps the red, green and blue of the new colour with a fourth
            // component of 0, and it fills the rectangle whenever the background is hidden or
            // transparency is on; until this method runs it is a default Color.
            Color temp = new Color(backColor.Red,backColor.Green, color.Blue, 0);
            transBackColor = temp;

            backGround.FillColor = ((transparency == false) && (backVisibility == true)) ? 
                    backColor : temp;
        }
        GC.KeepAlive(this);
    }

    public Color getBackgroundColor()
    {
        return backColor;
    }


    public void setTransparency(Boolean transparent)
    {
  
        if (transparency != transparent)
        {
            transparency = transparent;
            // Ending transparency restores the grid group to its stored visibility, and border or
            // grid visibility decides whether the edge returns.
            gridGroup.Visibility = (transparent==false) ? gridVisibility : false;
            backGround.FillColor = ((transparency == false) && (backVisibility == true)) ? 
                    backColor : transBackColor;

            if (transparency == true)
            {
                backGround.EdgeStyle = new BasicLine(BasicLine.BasicLineType.Transparent);
            }
            else if ((borderVisibility==true) || (gridVisibility==true))
            {
                // The edge colour is not changed here, so it keeps whatever colour the last border
                // or grid update set.
                backGround.EdgeStyle = new BasicLine();
            }
        }
        GC.KeepAlive(this);
    }

    public Boolean isTransparent()
    {
        return transparency;
    }

    public void onSize()
    {
        // Old lines are cleared from the group and the lists emptied before rebuilding, so
        // repeated calls do not stack lines.
        gridGroup.clear();
        removeLines();

        int rowCnt, colCnt, totalW, totalH, w, h;
        int marginHor, marginVert;
        int col, row;
        int i;

        ScreenPoint size=new ScreenPoint();
        colCnt = tabular.getColumnCount();
        // With no columns, no lines are built and the rectangle's second corner is set to a
        // default ScreenPoint.
        if (colCnt >0)
        {
            TableColumn column;
            column = tabular.getColumn(0);

            totalW = (int)tabular.getWidth();
            // The table height, row count and cell heights all come from column 0; the row layout
            // of other columns is not consulted.
            totalH = (int)column.getHeight();

            size.X = new ScreenDistance(totalW);
            size.Y = new ScreenDistance(totalH);

            ScreenPolyline line;

            // vertical lines
            List<ScreenPoint> vPoints = new List<ScreenPoint>();
            marginHor = (int)tabular.getColumnMargin();
            // Lines sit in the margins between columns, one fewer than there are columns. Example:
            // widths 50, 40 and 60 with a margin of 4 put the first line at 50 + 2 = 52 and the
            // second at 52 + 40 + 4 = 96.
            w = (int)column.getWidth() + (int)(marginHor * 0.5 + 0.5);
            col = 1;
            while (col < colCnt)
            {
                vPoints.Add(new ScreenPoint(w, 0));
                vPoints.Add(new ScreenPoint(w, totalH));

                w += (int)tabular.getColumn(col).getWidth() + marginHor;

                col++;
            }

            //horizontal Lines
            rowCnt = (int)column.getRowCount();
            List<ScreenPoint> hPoints = new List<ScreenPoint>();
            marginVert = (int)column.getRowMargin();
            // Row lines follow the same scheme: the first cell height plus half the row margin,
            // rounded, then each further cell height plus a full margin.
            h = (int)column.getCellHeight(0) + (int)(marginVert * 0.5 + 0.5);
            row = 1;
            while (row < rowCnt)
            {
                hPoints.Add(new ScreenPoint(0, h));
                hPoints.Add(new ScreenPoint(totalW, h));

                h += (int)column.getCellHeight(row) + marginVert;
                row++;
            }

            int vPointCnt = vPoints.Count;
            // Points were collected in pairs, so each step takes two of them and makes one
            // two-point polyline.
            for (i = 0; i < vPointCnt; )
            {
                List <ScreenPoint> vPoint= new List<ScreenPoint>();
                vPoint.Add(vPoints[i++]);
                vPoint.Add(vPoints[i++]);
                line = new ScreenPolyline();
                line.setPoints(vPoint);
                line.PrimitiveColor = gridColor; 
                gridGroup.add(line);

                vLines.Add(line);
            }

            int btnPointCnt = hPoints.Count;
            for (i = 0; i < btnPointCnt;)
            {
                List<ScreenPoint> btnPoint = new List<ScreenPoint>();
                btnPoint.Add(hPoints[i++]);
                btnPoint.Add(hPoints[i++]);
                line = new ScreenPolyline();
                line.setPoints(btnPoint);
                line.PrimitiveColor = gridColor;
                gridGroup.add(line);

                hLines.Add(line);
            }
        }

        // Only the second corner is set here, to the total width and the column-0 height.
        backGround.SecondCorner = size;
        GC.KeepAlive(this);
    }

    private void removeLines()
    {
        // Only empties the lists; onSize calls gridGroup.clear() before this.
        vLines.Clear();
        hLines.Clear();
        GC.KeepAlive(this);
    }
  }
}  // namespace
