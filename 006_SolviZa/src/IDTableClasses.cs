/*
 * Builds a table of display objects out of nested screen groups. TabularScreenGroup is the public
 * wrapper. It converts unsigned indices to int and forwards each call to a TabularDataPeer child.
 * The peer holds a grid and a list of TableColumn groups. Each column holds a list of TableCell
 * groups, one per row. Any change to widths, heights, margins or row and column counts ends in a
 * layout pass. Each column re-stacks its cells, the peer lines the columns up left to right, and
 * the wrapper's overridable onSize hook then runs.
 */
using System;
using System.Collections.Generic;
namespace SolviZa{

/// <summary>
/// Public face of the table. Row-wide values such as row count, row height and table height are
/// read from column 0, so they all report 0 while the table has no columns.
/// </summary>
public class TabularScreenGroup : ScreenGroup {
	/// <summary>
	/// Always holds the TabularDataPeer created in the constructor, and every member casts it back
	/// to that type.
	/// </summary>
	internal ScreenGroup tableImpl;
	/// <summary>
	/// Builds a table of numRows by numColumns, and the peer lays it out during its own
	/// construction.
	/// </summary>
	public TabularScreenGroup(uint numRows,uint numColumns) {
		try {
			TabularDataPeer owner = new TabularDataPeer(this,numRows,numColumns);
			tableImpl = owner;
			add((ScreenGroup)owner);
		} catch {
			// Disposes the partly built group before the exception goes on to the caller.
			Dispose(true);
			throw;
		}
	}
	/// <summary>
	/// Builds an empty table with no columns. This peer constructor does not set tableImpl, so the
	/// assignment below is what links the wrapper to it.
	/// </summary>
	public TabularScreenGroup() {
		try {
			TabularDataPeer owner = new TabularDataPeer(this);
			tableImpl = owner;
			add((ScreenGroup)owner);
		} catch {
			Dispose(true);
			throw;
		}
	}
	/// <summary>
	/// An unknown column index is ignored without error. An unknown row index is ignored too,
	/// inside TableColumn.
	/// </summary>
	public void setCellContent(uint row,uint column,ScreenPrimitive primitive) {
		TableColumn cell = ((TabularDataPeer)tableImpl).getColumn((int)column);
		if (cell != null) {
			cell.setCellContent((int)row,primitive);
		}
		// Keeps this wrapper reachable until the forwarded call has returned.
		GC.KeepAlive(this);
	}
	public void setCellContent(uint row,uint column,ScreenGroup group) {
		TableColumn cell = ((TabularDataPeer)tableImpl).getColumn((int)column);
		if (cell != null) {
			cell.setCellContent((int)row,group);
		}
		GC.KeepAlive(this);
	}
	/// <summary>
	/// Returns null for an unknown cell, and also for a cell that holds only its background.
	/// </summary>
	public DisplayObject getCellContent(uint row,uint column) {
		TableColumn cell = ((TabularDataPeer)tableImpl).getColumn((int)column);
		DisplayObject retValue;
		if (cell != null) {
			retValue = cell.getCellContent((int)row);
		}
		 else {
			retValue = null;
		}
		GC.KeepAlive(this);
		return retValue;
	}
	public void removeCellContent(uint row,uint column) {
		TableColumn cell = ((TabularDataPeer)tableImpl).getColumn((int)column);
		if (cell != null) {
			cell.removeCellContent((int)row);
		}
		GC.KeepAlive(this);
	}
	public void addColumn() {
		((TabularDataPeer)tableImpl).addColumn();
		GC.KeepAlive(this);
	}
	public void insertColumn(uint index) {
		((TabularDataPeer)tableImpl).insertColumn((int)index);
		GC.KeepAlive(this);
	}
	public void removeColumn(uint index) {
		((TabularDataPeer)tableImpl).removeColumn((int)index);
		GC.KeepAlive(this);
	}
	/// <summary>
	/// Same index rules as the peer's moveColumn: the column ends up just after the column that was
	/// at 'to', or is appended when that slot falls outside the list.
	/// </summary>
	public void moveColumn(uint from,int to) {
		((TabularDataPeer)tableImpl).moveColumn((int)from,to);
		GC.KeepAlive(this);
	}
	public void setColumnWidth(uint index,uint width) {
		((TabularDataPeer)tableImpl).setColumnWidth((int)index,(int)width);
		GC.KeepAlive(this);
	}
	/// <summary>
	/// Reports 0 for an unknown column, since every real column is at least 1 pixel wide.
	/// </summary>
	public int getColumnWidth(uint index) {
		TableColumn section = ((TabularDataPeer)tableImpl).getColumn((int)index);
		uint result;
		if (section != null) {
			result = section.getWidth();
		}
		 else {
			result = 0U;
		}
		GC.KeepAlive(this);
		return (int)result;
	}
	public void setCellAnchorPoint(uint row,uint column,ScreenPoint pt) {
		((TabularDataPeer)tableImpl).setCellAnchorPoint((int)row,(int)column,pt);
		GC.KeepAlive(this);
	}
	/// <summary>
	/// Row and column must both name an existing cell, because the peer indexes without range
	/// checks.
	/// </summary>
	public ScreenPoint getCellAnchorPoint(uint row,uint column) {
		ScreenPoint result = ((TabularDataPeer)tableImpl).getCellAnchorPoint((int)row,(int)column);
		GC.KeepAlive(this);
		return result;
	}
	public int getColumnAt(ScreenPoint point) {
		int result = ((TabularDataPeer)tableImpl).getColumnAt(point);
		GC.KeepAlive(this);
		return result;
	}
	public void addRow() {
		((TabularDataPeer)tableImpl).addRow();
		GC.KeepAlive(this);
	}
	public void insertRow(uint index) {
		((TabularDataPeer)tableImpl).insertRow(index);
		GC.KeepAlive(this);
	}
	public void removeRow(uint index) {
		((TabularDataPeer)tableImpl).removeRow(index);
		GC.KeepAlive(this);
	}
	public void moveRow(uint from,int to) {
		((TabularDataPeer)tableImpl).moveRow((int)from,to);
		GC.KeepAlive(this);
	}
	public void setRowHeight(uint index,uint height) {
		((TabularDataPeer)tableImpl).setRowHeight(index,height);
		GC.KeepAlive(this);
	}
	/// <summary>
	/// All columns receive the same heights through setRowHeight, so column 0 stands for the whole
	/// row.
	/// </summary>
	public uint getRowHeight(uint index) {
		TableColumn column = ((TabularDataPeer)tableImpl).getColumn(0);
		uint result;
		if (column != null) {
			result = column.getCellHeight((int)index);
		}
		 else {
			result = 0U;
		}
		GC.KeepAlive(this);
		return result;
	}
	public int getRowAt(ScreenPoint point) {
		int result = ((TabularDataPeer)tableImpl).getRowAt(point);
		GC.KeepAlive(this);
		return result;
	}
	public uint ColumnCount {
		get
		{
			int v = ((TabularDataPeer)tableImpl).getColumnCount();
			GC.KeepAlive(this);
			return (uint)v;
		}
	}
	/// <summary>
	/// Row count of column 0; new columns copy their row count from it.
	/// </summary>
	public uint RowCount {
		get
		{
			TableColumn value = ((TabularDataPeer)tableImpl).getColumn(0);
			uint result;
			if (value != null) {
				result = value.getRowCount();
			}
			 else {
				result = 0U;
			}
			GC.KeepAlive(this);
			return result;
		}
	}
	/// <summary>
	/// Right edge of the last column plus one pixel, or 0 with no columns.
	/// </summary>
	public uint TableWidth {
		get
		{
			uint v = ((TabularDataPeer)tableImpl).getWidth();
			GC.KeepAlive(this);
			return v;
		}
	}
	/// <summary>
	/// Height of column 0, or 0 with no columns.
	/// </summary>
	public uint TableHeight {
		get
		{
			TableColumn value = ((TabularDataPeer)tableImpl).getColumn(0);
			uint result;
			if (value != null) {
				result = value.getHeight();
			}
			 else {
				result = 0U;
			}
			GC.KeepAlive(this);
			return result;
		}
	}
	public bool GridVisibility {
		set
		{
			((TabularDataPeer)tableImpl).getGrid().setGridVisibility(value);
			GC.KeepAlive(this);
		}
		get
		{
			bool v = ((TabularDataPeer)tableImpl).getGrid().isGridVisible();
			GC.KeepAlive(this);
			return v;
		}
	}
	public Color GridColor {
		set
		{
			((TabularDataPeer)tableImpl).getGrid().setGridColor(value);
			GC.KeepAlive(this);
		}
		get
		{
			Color value = ((TabularDataPeer)tableImpl).getGrid().getGridColor();
			GC.KeepAlive(this);
			return value;
		}
	}
	public bool BorderVisibility {
		set
		{
			((TabularDataPeer)tableImpl).getGrid().setBorderVisibility(value);
			GC.KeepAlive(this);
		}
		get
		{
			bool v = ((TabularDataPeer)tableImpl).getGrid().isBorderVisible();
			GC.KeepAlive(this);
			return v;
		}
	}
	public Color BorderColor {
		set
		{
			((TabularDataPeer)tableImpl).getGrid().setBorderColor(value);
			GC.KeepAlive(this);
		}
		get
		{
			Color value = ((TabularDataPeer)tableImpl).getGrid().getBorderColor();
			GC.KeepAlive(this);
			return value;
		}
	}
	public bool BackgroundVisibility {
		set
		{
			((TabularDataPeer)tableImpl).getGrid().setBackgroundVisibility(value);
			GC.KeepAlive(this);
		}
		get
		{
			bool v = ((TabularDataPeer)tableImpl).getGrid().isBackgroundVisible();
			GC.KeepAlive(this);
			return v;
		}
	}
	public Color BackgroundColor {
		set
		{
			((TabularDataPeer)tableImpl).getGrid().setBackgroundColor(value);
			GC.KeepAlive(this);
		}
		get
		{
			Color value = ((TabularDataPeer)tableImpl).getGrid().getBackgroundColor();
			GC.KeepAlive(this);
			return value;
		}
	}
	/// <summary>
	/// The setter also hides or shows every column, but the getter asks only the grid.
	/// </summary>
	public bool Transparency {
		set
		{
			((TabularDataPeer)tableImpl).setTransparency(value);
			GC.KeepAlive(this);
		}
		get
		{
			bool v = ((TabularDataPeer)tableImpl).getGrid().isTransparent();
			GC.KeepAlive(this);
			return v;
		}
	}
	/// <summary>
	/// Called at the end of every peer layout pass. The peer's sized constructor already sets
	/// tableImpl, so an override can read table properties from here.
	/// </summary>
	public virtual void onSize() {
	}
}
/// <summary>
/// One row slot of a column. It starts with a background rectangle sized to the column width and
/// the cell height. Its Position, set by the column, marks the cell's bottom-left corner.
/// </summary>
internal class TableCell : ScreenGroup {
	private uint height;
	private ScreenRectangle backGround;
	private ScreenPoint anchorPoint;
	private ScreenPoint prevAnchorPoint;
	private TableColumn column;
	public TableCell(TableColumn parent) {
		try {
			backGround = new ScreenRectangle();
			anchorPoint = new ScreenPoint();
			anchorPoint.X = new ScreenDistance();
			anchorPoint.Y = new ScreenDistance();
			// New cells start 10 pixels high until setHeight or a copied height changes this.
			height = 10U;
			column = parent;
			prevAnchorPoint = anchorPoint;
			backGround.FirstCorner = new ScreenPoint(0,0);
			backGround.SecondCorner = new ScreenPoint((int)column.getWidth(),(int)height);
			backGround.EdgeStyle = new BasicLine(BasicLine.BasicLineType.NONE);
			backGround.Fill = new BasicFill();
			Color fillColor = column.getParentTable().getGrid().getBackgroundColor();
			// Takes the grid's background color with alpha set to 0.
			fillColor = new Color(fillColor.Red,fillColor.Green,fillColor.Blue,0);
			backGround.FillColor = fillColor;
			add((ScreenPrimitive)backGround);
		} catch {
			Dispose(true);
			throw;
		}
	}
	/// <summary>
	/// Clamps the height to at least 1. Returns true only when the height actually changes, which
	/// tells the column whether to re-stack.
	/// </summary>
	public bool setHeight(uint height) {
		height = ((height >= 1U) ? height : 1U);
		if (this.height != height) {
			this.height = height;
			backGround.SecondCorner = new ScreenPoint((int)column.getWidth(),(int)height);
			GC.KeepAlive(this);
			return true;
		}
		return false;
	}
	public uint getHeight() {
		return height;
	}
	/// <summary>
	/// TableColumn.getIndex gives uint -1 for a cell it does not hold; the cast back to int turns
	/// that into 0.
	/// </summary>
	public uint getRowIndex() {
		int i = (int)column.getIndex(this);
		return (uint)((i >= 0) ? i : 0);
	}
	/// <summary>
	/// The peer's getIndex returns the column count for an unknown column, not a negative value.
	/// </summary>
	public uint getColumnIndex() {
		TabularDataPeer t = column.getParentTable();
		int i = (int)t.getIndex(column);
		if (i < 0) {
			GC.KeepAlive(this);
			return 0U;
		}
		 else {
			return (uint)i;
		}
	}
	public void onWidthChange(uint width) {
		backGround.SecondCorner = new ScreenPoint((int)width,(int)height);
		GC.KeepAlive(this);
	}
	/// <summary>
	/// Primitive children, the background included while present, are shifted by the difference
	/// between the new and old anchor points. Group children are placed at the anchor directly.
	/// </summary>
	public new void setAnchorPoint(ScreenPoint pt) {
		prevAnchorPoint = anchorPoint;
		anchorPoint = pt;
		if (!isEmpty()) {
			IEnumerator<DisplayObject> iter = enumerator();
			if (iter.MoveNext()) {
				do {
					DisplayObject current = iter.Current;
					if (current.isPrimitive()) {
						ScreenPrimitive primitive = (ScreenPrimitive)current;
						ScreenPoint pos = new ScreenPoint();
						// Example: with the anchor moving from (0,0) to (5,-3), each primitive
						// moves by (5,-3).
						pos.X = new ScreenDistance(anchorPoint.X.PixelValue - prevAnchorPoint.X.PixelValue);
						pos.Y = new ScreenDistance(anchorPoint.Y.PixelValue - prevAnchorPoint.Y.PixelValue);
						primitive.move(pos);
					}
					 else {
						((ScreenGroup)current).Position = anchorPoint;
					}
				}
				 while (iter.MoveNext());
			}
		}
		GC.KeepAlive(this);
	}
	public new ScreenPoint getAnchorPoint() {
		return anchorPoint;
	}
	public DisplayObject getContent() {
		// A never-filled cell holds only its background, which is no content.
		DisplayObject front = getFront();
		return (front != backGround) ? front : null;
	}
	/// <summary>
	/// Clears the cell's children, moves the primitive by the anchor point, then adds it.
	/// </summary>
	public new void setContent(ScreenPrimitive primitive) {
		clear();
		primitive.move(anchorPoint);
		add(primitive);
	}
	public new void setContent(ScreenGroup group) {
		clear();
		group.Position = anchorPoint;
		add(group);
	}
}
/// <summary>
/// A vertical stack of cells. Each cell's Y position is the running total of heights and margins up
/// to that cell's bottom edge.
/// </summary>
internal class TableColumn : ScreenGroup {
	private int width;
	private int rowMargin;
	private List<TableCell> cells;
	private TabularDataPeer tabular;
	public TableColumn(TabularDataPeer parent,uint numRows) {
		try {
			cells = new List<TableCell>();
			width = 40;
			tabular = parent;
			// Once the table has a column, column 0 serves as the model. New columns copy its row
			// margin, row count and per-row heights, so rows stay aligned across columns.
			TableColumn model = ((parent.getColumnCount() > 0) ? tabular.getColumn(0) : null);
			if (model != null) {
				rowMargin = (int)model.getRowMargin();
			}
			 else {
				rowMargin = 1;
			}
			{
				// numRows is used only for the first column; later columns take their row count
				// from the model.
				uint rc = ((model != null) ? model.getRowCount() : numRows);
				int r = 0;
				while (r < rc) {
					TableCell cell = new TableCell(this);
					if (model != null) {
						cell.setHeight(model.getCellHeight(r));
					}
					cell.onWidthChange((uint)width);
					cells.Add(cell);
					add(cell);
					r++;
				}
			}
			// Stacks the new cells so that their positions are valid before the column is placed.
			onHeightChange();
		} catch {
			Dispose(true);
			throw;
		}
	}
	public new void clear() {
		base.clear();
		cells.Clear();
		GC.KeepAlive(this);
	}
	/// <summary>
	/// Clamps the width to at least 1. On change it resizes each cell's background and returns
	/// true, so the peer can lay the columns out again.
	/// </summary>
	public bool setWidth(uint width) {
		width = ((width >= 1U) ? width : 1U);
		if (this.width != width) {
			this.width = (int)width;
			{
				List<TableCell>.Enumerator iter = cells.GetEnumerator();
				if (iter.MoveNext()) {
					do {
						iter.Current.onWidthChange((uint)this.width);
					}
					 while (iter.MoveNext());
				}
			}
			GC.KeepAlive(this);
			return true;
		}
		return false;
	}
	public uint getWidth() {
		return (uint)width;
	}
	/// <summary>
	/// Clamps the margin to at least 1 and re-stacks the cells when it changes.
	/// </summary>
	public bool setRowMargin(uint rowMargin) {
		rowMargin = (uint)((rowMargin >= 1U) ? rowMargin : 1U);
		if (this.rowMargin != rowMargin) {
			this.rowMargin = (int)rowMargin;
			onHeightChange();
			return true;
		}
		return false;
	}
	public uint getRowMargin() {
		return (uint)rowMargin;
	}
	public uint getRowCount() {
		int v = cells.Count;
		GC.KeepAlive(this);
		return (uint)v;
	}
	public bool setCellContent(int index,ScreenPrimitive primitive) {
		if (index >= 0&& index < cells.Count) {
			cells[index].setContent(primitive);
			GC.KeepAlive(this);
			return true;
		}
		return false;
	}
	public bool setCellContent(int index,ScreenGroup group) {
		if (index >= 0&& index < cells.Count) {
			cells[index].setContent(group);
			GC.KeepAlive(this);
			return true;
		}
		return false;
	}
	public DisplayObject getCellContent(int index) {
		if (index >= 0&& index < cells.Count) {
			DisplayObject value = cells[index].getContent();
			GC.KeepAlive(this);
			return value;
		}
		GC.KeepAlive(this);
		return null;
	}
	public bool removeCellContent(int index) {
		if (index >= 0&& index < cells.Count) {
			cells[index].clear();
			GC.KeepAlive(this);
			return true;
		}
		return false;
	}
	public void addCell() {
		TableCell cell = new TableCell(this);
		add(cell);
		cells.Add(cell);
		onHeightChange();
	}
	/// <summary>
	/// Only existing indices are accepted, so appending goes through addCell. The new cell sits
	/// before the current one both in the list and in the group's order.
	/// </summary>
	public bool insertCell(int index) {
		if (index >= 0&& index < cells.Count) {
			TableCell cell = new TableCell(this);
			TableCell current = cells[index];
			add(cell);
			moveBehind(cell,current);
			cells.Insert(index,cell);
			onHeightChange();
			return true;
		}
		return false;
	}
	public bool removeCell(int index) {
		if (index >= 0&& index < cells.Count) {
			TableCell cell = cells[index];
			remove(cell);
			cells.Remove(cell);
			onHeightChange();
			return true;
		}
		return false;
	}
	/// <summary>
	/// Returns the cell's final index, or -1 when nothing moved. Example with 4 cells, moving 0 to
	/// 2: newIndex becomes 3, and the item goes behind cells[3]. After removal and the decrement
	/// the list reads 1,2,0,3, and 2 is returned.
	/// </summary>
	public int moveCell(int index,int newIndex) {
		int result = -1;
		if (index != newIndex&& index >= 0 && index < cells.Count) {
			TableCell item = cells[index];
			if (newIndex > index) {
				newIndex++;
			}
			 // An index past the end or below zero lands in the else branch. Example: moving 1 to
			 // 3 in 4 cells makes newIndex 4, so the cell is appended and 3 is returned.
			 if (newIndex >= 0 && newIndex < cells.Count) {
				TableCell after = cells[newIndex];
				moveBehind(item,after);
				cells.RemoveAt(index);
				// The removal shifts the later cells back one slot; the item goes just before 'after'.
				if (newIndex > index) {
					newIndex--;
				}
				cells.Insert(newIndex,item);
				result = newIndex;
			}
			 else {
				bringToFront(item);
				cells.RemoveAt(index);
				cells.Add(item);
				result = cells.Count - 1;
			}
			onHeightChange();
		}
		return result;
	}
	public bool setCellHeight(int index,int height) {
		if (index >= 0&& index < cells.Count && cells[index].setHeight((uint)height)) {
			onHeightChange();
			return true;
		}
		return false;
	}
	public uint getCellHeight(int index) {
		if (index >= 0&& index < cells.Count) {
			uint v = cells[index].getHeight();
			GC.KeepAlive(this);
			return v;
		}
		GC.KeepAlive(this);
		return 0U;
	}
	/// <summary>
	/// The last cell's bottom edge plus 2. Example: two 10-pixel cells with margin 1 have their
	/// bottoms at 10 and 21, which gives 23.
	/// </summary>
	public uint getHeight() {
		int v = 0;
		int count = cells.Count;
		if (count > 0) {
			v = cells[count - 1].Position.Y.PixelValue + 2;
		}
		GC.KeepAlive(this);
		return (uint)v;
	}
	public TabularDataPeer getParentTable() {
		return tabular;
	}
	/// <summary>
	/// Returns uint -1 when the cell is not in this column.
	/// </summary>
	public uint getIndex(TableCell cell) {
		int result = -1;
		int cnt = cells.Count;
		int i = 0;
		while (i < cnt) {
			if (cells[i] == cell) {
				result = i;
				break;
			}
			i++;
		}
		GC.KeepAlive(this);
		return (uint)result;
	}
	/// <summary>
	/// Returns i when the point lies in cell i. It returns -i when the point falls in the margin
	/// above cell i, and -1 outside the column or when the column is empty.
	/// </summary>
	public int hitTest(ScreenPoint point) {
		int cnt = cells.Count;
		if (cnt > 0) {
			// Converts the point from the parent's coordinates to the column's own.
			point.X = new ScreenDistance(point.X.PixelValue - Position.X.PixelValue);
			point.Y = new ScreenDistance(point.Y.PixelValue - Position.Y.PixelValue);
			int px = point.X.PixelValue;
			int py = point.Y.PixelValue;
			// The lower bound is getHeight() - 2, which is the last cell's bottom edge.
			if (px >= 0 && py >= 0 && px <= width && py <= (int)(getHeight() - 2U)) {
				int i = 0;
				while (i < cnt) {
					TableCell cell = cells[i];
					int cp = cell.Position.Y.PixelValue;
					// Cell i spans from cp minus its height up to cp. Example: heights 10, margin
					// 3 put cell 1 at 13 to 23, so py = 12 returns -1.
					if (py < cp - (int)cell.getHeight()) {
						return -i;
					}
					if (py <= cp) {
						return i;
					}
					i++;
				}
			}
			else {
				return -1;
			}
		}
		GC.KeepAlive(this);
		return -1;
	}
	public TableCell getCell(int index) {
		if (index >= 0&& index < cells.Count) {
			TableCell v = cells[index];
			GC.KeepAlive(this);
			return v;
		}
		GC.KeepAlive(this);
		return null;
	}
	/// <summary>
	/// Example: heights 10 and 10 with margin 1 put the cells at Y = 10 and Y = 21, the bottom of
	/// each cell.
	/// </summary>
	private void onHeightChange() {
		int ypos = 0;
		{
			List<TableCell>.Enumerator iter = cells.GetEnumerator();
			if (iter.MoveNext()) {
				do {
					TableCell current = iter.Current;
					ypos += (int)current.getHeight();
					current.Position = new ScreenPoint(0,ypos);
					ypos += rowMargin;
				}
				 while (iter.MoveNext());
			}
		}
	}
}
/// <summary>
/// Owns the grid and the columns. It places the columns side by side, starting at (1,1) with
/// columnMargin pixels between them. Row operations are forwarded to every column.
/// </summary>
internal class TabularDataPeer : ScreenGroup {
	private int columnMargin;
	private List<TableColumn> columns;
	private TableGrid grid;
	private TabularScreenGroup owner;
	/// <summary>
	/// The grid is added before any column and stays the first child.
	/// </summary>
	public TabularDataPeer(TabularScreenGroup @object,uint numRows,uint numColumns) {
		try {
			columns = new List<TableColumn>();
			columnMargin = 1;
			owner = @object;
			// The wrapper's peer is set here, since the onSize hook below can read table properties.
			owner.tableImpl = this;
			TableGrid grid = new TableGrid(this);
			this.grid = grid;
			add(grid);
			// The do-while runs exactly numColumns times. onSize then runs once, after all columns
			// are in the list.
			if (0U < numColumns) {
				uint i = numColumns;
				do {
					// Each column is listed before the next one is built, so columns after the
					// first copy column 0's row count and heights.
					TableColumn column = new TableColumn(this,numRows);
					add(column);
					columns.Add(column);
				}
				 while (--i > 0U);
				if (numColumns > 0U) {
					onSize();
				}
			}
		} catch {
			Dispose(true);
			throw;
		}
	}
	/// <summary>
	/// No layout pass runs here, and the wrapper links itself to this peer afterwards.
	/// </summary>
	public TabularDataPeer(TabularScreenGroup @object) {
		try {
			columns = new List<TableColumn>();
			columnMargin = 1;
			owner = @object;
			TableGrid grid = new TableGrid(this);
			this.grid = grid;
			add(grid);
		} catch {
			Dispose(true);
			throw;
		}
	}
	/// <summary>
	/// Does nothing when no columns exist. Otherwise it removes all children and puts the grid
	/// back.
	/// </summary>
	public new void clear() {
		if (columns.Count > 0) {
			base.clear();
			add(grid);
			columns.Clear();
			onSize();
		}
	}
	/// <summary>
	/// Example: two 40-pixel columns with margin 1 sit at x = 1 and x = 42, so the width is 42 + 40
	/// + 1 = 83.
	/// </summary>
	public uint getWidth() {
		int v = 0;
		int count = columns.Count;
		if (count > 0) {
			TableColumn column = columns[count - 1];
			v = column.Position.X.PixelValue + (int)column.getWidth() + 1;
		}
		GC.KeepAlive(this);
		return (uint)v;
	}
	public TableGrid getGrid() {
		return grid;
	}
	public TableColumn getColumn(int index) {
		if (index >= 0&& index < columns.Count) {
			TableColumn v = columns[index];
			GC.KeepAlive(this);
			return v;
		}
		GC.KeepAlive(this);
		return null;
	}
	public void addColumn() {
		TableColumn column = new TableColumn(this,0U);
		add(column);
		columns.Add(column);
		onSize();
	}
	/// <summary>
	/// Accepts only existing indices, like TableColumn.insertCell; addColumn appends. New columns
	/// copy their rows from column 0.
	/// </summary>
	public void insertColumn(int index) {
		if (index >= 0&& index < columns.Count) {
			TableColumn column = new TableColumn(this,0U);
			TableColumn current = columns[index];
			add(column);
			moveBehind(column,current);
			columns.Insert(index,column);
			onSize();
		}
	}
	public void removeColumn(int index) {
		if (index >= 0&& index < columns.Count) {
			TableColumn column = columns[index];
			remove(column);
			columns.Remove(column);
			onSize();
		}
	}
	public void moveColumn(int index,int newIndex) {
		if (index != newIndex&& index >= 0 && index < columns.Count) {
			TableColumn column = columns[index];
			if (newIndex > index) {
				newIndex++;
			}
			 if (newIndex >= 0 && newIndex < columns.Count) {
				TableColumn after = columns[newIndex];
				moveBehind(column,after);
				columns.RemoveAt(index);
				// The removal shifts the later columns back one slot; the column goes just before 'after'.
				if (newIndex > index) {
					newIndex--;
				}
				columns.Insert(newIndex,column);
			}
			 else {
				bringToFront(column);
				columns.RemoveAt(index);
				columns.Add(column);
			}
			onSize();
		}
	}
	/// <summary>
	/// Lays the columns out again only when the clamped width actually changed.
	/// </summary>
	public void setColumnWidth(int index,int width) {
		if (index >= 0&& index < columns.Count && columns[index].setWidth((uint)width)) {
			onSize();
		}
	}
	public int getColumnCount() {
		int v = columns.Count;
		GC.KeepAlive(this);
		return v;
	}
	/// <summary>
	/// Clamps the margin to at least 1.
	/// </summary>
	public void setColumnMargin(uint columnMargin) {
		columnMargin = (uint)((columnMargin >= 1U) ? columnMargin : 1U);
		if (this.columnMargin != columnMargin) {
			this.columnMargin = (int)columnMargin;
			onSize();
		}
	}
	public uint getColumnMargin() {
		return (uint)columnMargin;
	}
	/// <summary>
	/// A row or column of -1 means every row or every column. Out-of-range indices are ignored.
	/// </summary>
	public void setCellAnchorPoint(int row,int column,ScreenPoint pt) {
		if (column >= -1 && column < columns.Count) {
			int c;
			int cr;
			if (column == -1) {
				c = 0;
				cr = columns.Count;
			}
			 else {
				c = column;
				cr = column + 1;
			}
			// pt keeps its clamped values from one iteration to the next. Example: with widths 40
			// then 60 and X = 50, the first column clamps X to 39, and the second keeps 39.
			if (c < cr) {
				do {
					TableColumn theColumn = columns[c];
					int v = (int)theColumn.getWidth() - 1;
					if (pt.X.PixelValue < 0) {
						pt.X = new ScreenDistance(0);
					}
					 else if (pt.X.PixelValue > v) {
						pt.X = new ScreenDistance(v);
					}
					if (row >= -1 && row < theColumn.getRowCount()) {
						int r;
						int rr;
						if (row == -1) {
							r = 0;
							rr = (int)theColumn.getRowCount();
						}
						 else {
							r = row;
							rr = row + 1;
						}
						if (r < rr) {
							do {
								TableCell theCell = theColumn.getCell(r);
								if (theCell != null) {
									// Anchor Y runs from 1 - height up to 0, measured upward from
									// the cell's bottom edge.
									int hh = 1 - (int)theCell.getHeight();
									if (pt.Y.PixelValue > 0) {
										pt.Y = new ScreenDistance(0);
									}
									 else if (pt.Y.PixelValue < hh) {
										pt.Y = new ScreenDistance(hh);
									}
									theCell.setAnchorPoint(pt);
								}
								r++;
							}
							 while (r < rr);
						}
					}
					c++;
				}
				 while (c < cr);
			}
		}
		GC.KeepAlive(this);
	}
	/// <summary>
	/// Uses no range checks, so a bad column throws from the list indexer, and a bad row leaves
	/// getCell returning null.
	/// </summary>
	public ScreenPoint getCellAnchorPoint(int row,int column) {
		ScreenPoint v = columns[column].getCell(row).getAnchorPoint();
		GC.KeepAlive(this);
		return v;
	}
	public void addRow() {
		List<TableColumn>.Enumerator iter = columns.GetEnumerator();
		if (iter.MoveNext()) {
			do {
				iter.Current.addCell();
			}
			 while (iter.MoveNext());
		}
		onSize();
	}
	/// <summary>
	/// The flag is overwritten for each column, so the last column's result decides the layout
	/// pass. This matches the other columns while all columns hold the same rows.
	/// </summary>
	public void insertRow(uint index) {
		bool add = false;
		List<TableColumn>.Enumerator iter = columns.GetEnumerator();
		if (iter.MoveNext()) {
			do {
				add = iter.Current.insertCell((int)index);
			}
			 while (iter.MoveNext());
			if (add) {
				onSize();
			}
		}
	}
	public void removeRow(uint index) {
		bool remove = false;
		List<TableColumn>.Enumerator iter = columns.GetEnumerator();
		if (iter.MoveNext()) {
			do {
				remove = iter.Current.removeCell((int)index);
			}
			 while (iter.MoveNext());
			if (remove) {
				onSize();
			}
		}
	}
	/// <summary>
	/// Each column re-stacks its own cells inside moveCell, and no column layout pass follows.
	/// </summary>
	public void moveRow(int index,int newIndex) {
		List<TableColumn>.Enumerator iter = columns.GetEnumerator();
		if (iter.MoveNext()) {
			do {
				iter.Current.moveCell(index,newIndex);
			}
			 while (iter.MoveNext());
		}
	}
	public void setRowHeight(uint index,uint height) {
		bool update = false;
		List<TableColumn>.Enumerator iter = columns.GetEnumerator();
		if (iter.MoveNext()) {
			do {
				update = iter.Current.setCellHeight((int)index,(int)height);
			}
			 while (iter.MoveNext());
			if (update) {
				onSize();
			}
		}
	}
	public void setRowMargin(uint rowMargin) {
		bool update = false;
		List<TableColumn>.Enumerator iter = columns.GetEnumerator();
		if (iter.MoveNext()) {
			do {
				update = iter.Current.setRowMargin(rowMargin);
			}
			 while (iter.MoveNext());
			if (update) {
				onSize();
			}
		}
	}
	/// <summary>
	/// A transparent table hides every column and passes the flag on to the grid.
	/// </summary>
	public void setTransparency(bool transparent) {
		List<TableColumn>.Enumerator iter = columns.GetEnumerator();
		if (iter.MoveNext()) {
			do {
				TableColumn current = iter.Current;
				current.Visibility = !transparent;
			}
			 while (iter.MoveNext());
		}
		grid.setTransparency(transparent);
		GC.KeepAlive(this);
	}
	/// <summary>
	/// Returns the column's position. An unknown column gives the column count, for example 2 for a
	/// table with two columns.
	/// </summary>
	public uint getIndex(TableColumn column) {
		int i = 0;
		{
			List<TableColumn>.Enumerator iter = columns.GetEnumerator();
			if (iter.MoveNext()) {
				while (iter.Current != column) {
					i++;
					if (!iter.MoveNext()) {
						break;
					}
				}
			}
		}
		GC.KeepAlive(this);
		return (uint)i;
	}
	/// <summary>
	/// Columns start at x = 1 and y = 1. Each one then advances x by its width plus columnMargin.
	/// The grid and the wrapper's hook are updated after the columns have moved.
	/// </summary>
	private void onSize() {
		int v = 0 + 1;
		{
			List<TableColumn>.Enumerator iter = columns.GetEnumerator();
			if (iter.MoveNext()) {
				do {
					TableColumn current = iter.Current;
					current.Position = new ScreenPoint(v,1);
					v += (int)current.getWidth() + columnMargin;
				}
				 while (iter.MoveNext());
			}
		}
		grid.onSize();
		owner.onSize();
		GC.KeepAlive(this);
	}
}
}
