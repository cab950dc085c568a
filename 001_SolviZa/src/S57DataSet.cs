/*
 * Exposes settings and file listings of a native S-57 data set. Unlike the other wrappers, each
 * native getter here first checks for a missing native object and then returns 0. The
 * MaximumMissingUpdateFiles setter does nothing in that case. The overloads without a navigational
 * purpose pass 0, and both list forms of getS57FileInformationList fill their list through
 * copyS57FileInformationList.
 */
using System;
using System.Collections.Generic;
using InterMAPhics;

namespace SolviZa
{
    public partial class S57DataSet: BaseObject
    {
        public enum ProcessCode
        {
            emptyCode,
            queryAvailableFeatureNames,
            notCheckFileAccessibility
        }

        public virtual bool setFileName(string fileName)
        {
            return setFileName(fileName, 0);
        }

        public uint MaximumCacheSize
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57DataSet* pNative = (InterMAPhics.S57DataSet*)this.getNativeObject();

                    // A 0 result therefore cannot tell a missing native object apart from a real
                    // cache size of 0; the other guarded getters below share this.
                    if (pNative == null)
                    {
                        return 0;
                    }
                    else
                    {
                        uint value = pNative->get_maximum_cache_size();
                        GC.KeepAlive(this);
                        return value;
                    }
                }
            }
        }
        public uint getNumberS57Files(int navigationalPurposeID)
        {
            unsafe
            {
                InterMAPhics.S57DataSet* pNative = (InterMAPhics.S57DataSet*)this.getNativeObject();

                if (pNative == null)
                {
                    return 0;
                }
                else
                {
                    uint value = pNative->get_number_S57_files(navigationalPurposeID);
                    GC.KeepAlive(this);
                    return value;
                }
            }
        }

        public virtual int getS57FileInformationList(List<S57FileInformation> s57FileInfoList, MapExtent areaOfInterest, int navigationalPurposeID)
        {
            // A null list returns 0 without touching the native side. A non-null list receives the
            // copied entries, and the copy's return value is passed through unchanged.
            if (s57FileInfoList == null)
                return 0;
            return copyS57FileInformationList(s57FileInfoList, areaOfInterest, navigationalPurposeID);
        }

        public virtual List<S57FileInformation> getS57FileInformationList(MapExtent areaOfInterest, int navigationalPurposeID)
        {
            // A fresh list is filled and returned while the copy's return value is discarded, so
            // callers that need that value use the overload above.
            List<S57FileInformation> result = new List<S57FileInformation>();
            copyS57FileInformationList(result, areaOfInterest, navigationalPurposeID);
            return result;
        }
        public virtual List<S57FileInformation> getS57FileInformationList(MapExtent areaOfInterest)
        {
            return getS57FileInformationList(areaOfInterest, 0);
        }
        public virtual int deleteCopyOfFeatureSourceList(List<S57FeatureSource> featureList)
        {
            return deleteCopyOfFeatureSourceList(featureList, false);
        }

        public int MaximumMissingUpdateFiles
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57DataSet* pNative = (InterMAPhics.S57DataSet*)this.getNativeObject();

                    if (pNative == null)
                    {
                        return 0;
                    }
                    else
                    {
                        int value = pNative->get_maximum_missing_update_files();
                        GC.KeepAlive(this);
                        return value;
                    }
                }
            }

            set
            {
                unsafe
                {
                    InterMAPhics.S57DataSet* pNative = (InterMAPhics.S57DataSet*)this.getNativeObject();

                    // With no native object the assigned value is dropped, and the getter keeps
                    // returning 0.
                    if (pNative != null)
                    {
                        pNative->set_maximum_missing_update_files(value);
                        GC.KeepAlive(this);
                    }
                }
            }
        }
    }
}
