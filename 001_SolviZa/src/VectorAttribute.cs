using System;
using System.Collections.Generic;

namespace SolviZa
{
    /// <summary>
    ///   This class provides access to the metadata of a vector attribute: its name,
    ///   description, number of values and the lists of its values and value descriptions.
    /// </summary>
    public class VectorAttribute : BaseObject
    {
        /// <summary>
        ///   Constructor for internal use only.
        /// </summary>
        /// <param name="nativeVectorAttribute">
        ///   The internal vector attribute object that provides origin of this class instance.
        /// </param>
        internal unsafe VectorAttribute(InterMAPhics.VectorAttribute* nativeVectorAttribute)
        {
            // If setNativeObject throws, the wrapper is disposed before the exception escapes the
            // constructor.
            Boolean bObjectSet = false;
            try
            {
                setNativeObject((InterMAPhics.Object*)nativeVectorAttribute);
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
        ///   Gets the name of the attribute.
        /// </summary>
        public unsafe string AttributeName
        {
            get
            {
                string attributeName_returnValue = new string(Module1.eud(getNativeObject()));
                GC.KeepAlive(this);
                return attributeName_returnValue;
            }
        }

        /// <summary>
        ///   Gets the description of the attribute.
        /// </summary>
        public unsafe string AttributeDescription
        {
            get
            {
                string attributeDescription_returnValue = new string(Module1.eue(getNativeObject()));
                GC.KeepAlive(this);
                return attributeDescription_returnValue;
            }
        }

        /// <summary>
        ///   Gets the number of values of the attribute.
        /// </summary>
        public unsafe int NumberOfValues
        {
            get
            {
                // The count comes straight from the native object, so it need not match the length
                // of either value list.
                int numberOfValues_returnValue = Module1.euf(getNativeObject());
                GC.KeepAlive(this);
                return numberOfValues_returnValue;
            }
        }

        /// <summary>
        ///   Gets the list of the attribute values.
        /// </summary>
        public unsafe List<string> getListOfAttributeValues()
        {
            // The native value set is converted into a new managed list.
            List<string> valueSet_returnValue = Module1.ctg(Module1.eug(getNativeObject()));
            GC.KeepAlive(this);
            return valueSet_returnValue;
        }

        /// <summary>
        ///   Gets the list of descriptions of the attribute values.
        /// </summary>
        public unsafe List<string> getListOfValueDescriptions()
        {
            List<string> descriptionList_returnValue = Module1.ctg(Module1.euh(getNativeObject()));
            GC.KeepAlive(this);
            return descriptionList_returnValue;
        }

        public unsafe InterMAPhics.VectorAttribute* getNativeObject()
        {
            return (InterMAPhics.VectorAttribute*)base.getNativeObject();
        }

        protected override void cleanUp()
        {
        }
    }
}
