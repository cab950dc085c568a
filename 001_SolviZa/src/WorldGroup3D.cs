/*
 * Exposes the native screen billboard mode of a 3D world group as a read-write property.
 */
namespace SolviZa
{
	public class WorldGroup3D : PrimitiveGroup3D
	{
		/// <summary>
		/// Uses the native enum type directly, so values pass through in both directions without
		/// translation.
		/// </summary>
		public unsafe InterMAPhics.ScreenObjectBillboardMode ScreenBillboardMode
		{
			get
			{
				InterMAPhics.ScreenObjectBillboardMode __r = InterMAPhics.NativeMethods.WorldGroup3D_getScreenBillboardMode((InterMAPhics.WorldGroup3D*)((SolviZa.DisplayObject)(this)).getNativeObject());
				System.GC.KeepAlive(this);
				return __r;
			}

			set
			{
				InterMAPhics.NativeMethods.WorldGroup3D_setScreenBillboardMode((InterMAPhics.WorldGroup3D*)((SolviZa.DisplayObject)(this)).getNativeObject(), value);
				System.GC.KeepAlive(this);
			}
		}


		public new unsafe InterMAPhics.WorldGroup3D* getNativeObject()
		{
			return (InterMAPhics.WorldGroup3D*)((SolviZa.DisplayObject)(this)).getNativeObject();
		}
	}
}
