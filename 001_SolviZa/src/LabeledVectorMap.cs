/*
 * Wraps a native labeled vector map and adds label display, label symbol, label symbol size and
 * label spacing controls on top of VectorMap. Each accessor gets the native pointer, makes one
 * CInvokes call, and converts between managed and native values. The interval enum is translated
 * case by case rather than by cast. The label symbol is the only value also kept on the managed
 * side, in _symbol.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class LabeledVectorMap : VectorMap
    {
        /// <summary>
        /// Managed copy of the native interval levels; a native value outside these three reads
        /// back as LEVEL_LOW.
        /// </summary>
        public enum LabelIntervalLevel
        {
            LEVEL_LOW = 0,
            LEVEL_MEDIUM = 1,
            LEVEL_HIGH = 2
        }

        /// <summary>
        /// Holds the last Symbol assigned or read, so an assigned wrapper stays reachable from this
        /// map after its pointer has been handed to native code.
        /// </summary>
        Symbol _symbol;
        public unsafe bool DisplayLabelEnabled
        {
            // U1 marshals the bool as a single byte, both here and in the setter.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                InterMAPhics.LabeledVectorMap* pMyObject = ((InterMAPhics.LabeledVectorMap*)getNativeObject());
                bool val = CInvokes.ear(pMyObject);
                GC.KeepAlive(this);
                return val;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                InterMAPhics.LabeledVectorMap* pMyObject = ((InterMAPhics.LabeledVectorMap*)getNativeObject());
                CInvokes.ean(pMyObject, value);
                GC.KeepAlive(this);
            }
        }

        public unsafe Symbol LabelSymbol
        {
            set
            {
                // A null value is ignored: the native label symbol is left as it was and no
                // exception is thrown.
                if (value != null)
                {
                    _symbol = value;
                    InterMAPhics.Symbol* pySymbol = value.getNativeObject();
                    InterMAPhics.LabeledVectorMap* pMyObject = ((InterMAPhics.LabeledVectorMap*)getNativeObject());
                    CInvokes.eao(pMyObject, pySymbol);
                }
                GC.KeepAlive(this);
            }
            get
            {
                // Reading wraps the native pointer again through Symbol.getSymbol and replaces
                // whatever _symbol held, including an instance that was assigned; a null native
                // pointer gives null.
                InterMAPhics.Symbol* pSymbol = CInvokes.eat(((InterMAPhics.LabeledVectorMap*)getNativeObject()));
                if (pSymbol != null)
                    _symbol = Symbol.getSymbol(pSymbol);
                else
                    _symbol = null;
                return _symbol;
            }
        }
        public unsafe uint LabelSymbolSize
        {
            get
            {
                InterMAPhics.LabeledVectorMap* pMyObject = ((InterMAPhics.LabeledVectorMap*)getNativeObject());
                int returnvalue = CInvokes.eau(pMyObject);
                // A native -1 is reported as 0, so a caller cannot tell it apart from a real size
                // of 0; any other value is cast, so 12 returns 12u.
                if (returnvalue == -1)
                {
                    GC.KeepAlive(this);
                    return 0;
                }
                else
                    return (uint)(returnvalue);
            }
            set
            {
                // Unlike the getter, the setter treats the native object as a VectorMap. A uint
                // above int.MaxValue turns negative in the int cast: 4294967295 becomes -1, which
                // the getter then reports as 0.
                InterMAPhics.VectorMap* pMyObject = ((InterMAPhics.VectorMap*)getNativeObject());
                CInvokes.eal(pMyObject, (int)value);
                GC.KeepAlive(this);
            }
        }

        public unsafe LabelIntervalLevel LabelInterval
        {
            get
            {
                InterMAPhics.LabeledVectorMap* pMyObject = ((InterMAPhics.LabeledVectorMap*)getNativeObject());
                // Starts at LEVEL_LOW, so an unmatched native value reads back as the lowest
                // level.
                LabelIntervalLevel val = LabelIntervalLevel.LEVEL_LOW;
                switch (CInvokes.eas(pMyObject))
                {
                    case InterMAPhics.LabeledVectorMap.LabelIntervalLevel.LEVEL_LOW:
                        val = LabelIntervalLevel.LEVEL_LOW;
                        break;
                    case InterMAPhics.LabeledVectorMap.LabelIntervalLevel.LEVEL_MEDIUM:
                        val = LabelIntervalLevel.LEVEL_MEDIUM;
                        break;
                    case InterMAPhics.LabeledVectorMap.LabelIntervalLevel.LEVEL_HIGH:
                        val = LabelIntervalLevel.LEVEL_HIGH;
                        break;
                }
                GC.KeepAlive(this);
                return val;
            }
            set
            {
                InterMAPhics.LabeledVectorMap* pMyObject = ((InterMAPhics.LabeledVectorMap*)getNativeObject());

                // A value outside the three named levels, such as (LabelIntervalLevel)7, matches
                // no case and sends LEVEL_LOW.
                InterMAPhics.LabeledVectorMap.LabelIntervalLevel result = InterMAPhics.LabeledVectorMap.LabelIntervalLevel.LEVEL_LOW;
                switch (value)
                {
                    case LabelIntervalLevel.LEVEL_LOW:
                        result = InterMAPhics.LabeledVectorMap.LabelIntervalLevel.LEVEL_LOW;
                        break;
                    case LabelIntervalLevel.LEVEL_MEDIUM:
                        result = InterMAPhics.LabeledVectorMap.LabelIntervalLevel.LEVEL_MEDIUM;
                        break;
                    case LabelIntervalLevel.LEVEL_HIGH:
                        result = InterMAPhics.LabeledVectorMap.LabelIntervalLevel.LEVEL_HIGH;
                        break;
                }
                CInvokes.eap(pMyObject, result);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Hides the base accessor and returns the labeled-map pointer type; the cast is not
        /// checked.
        /// </summary>
        public new unsafe InterMAPhics.LabeledVectorMap* getNativeObject()
        {
            return (InterMAPhics.LabeledVectorMap*)base.getNativeObject();
        }
    }
}
