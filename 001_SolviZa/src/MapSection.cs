using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /// <summary>
    ///   This class provides access to VPF map section metadata attributes.
    ///   A map section is a minimum volume of data in VPF databases. This data can
    ///   be encapsulated into a tar-able and compressable file therefore it is also the
    ///   minimum amount of data that can be copied from the source medium to the destination media.
    ///   Map section is identified by map name (equivalent of coverage name in VPF naming conventions).
    /// </summary>
    public class MapSection : BaseObject
    {
        /// <summary>
        ///   Constructor for internal use only.
        /// </summary>
        /// <param name="mapSection">
        ///   The internal VPF map section object that provides origin of this class instance.
        /// </param>
        internal unsafe MapSection(InterMAPhics.MapSection* mapSection)
        {
            // If setNativeObject throws, the finally block disposes the part-built wrapper before
            // the exception reaches the caller.
            Boolean bObjectSet = false;
            try
            {
                setNativeObject((InterMAPhics.Object*)mapSection);
                bObjectSet = true;

            }
            finally
            {
                if (!bObjectSet)
                {
                    Dispose(true);
                }
            }
        }

        /// <summary>
        ///   Gets producer attribute of the VPF map section.
        /// </summary>
        public unsafe string Producer
        {
            get
            {
                // The native string is copied into a managed string. KeepAlive stops this wrapper
                // being finalized while the native call is still running.
                string producer_returnValue = new string(Module1.eno(getNativeObject()));
                GC.KeepAlive(this);
                return producer_returnValue;
            }
        }

        /// <summary>
        ///   Gets version attribute of the VPF map section.
        /// </summary>
        public unsafe string Version
        {
            get
            {
                string version_returnValue = new string(Module1.enp(getNativeObject()));
                GC.KeepAlive(this);
                return version_returnValue;
            }
        }

        /// <summary>
        ///   Gets medium volume name attribute of the VPF map section.
        /// </summary>
        public unsafe string VolumeName
        {
            get
            {
                string volumeName_returnValue = new string(Module1.enq(getNativeObject()));
                GC.KeepAlive(this);
                return volumeName_returnValue;
            }
        }

        /// <summary>
        ///   Gets medium file system name attribute of the VPF map section.
        /// </summary>
        public unsafe string FileSystemName
        {
            get
            {
                string fileSystemName_returnValue = new string(Module1.enr(getNativeObject()));
                GC.KeepAlive(this);
                return fileSystemName_returnValue;
            }
        }

        /// <summary>
        ///   Gets medium volume serial number attribute of the VPF map section.
        /// </summary>
        public unsafe string VolumeSerialNumber
        {
            get
            {
                string volumeSerialNumberreturnValue = new string(Module1.ens(getNativeObject()));
                GC.KeepAlive(this);
                return volumeSerialNumberreturnValue;
            }
        }

        /// <summary>
        ///   Gets creation date attribute of the VPF map section, that denotes
        ///   date and time in epoch format.
        /// </summary>
        public unsafe Int64 CreatedDate
        {
            get
            {
                // The value is passed through unconverted as an epoch count.
                Int64 createdDate_returnValue = Module1.ent(getNativeObject());
                GC.KeepAlive(this);
                return createdDate_returnValue;
            }
        }

        /// <summary>
        ///   Gets last upadte date attribute of the VPF map section, that denotes
        ///   last file update date and time in epoch format.
        /// </summary>
        public unsafe Int64 ModifiedDate
        {
            get
            {
                Int64 modifiedDate_returnValue = Module1.enu(getNativeObject());
                GC.KeepAlive(this);
                return modifiedDate_returnValue;
            }
        }

        /// <summary>
        ///   Gets last updated by attribute of the VPF map section, that denotes
        ///   last file user name if applicable to the platform.
        /// </summary>
        public unsafe string ModifiedBy
        {
            get
            {
                string ModifiedBy_returnValue = new string(Module1.env(getNativeObject()));
                GC.KeepAlive(this);
                return ModifiedBy_returnValue;
            }
        }

        /// <summary>
        ///   Comparison routine (for <c>==</c> operator).
        /// </summary>
        /// <param name="first">
        ///   Left object to compare.
        /// </param>
        /// <param name="second">
        ///   Right object to compare.
        /// </param>
        /// <returns>
        ///   Boolean result.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool operator ==(MapSection first, MapSection second)
        {
            if (first is null)
            {
                return second is null;
            }
            else
            {
                if (second is not null)
                {
                    // Two wrappers are equal only when they refer to the same native object; their
                    // attribute values are not compared.
                    return first.getNativeObject() == second.getNativeObject() ? true : false;
                }
                return false;
            }
        }

        /// <summary>
        ///   Comparison routine (for <c>!=</c> operator).
        /// </summary>
        /// <param name="first">
        ///   Left object to compare.
        /// </param>
        /// <param name="second">
        ///   Right object to compare.
        /// </param>
        /// <returns>
        ///   Boolean result.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool operator !=(MapSection first, MapSection second)
        {
            return !(first == second);
        }

        public unsafe InterMAPhics.MapSection* getNativeObject()
        {
            return (InterMAPhics.MapSection*)base.getNativeObject();
        }

        /// <summary>
        /// Nothing to clean up here; the native object is owned by the base class.
        /// </summary>
        protected override void cleanUp()
        {
        }
    }
}
