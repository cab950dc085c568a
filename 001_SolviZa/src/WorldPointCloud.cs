/*
 * Defines two value-type point records, both holding x, y and z: one adds an integer intensity and
 * the other a packed uint colour. It also defines a point-cloud wrapper whose particle size is set
 * and read through Module1 calls on its typed pointer.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	/// <summary>
	/// Being a struct, it is copied on assignment: after p2 = p1, setting p2.X to 5 leaves p1.X as
	/// it was.
	/// </summary>
	public struct WorldPointCloudIntensity
	{
		private float x;
		private float y;
		private float z;
		private int intensity;
		
		public WorldPointCloudIntensity (float x, float y, float z, int i)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.intensity = i;
		}
		public float X
		{
			get
			{
				return this.x;
			}
			set
			{
				this.x = value;
			}
		}
		
		public float Y
		{
			get
			{
				return this.y;
			}
			set
			{
				this.y = value;
			}
		}
		
		public float Z
		{
			get
			{
				return this.z;
			}
			set
			{
				this.z = value;
			}
		}
		
		public int Intensity
		{
			get
			{
				return this.intensity;
			}
			set
			{
				this.intensity = value;
			}
		}
	}
	
	public struct WorldPointCloudRGB
	{
		private float x;
		private float y;
		private float z;
		/// <summary>
		/// Holds the colour as one packed uint, stored and returned exactly as given, with no
		/// conversion.
		/// </summary>
		private uint rgb;
		
		public WorldPointCloudRGB (float x, float y, float z, uint c)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.rgb = c;
		}
		public float X
		{
			get
			{
				return this.x;
			}
			set
			{
				this.x = value;
			}
		}
		
		public float Y
		{
			get
			{
				return this.y;
			}
			set
			{
				this.y = value;
			}
		}
		
		public float Z
		{
			get
			{
				return this.z;
			}
			set
			{
				this.z = value;
			}
		}
		
		public uint Rgb
		{
			get
			{
				return this.rgb;
			}
			set
			{
				this.rgb = value;
			}
		}
	}
	
	public unsafe class WorldPointCloud : WorldPrimitive3D
	{
		public void setParticleSize (float size)
		{
			Module1.fzm ((InterMAPhics.WorldPointCloud*)getNativeObject (), size);
		}
		public float getParticleSize ()
		{
			return (float)(Module1.fzn ((InterMAPhics.WorldPointCloud*)getNativeObject ()));
		}

		/// <summary>
		/// Internal, so code outside this assembly cannot obtain the raw native pointer.
		/// </summary>
		internal new unsafe InterMAPhics.WorldPointCloud* getNativeObject ()
		{
			return (InterMAPhics.WorldPointCloud*)base.getNativeObject();
		}
	}
}
