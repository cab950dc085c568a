/*
 * Declares opaque value types whose only content is a fixed byte size set by StructLayout. Managed
 * code can allocate these native records and point to them without seeing their fields.
 * MapSourceInfo nests MapUpdate, WS_Source_Attribute and AuthorityInfo, and AuthorityInfo nests
 * two authority-data blocks. Only WS_Source_Attribute has behaviour: a copy that hands both
 * pointers to a native assignment routine.
 */
namespace InterMAPhics
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 24)]
	[System.Runtime.CompilerServices.NativeCppClass]
	internal struct MapSourceInfo
	{
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 40)]
		[System.CLSCompliant(false)]
		[System.Runtime.CompilerServices.UnsafeValueType]
		[System.Runtime.CompilerServices.NativeCppClass]
		public struct MapUpdate
		{
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 40)]
		[System.CLSCompliant(false)]
		[System.Runtime.CompilerServices.UnsafeValueType]
		[System.Runtime.CompilerServices.NativeCppClass]
		public struct WS_Source_Attribute
		{
			/// <summary>
			/// Copies one record into another through the native assignment. A null target makes
			/// the call do nothing, while source is passed on as given.
			/// </summary>
			public static unsafe void CopyFrom(MapSourceInfo.WS_Source_Attribute* target, MapSourceInfo.WS_Source_Attribute* source)
			{
				if (target != null)
				{
					InterMAPhics.NativeMethods.WS_Source_Attribute_operator_Assign(target, source);
				}
			}
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 488)]
		[System.CLSCompliant(false)]
		[System.Runtime.CompilerServices.UnsafeValueType]
		[System.Runtime.CompilerServices.NativeCppClass]
		public struct AuthorityInfo
		{
			[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 192)]
			[System.CLSCompliant(false)]
			[System.Runtime.CompilerServices.UnsafeValueType]
			[System.Runtime.CompilerServices.NativeCppClass]
			public struct HTTPS_AuthorityData
			{
			}


			[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 264)]
			[System.CLSCompliant(false)]
			[System.Runtime.CompilerServices.UnsafeValueType]
			[System.Runtime.CompilerServices.NativeCppClass]
			public struct S63_AuthorityData
			{
			}
		}
	}
}
