/*
 * Base wrapper for native symbol sets. getType asks the native object for its kind and maps it
 * onto the managed enum. getNativeObject casts the inherited pointer for derived wrappers and for
 * SymbolService.
 */
using System;

namespace SolviZa 
{
    public class SymbolSet : BaseObject
    {
        public enum SymbolSetType : int
        {
            Invalid = 0,
            Graphic
        }
        public SymbolSetType getType() 
        { 
            SymbolSetType type = SymbolSetType.Invalid;
            
            unsafe
            {
                InterMAPhics.SymbolSet.SymbolSetType setType = NativeMethods.cli_SymbolSet_GetType(
                                 getNativeObject());
                switch (setType)
                {
                   case InterMAPhics.SymbolSet.SymbolSetType.Invalid:
                     type = SymbolSetType.Invalid;
                     break;
                   case InterMAPhics.SymbolSet.SymbolSetType.Graphic:
                     type = SymbolSetType.Graphic;
                     break;
                  // Any native value outside the two known members maps to Invalid.
                  default:
                    type = SymbolSetType.Invalid;
                    break;
                     
                }
            }
            GC.KeepAlive(this);
            return type;
        }

        /// <summary>
        /// Protected and empty: only derived types can construct it, and no native object is
        /// created here.
        /// </summary>
        protected SymbolSet()
        {

        }
        unsafe internal InterMAPhics.SymbolSet* getNativeObject()
        {
            return (InterMAPhics.SymbolSet*)base.getNativeObject();
        }

    
    };

 
}
