/*
 * Lays out display objects as a form of lines and fields. A single inner shell group holds one
 * group per line, and each line holds one wrapper group per field; the wrapper carries the field's
 * minimum width and leading space. Callers set LineCount first, then add or remove fields by
 * zero-based line index, and each line-indexed method returns false when the index is not below
 * the current line count. updateLayout walks every line and field, positions them and caches the
 * form's size and corners. Extent, FormWidth and FormHeight only read that cache, so they show
 * changes only after updateLayout runs again.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class FormScreenGroup: ScreenGroup
	{
		/// <summary>
		/// Overall form size, recomputed from scratch by each updateLayout call.
		/// </summary>
		protected ScreenDistance _width;
		protected ScreenDistance _height;
		/// <summary>
		/// Form corners cached by updateLayout and read by Extent; they stay at the origin while
		/// the form has no lines.
		/// </summary>
		protected ScreenPoint _upperLeft;
		protected ScreenPoint _lowerRight;
		/// <summary>
		/// Layout parameters read by updateLayout: each line's height, the gap after each line, the
		/// minimum slot width per field and the gap between fields.
		/// </summary>
		protected ScreenDistance _lineHeight;
		protected ScreenDistance _lineSpacing;
		protected ScreenDistance _fieldWidth;
		protected ScreenDistance _fieldSpacing;
		/// <summary>
		/// Sole child of this group and parent of all line groups, so a line's index is its index
		/// among the shell's objects.
		/// </summary>
		protected ScreenGroup _shell;
		
		
		public FormScreenGroup()
		{
			// If any step below throws, the finally block calls Dispose(true) before the exception
			// propagates.
			var failed = true;
			try
			{
				_width = new ScreenDistance();
				_height = new ScreenDistance();
				_upperLeft = new ScreenPoint();
				_lowerRight = new ScreenPoint();
				_lineHeight = new ScreenDistance();
				_lineSpacing = new ScreenDistance();
				_fieldWidth = new ScreenDistance();
				_fieldSpacing = new ScreenDistance();
				this._shell = new FormScreenGroupPeer();
				this.add(this._shell);
				failed = false;
			}
			finally
			{
				if (failed)
				{
					this.Dispose(true);
				}
			}
		}
		
		
		public uint LineCount
		{
			set
			{
				// The line count is read from the shell each time, never stored separately, so it
				// cannot drift from the real children.
				var current = (uint)this._shell.getNumberOfObjects();
				if (value == current)
				{
					// GC.KeepAlive keeps this instance reachable until this point; every exit path
					// of these methods makes the same call.
					GC.KeepAlive(this);
					return;
				}
				if (value > current)
				{
					var toAdd = value - current;
					if (toAdd > 0)
					{
						do
						{
							var line = new FormScreenGroupPeer();
							this._shell.add(line);
							this._shell.sendToBack(line);
							// Adding uint.MaxValue wraps around and so subtracts one, e.g. toAdd 3
							// becomes 2.
							toAdd = toAdd + uint.MaxValue;
						}
						while (toAdd > 0);
					}
				}
				else
				{
					var toRemove = current - value;
					if (toRemove > 0)
					{
						do
						{
							// Always reads index value, the first index past the new count, and
							// takes current - value turns. For example, shrinking from 5 to 2
							// removes three lines.
							var removed = (FormScreenGroupPeer)this._shell.getObject(value);
							// Empties the line's field nodes first, before the line itself leaves
							// the shell.
							if (removed.getNumberOfObjects() > 0)
							{
								do
								{
									removed.remove(removed.getFront());
								}
								while (removed.getNumberOfObjects() > 0);
							}
							this._shell.remove(removed);
							toRemove = toRemove + uint.MaxValue;
						}
						while (toRemove > 0);
					}
				}
				GC.KeepAlive(this);
			}
			get
			{
				var count = this._shell.getNumberOfObjects();
				GC.KeepAlive(this);
				return (uint)count;
			}
		}
		
		
		public ScreenDistance LineSpacing
		{
			get
			{
				return this._lineSpacing;
			}
			
			set
			{
				this._lineSpacing = value;
			}
		}
		
		
		public ScreenDistance FieldSpacing
		{
			get
			{
				return this._fieldSpacing;
			}
			
			set
			{
				this._fieldSpacing = value;
			}
		}
		
		
		public ScreenDistance LineHeight
		{
			get
			{
				return this._lineHeight;
			}
			
			set
			{
				this._lineHeight = value;
			}
		}
		
		
		public ScreenDistance FieldWidth
		{
			get
			{
				return this._fieldWidth;
			}
			
			set
			{
				this._fieldWidth = value;
			}
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool setLineVisibility([MarshalAs(UnmanagedType.U1)]bool visible, uint line)
		{
			// The index check keeps getObject within the shell's children; an out-of-range index
			// returns false and changes nothing.
			if (line < (uint)this._shell.getNumberOfObjects())
			{
				((FormScreenGroupPeer)this._shell.getObject(line)).Visibility = visible;
				GC.KeepAlive(this);
				return true;
			}
			GC.KeepAlive(this);
			return false;
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool getLineVisibility(uint line)
		{
			if (line < (uint)this._shell.getNumberOfObjects())
			{
				var visible = ((FormScreenGroupPeer)this._shell.getObject(line)).Visibility;
				GC.KeepAlive(this);
				return visible;
			}
			GC.KeepAlive(this);
			// An out-of-range line also yields false, so a caller cannot tell it apart from a
			// hidden line.
			return false;
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool addField(ScreenPrimitive primitive, uint line, ScreenDistance leadingSpace, ScreenDistance minimumWidth)
		{
			if (line < (uint)this._shell.getNumberOfObjects())
			{
				// Wraps the primitive in its own node so that updateLayout can read the minimum
				// width and leading space from the node and position the node itself.
				var node = new FormScreenGroupPeer();
				node.setWidth(minimumWidth);
				node.setLeftMargin(leadingSpace);
				node.add(primitive);
				var target = (FormScreenGroupPeer)this._shell.getObject(line);
				target.add(node);
				target.sendToBack(node);
				GC.KeepAlive(this);
				return true;
			}
			GC.KeepAlive(this);
			return false;
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool addField(ScreenPrimitive primitive, uint line)
		{
			// Default-constructed distances give the field no leading space and no minimum width
			// beyond its own extent.
			return this.addField(primitive, line, new ScreenDistance(), new ScreenDistance());
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool addField(ScreenGroup container, uint line, ScreenDistance leadingSpace, ScreenDistance minimumWidth)
		{
			if (line < (uint)this._shell.getNumberOfObjects())
			{
				var node = new FormScreenGroupPeer();
				node.setWidth(minimumWidth);
				node.setLeftMargin(leadingSpace);
				node.add(container);
				var target = (FormScreenGroupPeer)this._shell.getObject(line);
				target.add(node);
				target.sendToBack(node);
				GC.KeepAlive(this);
				return true;
			}
			GC.KeepAlive(this);
			return false;
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool addField(ScreenGroup container, uint line)
		{
			return this.addField(container, line, new ScreenDistance(), new ScreenDistance());
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool removeField(ScreenPrimitive primitive, uint line)
		{
			// Returns true whenever the line exists, whether or not a matching field was found.
			if (line < (uint)this._shell.getNumberOfObjects())
			{
				var target = (FormScreenGroupPeer)this._shell.getObject(line);
				var nodes = target.enumerator();
				while (nodes.MoveNext())
				{
					var node = (FormScreenGroupPeer)nodes.Current;
					var f = node.getFront();
					// Only a primitive front child is compared here, so a container equal to the
					// argument is left to the other overload.
					if (f.isPrimitive() && f == primitive)
					{
						// Returns right after the removal, so the enumerator is never advanced
						// after the line's contents change.
						target.remove(node);
						GC.KeepAlive(this);
						return true;
					}
				}
				return true;
			}
			GC.KeepAlive(this);
			return false;
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool removeField(ScreenGroup container, uint line)
		{
			if (line < (uint)this._shell.getNumberOfObjects())
			{
				var target = (FormScreenGroupPeer)this._shell.getObject(line);
				var nodes = target.enumerator();
				while (nodes.MoveNext())
				{
					var node = (FormScreenGroupPeer)nodes.Current;
					var f = node.getFront();
					if (!f.isPrimitive() && f == container)
					{
						target.remove(node);
						GC.KeepAlive(this);
						return true;
					}
				}
				return true;
			}
			GC.KeepAlive(this);
			return false;
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool clearLineContent(uint line)
		{
			if (line < (uint)this._shell.getNumberOfObjects())
			{
				var target = (FormScreenGroupPeer)this._shell.getObject(line);
				if (target.getNumberOfObjects() != 0)
				{
					do
					{
						// Removes front nodes one at a time until the line has none, leaving the
						// line itself in place.
						var node = (FormScreenGroupPeer)target.getFront();
						target.remove(node);
					}
					while (target.getNumberOfObjects() != 0);
				}
				GC.KeepAlive(this);
				return true;
			}
			GC.KeepAlive(this);
			return false;
		}
		
		
		public void updateLayout()
		{
			
			// Width and height start from zero each time, so the result depends only on the
			// current lines and settings.
			this._width = new ScreenDistance();
			this._height = new ScreenDistance();
			
			var position = new ScreenPoint();
			var lines = this._shell.enumerator();
			if (lines.MoveNext())
			{
				do
				{
					var c = (FormScreenGroupPeer)lines.Current;
					c.setHeight(this._lineHeight);
					
					var junk = new System.Collections.Generic.List<FormScreenGroupPeer>();
					var w = new ScreenDistance();
					var h = new ScreenDistance();
					
					var f = c.enumerator();
					if (f.MoveNext())
					{
						do
						{
							var p = (FormScreenGroupPeer)f.Current;
							// Field nodes with no children take no horizontal space and do not
							// affect the line height.
							if (p.getNumberOfObjects() > 0)
							{
								// Gap before a field is the larger of _fieldSpacing and its left
								// margin, except that the first field uses only its left margin.
								// Example: fieldSpacing 4, fieldWidth 10, field one margin 2 width
								// 8 lands at 2 and w becomes 12; field two margin 0 width 15 lands
								// at 16 and w becomes 31.
								if (this._fieldSpacing.PixelValue > p.getLeftMargin().PixelValue)
								{
									if (w.PixelValue == 0)
									{
										w.PixelValue = p.getLeftMargin().PixelValue + w.PixelValue;
									}
									else
									{
										w.PixelValue = this._fieldSpacing.PixelValue + w.PixelValue;
									}
								}
								else
								{
									w.PixelValue = p.getLeftMargin().PixelValue + w.PixelValue;
								}
								if (w.PixelValue != p.Position.X.PixelValue)
								{
									p.Position = new ScreenPoint(w.PixelValue, 0);
								}
								// Each field takes at least _fieldWidth, or its own width when
								// wider.
								if (this._fieldWidth.PixelValue > p.getWidth().PixelValue)
								{
									w.PixelValue = this._fieldWidth.PixelValue + w.PixelValue;
								}
								else
								{
									w.PixelValue = p.getWidth().PixelValue + w.PixelValue;
								}
								if (p.getHeight().PixelValue > h.PixelValue)
								{
									h = p.getHeight();
								}
							}
							else
							{
								junk.Add(p);
							}
						}
						while (f.MoveNext());
					}
					
					if (junk.Count > 0)
					{
						do
						{
							var first = junk[0];
							junk.Remove(first);
						}
						while (junk.Count > 0);
					}
					
					if (w.PixelValue > this._width.PixelValue)
					{
						this._width = w;
					}
					// The line's height is the larger of its tallest field and c.getHeight(),
					// which is at least _lineHeight.
					if (c.getHeight().PixelValue > h.PixelValue)
					{
						h = c.getHeight();
					}
					this._height.PixelValue = this._height.PixelValue + h.PixelValue;
					// A line's Y is the running total including its own height, so it marks the
					// line's bottom. Example: two 20-pixel lines with spacing 5 give Y values 20
					// and 45 and a final _height of 50, which includes the spacing after the last
					// line.
					position.Y = this._height;
					if (position.Y != c.Position.Y)
					{
						c.Position = position;
					}
					this._height.PixelValue = this.LineSpacing.PixelValue + this._height.PixelValue;
				}
				while (lines.MoveNext());
			}
			
			if (this._shell.getNumberOfObjects() > 0)
			{
				var front = (FormScreenGroupPeer)this._shell.getFront();
				this._upperLeft.X = front.Position.X;
				// Subtracting the front line's height from its bottom Y gives its top edge, from
				// which the total _height is measured down to the lower corner.
				this._upperLeft.Y = new ScreenDistance(front.Position.Y.PixelValue - front.getHeight().PixelValue);
				
				this._lowerRight.X = new ScreenDistance(front.Position.X.PixelValue + this._width.PixelValue);
				this._lowerRight.Y = new ScreenDistance(this._upperLeft.Y.PixelValue + this._height.PixelValue);
			}
			else
			{
				this._upperLeft = new ScreenPoint();
				this._lowerRight = new ScreenPoint();
			}
		}
		
		
		public ScreenExtent Extent
		{
			get
			{
				// Built from the corners cached by the last updateLayout call.
				return new ScreenExtent(this._upperLeft, this._lowerRight);
			}
		}
		
		
		public ScreenDistance FormWidth
		{
			get
			{
				return this._width;
			}
		}
		
		
		public ScreenDistance FormHeight
		{
			get
			{
				return this._height;
			}
		}
		
		
		public void setTransparency([MarshalAs(UnmanagedType.U1)]bool transparent)
		{
			// Transparency is the inverse of the shell's visibility, so setting it hides or shows
			// all lines at once.
			this._shell.Visibility = !transparent;
			GC.KeepAlive(this);
		}
		
		
		[return:MarshalAs(UnmanagedType.U1)]
		public bool isTransparent()
		{
			var transparent = !this._shell.Visibility;
			GC.KeepAlive(this);
			return transparent;
		}
		
		
		/// <summary>
		/// Forwards directly to ScreenGroup.remove and acts on this group's own children, not on
		/// the shell's lines or fields.
		/// </summary>
		public new void remove(DisplayObject displayObject)
		{
			base.remove(displayObject);
		}
	}
}
