/*
 * Serves as the shell, each line and each field wrapper of FormScreenGroup, storing size minimums
 * and four margins beside its children. Stored width and height act as floors: the getters return
 * the larger of the stored value and a size derived from the children's actual extent. Of the
 * margins, FormScreenGroup.updateLayout reads only the left one.
 */
using System;

namespace SolviZa
{
	internal class FormScreenGroupPeer: ScreenGroup
	{
		protected ScreenDistance width;
		protected ScreenDistance height;
		protected ScreenDistance left;
		protected ScreenDistance right;
		protected ScreenDistance top;
		protected ScreenDistance bottom;
		
		
		public FormScreenGroupPeer()
		{
			var failed = true;
			try
			{
				width = new ScreenDistance();
				height = new ScreenDistance();
				left = new ScreenDistance();
				right = new ScreenDistance();
				top = new ScreenDistance();
				bottom = new ScreenDistance();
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
		
		
		public void setWidth(ScreenDistance widthValue)
		{
			width = widthValue;
		}
		
		
		public void setHeight(ScreenDistance heightValue)
		{
			height = heightValue;
		}
		
		
		public ScreenDistance getWidth()
		{
			if (this.getNumberOfObjects() > 0)
			{
				ScreenDistance w;
				var e = this.getExtent();
				var firstX = e.FirstCorner.X.PixelValue;
				// Adds the absolute X values of both extent corners; for corners at -3 and 7 with
				// a stored width of 8 this gives 10, which is returned.
				w = new ScreenDistance((Math.Abs(e.SecondCorner.X.PixelValue) + Math.Abs(firstX)));
				GC.KeepAlive(this);
				if (w.PixelValue > width.PixelValue)
				{
					return w;
				}
				else
				{
					return width;
				}
			}
			return width;
		}
		
		
		public ScreenDistance getHeight()
		{
			if (this.getNumberOfObjects() > 0)
			{
				ScreenDistance h;
				var e = this.getExtent();
				var secondY = e.SecondCorner.Y.PixelValue;
				// Same derivation vertically, using the absolute Y values of both corners.
				h = new ScreenDistance((Math.Abs(e.FirstCorner.Y.PixelValue) + Math.Abs(secondY)));
				GC.KeepAlive(this);
				if (h.PixelValue > height.PixelValue)
				{
					return h;
				}
				else
				{
					return height;
				}
			}
			return height;
		}
		
		
		public ScreenExtent getExtent()
		{
			if (this.getNumberOfObjects() > 0)
			{
				// getActualExtent is used only when children exist; an empty group returns a
				// default extent instead.
				return this.getActualExtent();
			}
			return new ScreenExtent();
		}
		
		
		public void setMargins(ScreenDistance leftMargin, ScreenDistance rightMargin, ScreenDistance topMargin, ScreenDistance bottomMargin)
		{
			left = leftMargin;
			right = rightMargin;
			top = topMargin;
			bottom = bottomMargin;
		}
		
		
		public void setLeftMargin(ScreenDistance margin)
		{
			left = margin;
		}
		
		
		public void setRightMargin(ScreenDistance margin)
		{
			right = margin;
		}
		
		
		public void setTopMargin(ScreenDistance margin)
		{
			top = margin;
		}
		
		
		public void setBottomMargin(ScreenDistance margin)
		{
			bottom = margin;
		}
		
		
		public ScreenDistance getLeftMargin()
		{
			return left;
		}
		
		
		public ScreenDistance getRightMargin()
		{
			return right;
		}
		
		
		public ScreenDistance getTopMargin()
		{
			return top;
		}
		
		
		public ScreenDistance getBottomMargin()
		{
			return bottom;
		}
	}
}
