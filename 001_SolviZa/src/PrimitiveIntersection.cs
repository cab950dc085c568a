namespace SolviZa {
	/// <summary>
	/// This class contains functions to determine whether various types of
	/// <see cref="DisplayObject" />s are intersecting or not. To use functions in this class,
	/// you simply need to pass it references to whichever objects you would like to test 
	/// for intersection. Currently supported comparisons are:
	/// <list type="bullet">
	/// <item>
	/// <see cref="WorldSurface" />/<see cref="WorldSurface" />
	/// </item>
	/// <item>
	/// <see cref="WorldMarker3D" />/<see cref="WorldSurface" />
	/// </item>
	/// <item>
	/// <see cref="WorldMarker3D" />/<see cref="WorldMarker3D" />
	/// </item>
	/// <item>
	/// <see cref="WorldLine3D" />/<see cref="WorldSurface" />
	/// </item>
	/// <item>
	/// <see cref="WorldLine3D" />/<see cref="WorldMarker3D" />
	/// </item>
	/// <item>
	/// <see cref="WorldLine3D" />/<see cref="WorldLine3D" />
	/// </item>
	/// <item>
	/// <see cref="WorldMesh" />/<see cref="WorldSurface" />
	/// </item>
	/// <item>
	/// <see cref="WorldMesh" />/<see cref="WorldMarker3D" />
	/// </item>
	/// <item>
	/// <see cref="WorldMesh" />/<see cref="WorldLine3D" />
	/// </item>
	/// <item>
	/// <see cref="WorldMesh" />/<see cref="WorldMesh" />
	/// </item>
	/// <item>
	/// <see cref="GeoSurface" />/<see cref="GeoSurface" />
	/// </item>
	/// <item>
	/// <see cref="GeoMarker3D" />/<see cref="GeoSurface" />
	/// </item>
	/// <item>
	/// <see cref="GeoMarker3D" />/<see cref="GeoMarker3D" />
	/// </item>
	/// <item>
	/// <see cref="GeoLine3D" />/<see cref="GeoSurface" />
	/// </item>
	/// <item>
	/// <see cref="GeoLine3D" />/<see cref="GeoMarker3D" />
	/// </item>
	/// <item>
	/// <see cref="GeoLine3D" />/<see cref="GeoLine3D" />
	/// </item>
	/// <item>
	/// <see cref="GeoMesh" />/<see cref="GeoSurface" />
	/// </item>
	/// <item>
	/// <see cref="GeoMesh" />/<see cref="GeoMarker3D" />
	/// </item>
	/// <item>
	/// <see cref="GeoMesh" />/<see cref="GeoLine3D" />
	/// </item>
	/// <item>
	/// <see cref="GeoMesh" />/<see cref="GeoMesh" />
	/// </item>
	/// <item>
	/// <see cref="WorldMarker" />/<see cref="WorldMarker" />
	/// <para>
	/// Note that only the x and y dimensions will be considered when deciding whether these markers collide.
	/// If more complicated logic is required, such as accounting for spatial dimensions or using the alpha channel,
	/// then one should consider using a <see cref="WorldMesh" /> and checking collision using:
	/// <code>PrimitiveIntersection.isIntersecting(WorldMesh mesh1, WorldMarker3D marker)</code>
	/// </para>
	/// <para>Similarly, this same limitation applies to:</para>
	/// <list type="bullet">
	/// <item>
	/// <see cref="WorldLine" />/<see cref="WorldMarker" />
	/// </item>
	/// <item>
	/// <see cref="WorldLine" />/<see cref="WorldLine" />
	/// </item>
	/// <item>
	/// <see cref="WorldImage" />/<see cref="WorldMarker" />
	/// </item>
	/// <item>
	/// <see cref="WorldImage" />/<see cref="WorldLine" />
	/// </item>
	/// <item>
	/// <see cref="WorldImage" />/<see cref="WorldImage" />
	/// </item>
	/// <item>
	/// <see cref="WorldArea" />/<see cref="WorldMarker" />
	/// </item>
	/// <item>
	/// <see cref="WorldArea" />/<see cref="WorldLine" />
	/// </item>
	/// <item>
	/// <see cref="WorldArea" />/<see cref="WorldImage" />
	/// </item>
	/// <item>
	/// <see cref="WorldArea" />/<see cref="WorldArea" />
	/// </item>
	/// </list>
	/// </item>
	/// <item>
	/// <see cref="GeoMarker" />/<see cref="GeoMarker" />
	/// </item>
	/// <item>
	/// <see cref="GeoLine" />/<see cref="GeoMarker" />
	/// </item>
	/// <item>
	/// <see cref="GeoLine" />/<see cref="GeoLine" />
	/// </item>
	/// <item>
	/// <see cref="GeoImage" />/<see cref="GeoMarker" />
	/// </item>
	/// <item>
	/// <see cref="GeoImage" />/<see cref="GeoLine" />
	/// </item>
	/// <item>
	/// <see cref="GeoImage" />/<see cref="GeoImage" />
	/// </item>
	/// <item>
	/// <see cref="GeoArea" />/<see cref="GeoMarker" />
	/// </item>
	/// <item>
	/// <see cref="GeoArea" />/<see cref="GeoLine" />
	/// </item>
	/// <item>
	/// <see cref="GeoArea" />/<see cref="GeoImage" />
	/// </item>
	/// <item>
	/// <see cref="GeoArea" />/<see cref="GeoArea" />
	/// </item>
	/// </list>
	/// Please note that Line Strips are NOT supported. Any Line operation is only performed on the first segment of the
	/// line, and the line will take on the colors/styles of the first segment.
	/// </summary>
	public class PrimitiveIntersection
	{
		/// <summary>
		/// The areas that two polygons have in common, one polygon for each separate piece; empty
		/// when they do not overlap.
		/// </summary>
		public static unsafe List<GeoPolygon> getIntersectingArea(GeoPolygon first, GeoPolygon second)
		{
			List<GeoPolygon> result = new List<GeoPolygon>();
			if (first == null || second == null)
				return result;
			foreach (double[] ring in D.getIntersectingArea(first.getNativeObject(), second.getNativeObject()))
			{
				List<GeoPoint> points = new List<GeoPoint>();
				for (int i = 0; i + 1 < ring.Length; i += 2)
					points.Add(new LatLongPoint(new Angle(ring[i]), new Angle(ring[i + 1])));
				result.Add(new GeoPolygon(points, first.Resolution));
			}
			return result;
		}

		#region overloaded isIntersecting functions

		/// <summary>
		/// Determines whether two <see cref="WorldSurface" />s are currently intersecting 
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// As of right now, this function will always return <c>false</c> iff the alpha channel
		/// is <c>0</c>.
		/// </summary>
		/// <param name="surface">The first <see cref="WorldSurface" /></param>
		/// <param name="surface2">The second <see cref="WorldSurface" /></param>
		/// <returns>true if the two <see cref="WorldSurface" />s are currently intersecting, otherwise false.</returns>
		public static bool isIntersecting(WorldSurface surface, WorldSurface surface2)
		{
			// Either argument may be null; each one is resolved to its native pointer on its own,
			// and a null managed object maps to a null pointer rather than throwing.
			unsafe
			{
				InterMAPhics.WorldSurface* DSurface = (surface != null) ? surface.getNativeObject() : null;
				InterMAPhics.WorldSurface* DSurface2 = (surface2 != null) ? surface2.getNativeObject() : null;
				// The native test is only reached when both pointers are non-null, so passing null
				// for either surface gives false instead of an error.
				if (DSurface != null && DSurface2 != null)
				{
					// The managed objects are only read before this call, so the native pointers
					// are the only thing the native test sees.
					return D.isIntersecting(DSurface, DSurface2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldMarker3D" /> and <see cref="WorldSurface" /> 
		/// are currently intersecting and returns a boolean indicating whether or not they are.
		/// Please note that the surface uses the Alpha channel of the Primary Color to 
		/// determine color.
		/// As of right now this returns false if the alpha channel is <c>0</c> for the overlayed
		/// primitive.
		/// </summary>
		/// <param name="marker">The <see cref="WorldMarker3D" /></param>
		/// <param name="surface">The <see cref="WorldSurface" /></param>
		/// <returns>true if the <see cref="WorldMarker3D" /> and <see cref="WorldSurface" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldMarker3D marker, WorldSurface surface)
		{
			// Same null-to-false rule as the surface pair: a missing marker or surface gives false
			// and never reaches the native call.
			unsafe
			{
				InterMAPhics.WorldSurface* DSurface = (surface != null) ? surface.getNativeObject() : null;
				InterMAPhics.WorldMarker3D* DMarker3D = (marker != null) ? marker.getNativeObject() : null;
				// The native overload takes the marker first and the surface second, so the check
				// order here follows the native argument order.
				if (DMarker3D != null && DSurface != null)
				{
					return D.isIntersecting(DMarker3D, DSurface);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="WorldMarker3D" />s are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, and z dimensions will be considered when looking 
		/// for collision. The alpha channel and size information will be ignored.
		/// </summary>		
		/// <param name="marker">The first <see cref="WorldMarker3D" /></param>
		/// <param name="marker2">The second <see cref="WorldMarker3D" /></param>
		/// <returns>true if the two <see cref="WorldMarker3D" />s are currently intersecting, otherwise false.</returns>
		public static bool isIntersecting(WorldMarker3D marker, WorldMarker3D marker2)
		{
			// A null for either marker yields false; the native test runs only with two non-null
			// pointers.
			unsafe
			{
				InterMAPhics.WorldMarker3D* DMarker1 = (marker != null) ? marker.getNativeObject() : null;
				InterMAPhics.WorldMarker3D* DMarker2 = (marker2 != null) ? marker2.getNativeObject() : null;
				if (DMarker1 != null && DMarker2 != null)
				{
					return D.isIntersecting(DMarker1, DMarker2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldLine3D" /> and a <see cref="WorldSurface" />
		/// are currently intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, ond z dimensions will be considered when looking for 
		/// collision. The alpha channel and the line-safety style will be considered
		/// though. Please note that Line Strips are not supported, if your line has multiple 
		/// segments then only the first segment will be considered.
		/// </summary>
		/// <param name="line">The <see cref="WorldLine3D" /></param>
		/// <param name="surface">The <see cref="WorldSurface" />, which CANNOT be a solid RGBA=255</param>
		/// <returns>true if the <see cref="WorldLine3D" /> and the <see cref="WorldSurface" /> are currently intersecting, otherwise false.</returns>
		public static bool isIntersecting(WorldLine3D line, WorldSurface surface)
		{
			// The line is passed first and the surface second, matching the native overload, even
			// though the surface pointer is fetched first.
			unsafe
			{
				InterMAPhics.WorldSurface* DSurface = (surface != null) ? surface.getNativeObject() : null;
				InterMAPhics.WorldLine3D* DLine3D = (line != null) ? line.getNativeObject() : null;
				if (DLine3D != null && DSurface != null)
				{
					return D.isIntersecting(DLine3D, DSurface);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldLine3D" /> and a <see cref="WorldMarker3D" />
		/// are currently interesecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, and z dimensions will be considered when looking for 
		/// collision. The alpha channel, as well as the line-safety style will be considered
		/// though. Please note that Line Strips are not supported, if your line has multiple 
		/// segments then only the first segment will be considered.
		/// </summary>
		/// <param name="line">The <see cref="WorldLine3D" /></param>
		/// <param name="marker">The <see cref="WorldMarker3D" />, which CANNOT be a solid RGBA=255</param>
		/// <returns>true if the <see cref="WorldLine3D" /> and the <see cref="WorldMarker3D" /> are currently intersecting, otherwise false.</returns>
		public static bool isIntersecting(WorldLine3D line, WorldMarker3D marker)
		{
			// Null for either the line or the marker gives false without calling native code.
			unsafe
			{
				InterMAPhics.WorldMarker3D* DMarker = (marker != null) ? marker.getNativeObject() : null;
				InterMAPhics.WorldLine3D* DLine3D = (line != null) ? line.getNativeObject() : null;
				if (DLine3D != null && DMarker != null)
				{
					return D.isIntersecting(DLine3D, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="WorldLine3D" />s are currently intersecting and returns
		/// <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, and z dimensions will be considered when looking for collision,
		/// the alpha channels and line-safety style will be considered.
		/// Please note that Line Strips are not supported, if your line has multiple segments then only
		/// the first segment will be considered.
		/// </summary>
		/// <param name="line">The first <see cref="WorldLine3D" /></param>
		/// <param name="line2">The second <see cref="WorldLine3D" />, which CANNOT be a solid RGBA=255</param>
		/// <returns>true if the two <see cref="WorldLine3D" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldLine3D line, WorldLine3D line2)
		{
			// The second line is resolved before the first; the order of these fetches has no
			// effect, because only the order of the arguments in the native call matters.
			unsafe
			{
				InterMAPhics.WorldLine3D* DLine2 = (line2 != null) ? line2.getNativeObject() : null;
				InterMAPhics.WorldLine3D* DLine1 = (line != null) ? line.getNativeObject() : null;
				if (DLine1 != null && DLine2 != null)
				{
					return D.isIntersecting(DLine1, DLine2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldMesh" /> and a <see cref="WorldSurface" />
		/// are currently intersecting and return <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, and z dimensions will be considered when looking for collision, as well as the alpha layer of the <see cref="WorldMesh" />.
		/// </summary>
		/// <param name="mesh">The <see cref="WorldMesh" /></param>
		/// <param name="surface">The <see cref="WorldSurface" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="WorldMesh" /> and the <see cref="WorldSurface" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldMesh mesh, WorldSurface surface)
		{
			// The mesh goes first and the surface second in the native call; a null for either
			// gives false.
			unsafe
			{
				InterMAPhics.WorldSurface* DSurface = (surface != null) ? surface.getNativeObject() : null;
				InterMAPhics.WorldMesh* DMesh = (mesh != null) ? mesh.getNativeObject() : null;
				if (DMesh != null && DSurface != null)
				{
					return D.isIntersecting(DMesh, DSurface);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldMesh" /> and a <see cref="WorldMarker3D" /> are
		/// currently interesecting and returns <c>true</c> if they are or <c>false</c> if not.
		/// Please note that the alpha channel is considered by this method.
		/// </summary>
		/// <param name="mesh">The <see cref="WorldMesh" /></param>
		/// <param name="marker">The <see cref="WorldMarker3D" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="WorldMesh" /> and the <see cref="WorldMarker3D" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldMesh mesh, WorldMarker3D marker)
		{
			// The mesh goes first and the marker second in the native call; a null for either
			// gives false.
			unsafe
			{
				InterMAPhics.WorldMarker3D* DMarker = (marker != null) ? marker.getNativeObject() : null;
				InterMAPhics.WorldMesh* DMesh = (mesh != null) ? mesh.getNativeObject() : null;
				if (DMesh != null && DMarker != null)
				{
					return D.isIntersecting(DMesh, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldMesh" /> and a <see cref="WorldLine3D" /> are currently
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Please note that the alpha channel is considered by this method, as well as the 
		/// line-safety style. Line Strips are not supported, if the <see cref="WorldLine3D" /> has multiple segments, then only the first segment will be considered.
		/// </summary>
		/// <param name="mesh">The <see cref="WorldMesh" /></param>
		/// <param name="line">The <see cref="WorldLine3D" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="WorldMesh" /> and the <see cref="WorldLine3D" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldMesh mesh, WorldLine3D line)
		{
			// The mesh goes first and the line second in the native call; a null for either gives
			// false.
			unsafe
			{
				InterMAPhics.WorldLine3D* DLine = (line != null) ? line.getNativeObject() : null;
				InterMAPhics.WorldMesh* DMesh = (mesh != null) ? mesh.getNativeObject() : null;
				if (DMesh != null && DLine != null)
				{
					return D.isIntersecting(DMesh, DLine);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="WorldMesh" />s are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Please note that the alpha channel is considered by this method.
		/// </summary>
		/// <param name="mesh">The first <see cref="WorldMesh" /></param>
		/// <param name="mesh2">The second <see cref="WorldMesh" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the two <see cref="WorldMesh" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldMesh mesh, WorldMesh mesh2)
		{
			// A null for either mesh gives false. The pointers are fetched second-then-first, but
			// they are passed first-then-second.
			unsafe
			{
				InterMAPhics.WorldMesh* DMesh2 = (mesh2 != null) ? mesh2.getNativeObject() : null;
				InterMAPhics.WorldMesh* DMesh1 = (mesh != null) ? mesh.getNativeObject() : null;
				if (DMesh1 != null && DMesh2 != null)
				{
					return D.isIntersecting(DMesh1, DMesh2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="GeoSurface" />s are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the surfaces that are currently visible to the active <see cref="Viewport" />
		/// will be considered when calculating collisions.
		/// As of right now, this function will always return <c>false</c> iff the alpha channel
		/// is <c>0</c>.
		/// </summary>
		/// <param name="surface">The first <see cref="GeoSurface" /></param>
		/// <param name="surface2">The second <see cref="GeoSurface" /></param>
		/// <returns><c>true</c> if the two <see cref="GeoSurface" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoSurface surface, GeoSurface surface2)
		{
			// The Geo surface pair follows the same pattern as the World pair: null for either
			// gives false.
			unsafe
			{
				InterMAPhics.GeoSurface* DSurface2 = (surface2 != null) ? surface2.getNativeObject() : null;
				InterMAPhics.GeoSurface* DSurface1 = (surface != null) ? surface.getNativeObject() : null;
				if (DSurface1 != null && DSurface2 != null)
				{
					return D.isIntersecting(DSurface1, DSurface2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoMarker3D" /> and a <see cref="GeoSurface" /> are
		/// currently intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Please note that the surface uses the Alpha channel of the Primary Color to determine
		/// color. Only the surface that is visible to the active <see cref="Viewport" /> is considered
		/// when calculating collisions. As of right now this returns false if the alpha channel is <c>0</c> for
		/// the overlayed primitive.
		/// </summary>
		/// <param name="marker">The <see cref="GeoMarker3D" /></param>
		/// <param name="surface">The <see cref="GeoSurface" /></param>
		/// <returns><c>true</c> if the <see cref="GeoMarker3D" /> and the <see cref="GeoSurface" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoMarker3D marker, GeoSurface surface)
		{
			// Null for either argument gives false; the native call takes the marker first.
			unsafe
			{
				InterMAPhics.GeoSurface* DSurface = (surface != null) ? surface.getNativeObject() : null;
				InterMAPhics.GeoMarker3D* DMarker3D = (marker != null) ? marker.getNativeObject() : null;
				if (DMarker3D != null && DSurface != null)
				{
					return D.isIntersecting(DMarker3D, DSurface);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="GeoMarker3D" />s are currently intersecting and returns
		/// <c>true</c> if they are or <c>false</c> if they are not. Note that only the x, y, and z
		/// dimensions will be considered when looking for collisions. The alpha channel and size
		/// information will be ignored.
		/// </summary>
		/// <param name="marker">The first <see cref="GeoMarker3D" /></param>
		/// <param name="marker2">The second <see cref="GeoMarker3D" /></param>
		/// <returns><c>true</c> if the two <see cref="GeoMarker3D" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoMarker3D marker, GeoMarker3D marker2)
		{
			// Null for either marker gives false before any native work.
			unsafe
			{
				InterMAPhics.GeoMarker3D* DMarker1 = (marker != null) ? marker.getNativeObject() : null;
				InterMAPhics.GeoMarker3D* DMarker2 = (marker2 != null) ? marker2.getNativeObject() : null;
				if (DMarker1 != null && DMarker2 != null)
				{
					return D.isIntersecting(DMarker1, DMarker2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoLine3D" /> and a <see cref="GeoSurface" /> are currently
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, and z dimensions will be considered when looking for collisions.
		/// Alpha channel and line-safety style will be considered though. Only the surface that
		/// is visible to the active <see cref="Viewport" /> is considered when calculating collisions. Line Strips are
		/// not supported, if the line has multiple segments then only the first segment will be considered
		/// </summary>
		/// <param name="line">The <see cref="GeoLine3D" /></param>
		/// <param name="surface">The <see cref="GeoSurface" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="GeoLine3D" /> and the <see cref="GeoSurface" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoLine3D line, GeoSurface surface)
		{
			// The line goes first and the surface second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.GeoSurface* DSurface = (surface != null) ? surface.getNativeObject() : null;
				InterMAPhics.GeoLine3D* DLine3D = (line != null) ? line.getNativeObject() : null;
				if (DLine3D != null && DSurface != null)
				{
					return D.isIntersecting(DLine3D, DSurface);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoLine3D" /> and a <see cref="GeoMarker3D" /> are currently
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, and z dimensions will be considered when looking for collisions.
		/// Alpha channel and line-safety style will be considered though. Only the surface that
		/// is visible to the active <see cref="Viewport" /> is considered when calculating collisions. 
		/// Lines Strips are not supported, if the line has multiple segments then only the first segment
		/// will be considered.
		/// </summary>
		/// <param name="line">The <see cref="GeoLine3D" /></param>
		/// <param name="marker">The <see cref="GeoMarker3D" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="GeoLine3D" /> and the <see cref="GeoMarker3D" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoLine3D line, GeoMarker3D marker)
		{
			// The line goes first and the marker second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.GeoMarker3D* DMarker = (marker != null) ? marker.getNativeObject() : null;
				InterMAPhics.GeoLine3D* DLine3D = (line != null) ? line.getNativeObject() : null;
				if (DLine3D != null && DMarker != null)
				{
					return D.isIntersecting(DLine3D, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="GeoLine3D" />s are currently intersecting and returns
		/// <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, and z dimensions will be considered when looking for collisions.
		/// Alpha channel and line-safety style will be considered though. Only the surface that
		/// is visible to the active <see cref="Viewport" /> is considered when calculating collisions. Line Strips are
		/// not supported, if the line has multiple segments then only the first segment will be considered
		/// </summary>
		/// <param name="line">The first <see cref="GeoLine3D" /></param>
		/// <param name="line2">The second <see cref="GeoLine3D" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the two <see cref="GeoLine3D" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoLine3D line, GeoLine3D line2)
		{
			// Null for either line gives false; the fetch order does not change the argument
			// order.
			unsafe
			{
				InterMAPhics.GeoLine3D* DLine2 = (line2 != null) ? line2.getNativeObject() : null;
				InterMAPhics.GeoLine3D* DLine1 = (line != null) ? line.getNativeObject() : null;
				if (DLine1 != null && DLine2 != null)
				{
					return D.isIntersecting(DLine1, DLine2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoMesh" /> and a <see cref="GeoSurface" /> are currently
		/// interecting and returns <c>true</c> if they are or <c>false</c> if they are not. Please
		/// note that the alpha channel is considered by this method, but that the z-axis is ignored.
		/// Only the surface that is visible to the active <see cref="Viewport" /> is considered
		/// when calculating collisions.
		/// </summary>
		/// <param name="mesh">The <see cref="GeoMesh" />, which CANNOT be a solid RGBA=255</param>
		/// <param name="surface">The <see cref="GeoSurface" /></param>
		/// <returns><c>true</c> if the <see cref="GeoMesh" /> and the <see cref="GeoSurface" /> are intersecting, otherwise <c>false</c></returns>
		public static bool isIntersecting(GeoMesh mesh, GeoSurface surface)
		{
			// The mesh goes first in the native call; null for either gives false.
			unsafe
			{
				InterMAPhics.GeoSurface* DSurface = (surface != null) ? surface.getNativeObject() : null;
				InterMAPhics.GeoMesh* DMesh = (mesh != null) ? mesh.getNativeObject() : null;
				if (DMesh != null && DSurface != null)
				{
					return D.isIntersecting(DMesh, DSurface);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoMesh" /> and a <see cref="GeoMarker3D" /> are currently
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Please note that the alpha channel is considered by this method.
		/// </summary>
		/// <param name="mesh">The <see cref="GeoMesh" /></param>
		/// <param name="marker">The <see cref="GeoMarker3D" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="GeoMesh" /> and the <see cref="GeoMarker3D" /> are intersecting, otherwise <c>false</c></returns>
		public static bool isIntersecting(GeoMesh mesh, GeoMarker3D marker)
		{
			// The mesh goes first in the native call; null for either gives false.
			unsafe
			{
				InterMAPhics.GeoMarker3D* DMarker = (marker != null) ? marker.getNativeObject() : null;
				InterMAPhics.GeoMesh* DMesh = (mesh != null) ? mesh.getNativeObject() : null;
				if (DMesh != null && DMarker != null)
				{
					return D.isIntersecting(DMesh, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoMesh" /> and a <see cref="GeoLine3D" /> are currently
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Please note that the alpha channel and line-safety style are considered in this method, as
		/// well as that only the x and y dimensions are considered when calculating collisions. Only the
		/// surface that is visible to the active <see cref="Viewport" /> is considered. Lines Strips are
		/// not supported, if the line has multiple segments then only the first segment will be considered.
		/// </summary>
		/// <param name="mesh">The <see cref="GeoMesh" /></param>
		/// <param name="line">The <see cref="GeoLine3D" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="GeoMesh" /> and the <see cref="GeoLine3D" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoMesh mesh, GeoLine3D line)
		{
			// The mesh goes first in the native call; null for either gives false.
			unsafe
			{
				InterMAPhics.GeoLine3D* DLine = (line != null) ? line.getNativeObject() : null;
				InterMAPhics.GeoMesh* DMesh = (mesh != null) ? mesh.getNativeObject() : null;
				if (DMesh != null && DLine != null)
				{
					return D.isIntersecting(DMesh, DLine);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="GeoMesh" />s are currently intersecting and returns
		/// <c>true</c> if they are or <c>false</c> if not. Please note that the alpha channel
		/// is considered, but that only the x and y spatial dimensions are considered when calculating
		/// collisions.
		/// </summary>
		/// <param name="mesh">The first <see cref="GeoMesh" /></param>
		/// <param name="mesh2">The second <see cref="GeoMesh" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the two <see cref="GeoMesh" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoMesh mesh, GeoMesh mesh2)
		{
			// Null for either mesh gives false.
			unsafe
			{
				InterMAPhics.GeoMesh* DMesh2 = (mesh2 != null) ? mesh2.getNativeObject() : null;
				InterMAPhics.GeoMesh* DMesh1 = (mesh != null) ? mesh.getNativeObject() : null;
				if (DMesh1 != null && DMesh2 != null)
				{
					return D.isIntersecting(DMesh1, DMesh2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="WorldMarker" />s are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, and z dimensions will be considered when looking for collisions.
		/// As of right now this returns false if the alpha channel is <c>0</c> for the second primitive.
		/// </summary>
		/// <param name="worldMarker">The first <see cref="WorldMarker" /></param>
		/// <param name="worldMarker2">The second <see cref="WorldMarker" /></param>
		/// <returns><c>true</c> if the two <see cref="WorldMarker" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldMarker worldMarker, WorldMarker worldMarker2)
		{
			// Null for either marker gives false.
			unsafe
			{
				InterMAPhics.WorldMarker* DMarker2 = (worldMarker2 != null) ? worldMarker2.getNativeObject() : null;
				InterMAPhics.WorldMarker* DMarker1 = (worldMarker != null) ? worldMarker.getNativeObject() : null;
				if (DMarker1 != null && DMarker2 != null)
				{
					return D.isIntersecting(DMarker1, DMarker2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldLine" /> and a <see cref="WorldMarker" /> are currently
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x, y, and z dimensions are considered when looking for collisions. Please
		/// note that the alpha channel and line-safety style are considered. Line Strips are not supported,
		/// if the line has multiples segments then only the first segment will be considered.
		/// </summary>
		/// <param name="worldLine">The <see cref="WorldLine" /></param>
		/// <param name="worldMarker">The <see cref="WorldMarker" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="WorldLine" /> and the <see cref="WorldMarker" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldLine worldLine, WorldMarker worldMarker)
		{
			// The line goes first and the marker second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.WorldMarker* DMarker = (worldMarker != null) ? worldMarker.getNativeObject() : null;
				InterMAPhics.WorldLine* DLine = (worldLine != null) ? worldLine.getNativeObject() : null;
				if (DLine != null && DMarker != null)
				{
					return D.isIntersecting(DLine, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="WorldLine" />s are currently intersecting and returns
		/// <c>true</c> if they are or <c>false</c> if they are not. Please note that the alpha channel
		/// and line-safety style are considered. Line Strips are not supported, if the line has multiples
		/// segments then only the first segment will be considered.
		/// </summary>
		/// <param name="worldLine">The first <see cref="WorldLine" /></param>
		/// <param name="worldLine2">The second <see cref="WorldLine" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the two <see cref="WorldLine" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldLine worldLine, WorldLine worldLine2)
		{
			// Null for either line gives false.
			unsafe
			{
				InterMAPhics.WorldLine* DLine2 = (worldLine2 != null) ? worldLine2.getNativeObject() : null;
				InterMAPhics.WorldLine* DLine1 = (worldLine != null) ? worldLine.getNativeObject() : null;
				if (DLine1 != null && DLine2 != null)
				{
					return D.isIntersecting(DLine1, DLine2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldImage" /> and a <see cref="WorldMarker" /> are currently intersecting 
		/// and returns <c>true</c> if they are or <c>false</c> if they are not. Please note that the alpha
		/// channel is considered, and that only the x, y, and z dimensions are considered when calculating collisions.
		/// </summary>
		/// <param name="worldImage">The <see cref="WorldImage" /></param>
		/// <param name="worldMarker">The <see cref="WorldMarker" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="WorldImage" /> and the <see cref="WorldMarker" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldImage worldImage, WorldMarker worldMarker)
		{
			// The image goes first and the marker second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.WorldMarker* DMarker = (worldMarker != null) ? worldMarker.getNativeObject() : null;
				InterMAPhics.WorldImage* DImage = (worldImage != null) ? worldImage.getNativeObject() : null;
				if (DImage != null && DMarker != null)
				{
					return D.isIntersecting(DImage, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldImage" /> and a <see cref="WorldLine" /> are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Please note that the alpha channel is considered, and that only the x, y, and z dimensions are
		/// considered when calculating collisions. Line-safety style is considered though. Line Strips are
		/// not supported, if the line has multiple segments then only the first segment is considered.
		/// </summary>
		/// <param name="worldImage">The <see cref="WorldImage" /></param>
		/// <param name="worldLine">The <see cref="WorldLine" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="WorldImage" /> and the <see cref="WorldLine" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldImage worldImage, WorldLine worldLine)
		{
			// The image goes first and the line second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.WorldLine* DLine = (worldLine != null) ? worldLine.getNativeObject() : null;
				InterMAPhics.WorldImage* DImage = (worldImage != null) ? worldImage.getNativeObject() : null;
				if (DImage != null && DLine != null)
				{
					return D.isIntersecting(DImage, DLine);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="WorldImage" />s are currently intersecting and returns 
		/// <c>true</c> if they are or <c>false</c> if they are not. Please note that the alpha channel
		/// is considered, and that only the x, y, and z dimensions are considered when calculating collisions.
		/// </summary>
		/// <param name="worldImage">The first <see cref="WorldImage" /></param>
		/// <param name="worldImage2">The second <see cref="WorldImage" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the two <see cref="WorldImage" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldImage worldImage, WorldImage worldImage2)
		{
			// Null for either image gives false.
			unsafe
			{
				InterMAPhics.WorldImage* DImage2 = (worldImage2 != null) ? worldImage2.getNativeObject() : null;
				InterMAPhics.WorldImage* DImage1 = (worldImage != null) ? worldImage.getNativeObject() : null;
				if (DImage1 != null && DImage2 != null)
				{
					return D.isIntersecting(DImage1, DImage2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldArea" /> and a <see cref="WorldMarker" /> are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x and y dimensions are considered when calculating collisions. Please note
		/// that the alpha channel is considered.
		/// </summary>
		/// <param name="worldArea">The <see cref="WorldArea" /></param>
		/// <param name="worldMarker">The <see cref="WorldMarker" />, CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="WorldArea" /> and the <see cref="WorldMarker" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldArea worldArea, WorldMarker worldMarker)
		{
			// The area goes first and the marker second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.WorldMarker* DMarker = (worldMarker != null) ? worldMarker.getNativeObject() : null;
				InterMAPhics.WorldArea* DArea = (worldArea != null) ? worldArea.getNativeObject() : null;
				if (DArea != null && DMarker != null)
				{
					return D.isIntersecting(DArea, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldArea" /> and a <see cref="WorldLine" /> are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x and y dimensions are considered when calculating collisions. Please note
		/// that the alpha channel is considered, as well as the line-safety style. Line strips are not supported,
		/// if the line has multiple segments then only the first will be considered.
		/// </summary>
		/// <param name="worldArea">The <see cref="WorldArea" /></param>
		/// <param name="worldLine">The <see cref="WorldLine" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="WorldArea" /> and the <see cref="WorldLine" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldArea worldArea, WorldLine worldLine)
		{
			// The area goes first and the line second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.WorldLine* DLine = (worldLine != null) ? worldLine.getNativeObject() : null;
				InterMAPhics.WorldArea* DArea = (worldArea != null) ? worldArea.getNativeObject() : null;
				if (DArea != null && DLine != null)
				{
					return D.isIntersecting(DArea, DLine);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="WorldArea" /> and a <see cref="WorldImage" /> are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x and y dimensions are taken into account when looking for collisions. Please
		/// note that the alpha channel is taken into account when checking for collision.
		/// </summary>
		/// <param name="worldArea">The <see cref="WorldArea" /></param>
		/// <param name="worldImage">The <see cref="WorldImage" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="WorldArea" /> and the <see cref="WorldImage" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldArea worldArea, WorldImage worldImage)
		{
			// The area goes first and the image second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.WorldImage* DImage = (worldImage != null) ? worldImage.getNativeObject() : null;
				InterMAPhics.WorldArea* DArea = (worldArea != null) ? worldArea.getNativeObject() : null;
				if (DArea != null && DImage != null)
				{
					return D.isIntersecting(DArea, DImage);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="WorldArea" />s are currently intersecting and returns
		/// <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that only the x and y dimensions are taken into account when locking for collisions. 
		/// Please note that the alpha channel is considered when checking for collision.
		/// </summary>
		/// <param name="worldArea">The first <see cref="WorldArea" /></param>
		/// <param name="worldArea2">The second <see cref="WorldArea" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the two <see cref="WorldArea" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(WorldArea worldArea, WorldArea worldArea2)
		{
			// Null for either area gives false.
			unsafe
			{
				InterMAPhics.WorldArea* DArea2 = (worldArea2 != null) ? worldArea2.getNativeObject() : null;
				InterMAPhics.WorldArea* DArea1 = (worldArea != null) ? worldArea.getNativeObject() : null;
				if (DArea1 != null && DArea2 != null)
				{
					return D.isIntersecting(DArea1, DArea2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="GeoMarker" />s are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. As of right now this returns false if the alpha channel is <c>0</c>
		/// for either of the primitives.
		/// </summary>
		/// <param name="geoMarker">The first <see cref="GeoMarker" /></param>
		/// <param name="geoMarker2">The second <see cref="GeoMarker" /></param>
		/// <returns><c>true</c> if the two <see cref="GeoMarker" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoMarker geoMarker, GeoMarker geoMarker2)
		{
			// Null for either marker gives false.
			unsafe
			{
				InterMAPhics.GeoMarker* DMarker2 = (geoMarker2 != null) ? geoMarker2.getNativeObject() : null;
				InterMAPhics.GeoMarker* DMarker1 = (geoMarker != null) ? geoMarker.getNativeObject() : null;
				if (DMarker1 != null && DMarker2 != null)
				{
					return D.isIntersecting(DMarker1, DMarker2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoLine" /> and a <see cref="GeoMarker" /> are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y 
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. Please note that the alpha channel is considered, as well as the line-safety
		/// style. Line strips are not supported, if the line has multiple segments then only the first segment is considered.
		/// </summary>
		/// <param name="geoLine">The <see cref="GeoLine" /></param>
		/// <param name="geoMarker">The <see cref="GeoMarker" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="GeoLine" /> and the <see cref="GeoMarker" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoLine geoLine, GeoMarker geoMarker)
		{
			// The line goes first and the marker second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.GeoMarker* DMarker = (geoMarker != null) ? geoMarker.getNativeObject() : null;
				InterMAPhics.GeoLine* DLine = (geoLine != null) ? geoLine.getNativeObject() : null;
				if (DLine != null && DMarker != null)
				{
					return D.isIntersecting(DLine, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="GeoLine" />s are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. Please note that the alpha channel is considered, as well as the line-safety
		/// style. Line strips are not supported, if the line has multiple segments then only the first segment is considered.
		/// </summary>
		/// <param name="geoLine">The first <see cref="GeoLine" /></param>
		/// <param name="geoLine2">The second <see cref="GeoLine" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the two <see cref="GeoLine" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoLine geoLine, GeoLine geoLine2)
		{
			// Null for either line gives false.
			unsafe
			{
				InterMAPhics.GeoLine* DLine2 = (geoLine2 != null) ? geoLine2.getNativeObject() : null;
				InterMAPhics.GeoLine* DLine1 = (geoLine != null) ? geoLine.getNativeObject() : null;
				if (DLine1 != null && DLine2 != null)
				{
					return D.isIntersecting(DLine1, DLine2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoImage" /> and a <see cref="GeoMarker" /> are currently intersecting
		/// and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. However, the alpha channel from the <see cref="GeoImage" /> is considered, so
		/// partial transparencies in the image will make the collision test less accurate.
		/// </summary>
		/// <param name="geoImage">The <see cref="GeoImage" />, which CANNOT be a solid RGBA=255</param>
		/// <param name="geoMarker">The <see cref="GeoMarker" /></param>
		/// <returns><c>true</c> if the <see cref="GeoImage" /> and the <see cref="GeoMarker" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoImage geoImage, GeoMarker geoMarker)
		{
			// The image goes first and the marker second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.GeoMarker* DMarker = (geoMarker != null) ? geoMarker.getNativeObject() : null;
				InterMAPhics.GeoImage* DImage = (geoImage != null) ? geoImage.getNativeObject() : null;
				if (DImage != null && DMarker != null)
				{
					return D.isIntersecting(DImage, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoImage" /> and a <see cref="GeoLine" /> are currently 
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. However, the alpha channel from the <see cref="GeoImage" /> is considered, so
		/// partial transparencies in the image will make the collision test less accurate.
		/// </summary>
		/// <param name="geoImage">The <see cref="GeoImage" />, which CANNOT be a solid RGBA=255</param>
		/// <param name="geoLine">The <see cref="GeoLine" /></param>
		/// <returns><c>true</c> if the <see cref="GeoImage" /> and the <see cref="GeoLine" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoImage geoImage, GeoLine geoLine)
		{
			// The image goes first and the line second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.GeoLine* DLine = (geoLine != null) ? geoLine.getNativeObject() : null;
				InterMAPhics.GeoImage* DImage = (geoImage != null) ? geoImage.getNativeObject() : null;
				if (DImage != null && DLine != null)
				{
					return D.isIntersecting(DImage, DLine);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="GeoImage" />s are currently intersecting and returns
		/// <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. However, the alpha channel from the <see cref="GeoImage" />s is considered, so
		/// partial transparencies in the image will make the collision test less accurate.
		/// </summary>
		/// <param name="geoImage">The first <see cref="GeoImage" /></param>
		/// <param name="geoImage2">The second <see cref="GeoImage" />, which CANNOT be a solid RGBA=255</param>		
		/// <returns><c>true</c> if the two <see cref="GeoImage" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoImage geoImage, GeoImage geoImage2)
		{
			// Null for either image gives false.
			unsafe
			{
				InterMAPhics.GeoImage* DImage2 = (geoImage2 != null) ? geoImage2.getNativeObject() : null;
				InterMAPhics.GeoImage* DImage1 = (geoImage != null) ? geoImage.getNativeObject() : null;
				if (DImage1 != null && DImage2 != null)
				{
					return D.isIntersecting(DImage1, DImage2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoArea" /> and a <see cref="GeoMarker" /> are currently 
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. The alpha channel from the <see cref="GeoMarker" /> is considered, so
		/// partial transparencies in the image will make the collision test less accurate.
		/// </summary>
		/// <param name="geoArea">The <see cref="GeoArea" /></param>
		/// <param name="geoMarker">The <see cref="GeoMarker" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="GeoArea" /> and the <see cref="GeoMarker" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoArea geoArea, GeoMarker geoMarker)
		{
			// The area goes first and the marker second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.GeoMarker* DMarker = (geoMarker != null) ? geoMarker.getNativeObject() : null;
				InterMAPhics.GeoArea* DArea = (geoArea != null) ? geoArea.getNativeObject() : null;
				if (DArea != null && DMarker != null)
				{
					return D.isIntersecting(DArea, DMarker);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoArea" /> and a <see cref="GeoLine" /> are currently 
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. Please note that the alpha channel is considered, as well
		/// as the line-safety style. <c>CenterStyle</c> is ignored when calculating collisions. 
		/// Line strips are not supported, if the line has multiple segment then only the first segment will be considered.
		/// </summary>
		/// <param name="geoArea">The <see cref="GeoArea" /></param>
		/// <param name="geoLine">The <see cref="GeoLine" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="GeoArea" /> and the <see cref="GeoLine" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoArea geoArea, GeoLine geoLine)
		{
			// The area goes first and the line second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.GeoLine* DLine = (geoLine != null) ? geoLine.getNativeObject() : null;
				InterMAPhics.GeoArea* DArea = (geoArea != null) ? geoArea.getNativeObject() : null;
				if (DArea != null && DLine != null)
				{
					return D.isIntersecting(DArea, DLine);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether a <see cref="GeoArea" /> and a <see cref="GeoImage" /> are currently 
		/// intersecting and returns <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. However, the alpha channel from the <see cref="GeoImage" /> is considered, so
		/// partial transparencies in the image will make the collision test less accurate.
		/// </summary>
		/// <param name="geoArea">The <see cref="GeoArea" /></param>
		/// <param name="geoImage">The <see cref="GeoImage" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the <see cref="GeoArea" /> and the <see cref="GeoImage" /> are intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoArea geoArea, GeoImage geoImage)
		{
			// The area goes first and the image second in the native call; null for either gives
			// false.
			unsafe
			{
				InterMAPhics.GeoImage* DImage = (geoImage != null) ? geoImage.getNativeObject() : null;
				InterMAPhics.GeoArea* DArea = (geoArea != null) ? geoArea.getNativeObject() : null;
				if (DArea != null && DImage != null)
				{
					return D.isIntersecting(DArea, DImage);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Determines whether two <see cref="GeoArea" />s are currently intersecting and returns
		/// <c>true</c> if they are or <c>false</c> if they are not.
		/// Note that this function performs a collision test on what the user can see through the active
		/// <see cref="Viewport" />, to ensure that collisions can be calculated orthogonally, only the x and y
		/// dimensions are taken into account when locking for collisions, so the z dimension can be
		/// safely ignored by the user. However, the alpha channel from the <see cref="GeoImage" /> is considered, so
		/// partial transparencies in the image will make the collision test less accurate.
		/// </summary>
		/// <param name="geoArea">The first <see cref="GeoArea" /></param>
		/// <param name="geoArea2">The second <see cref="GeoArea" />, which CANNOT be a solid RGBA=255</param>
		/// <returns><c>true</c> if the two <see cref="GeoArea" />s are currently intersecting, otherwise false</returns>
		public static bool isIntersecting(GeoArea geoArea, GeoArea geoArea2)
		{
			// Null for either area gives false.
			unsafe
			{
				InterMAPhics.GeoArea* DArea2 = (geoArea2 != null) ? geoArea2.getNativeObject() : null;
				InterMAPhics.GeoArea* DArea1 = (geoArea != null) ? geoArea.getNativeObject() : null;
				// The result starts as false and stays false unless both native pointers exist,
				// which matches the else branches used by the other overloads.
				bool toReturn = false;
				if (DArea1 != null && DArea2 != null)
				{
					toReturn= D.isIntersecting(DArea1, DArea2);
				}
				return toReturn;
			}
		}

		#endregion
	}
}
