/*
 * Wraps a native filter expression and its text, boolean and numeric node subclasses, turning each
 * native kind, identifier and type enum into the matching managed enum. Each subclass hides
 * getNativeObject with a version that casts the shared stored pointer to its own native node type,
 * and its readers call through that pointer. Native values that no switch case names fall to a
 * default member instead of throwing. The static toString renders any expression to a managed
 * string, or to null when there is nothing to render.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace SolviZa
{
	public class Expression : BaseObject
	{
		/// <summary>
		/// Creates the wrapper without a native object; setNativeObject has not been called yet.
		/// </summary>
		internal Expression()
		{
		}

		/// <summary>
		/// The native pointer is stored as given through setNativeObject, with no disposal path if
		/// storing it fails.
		/// </summary>
		internal unsafe Expression(InterMAPhics.Expression* nativeExpression)
		{
			setNativeObject(nativeExpression);
		}

		public class Text : Expression
		{
			public enum Kind
			{
				Constant,
				Attrib,
				Id
			}

			/// Return Type: IL_SDK::Expressions::Text::Kind
			public new unsafe Text.Kind getKind()
			{
				InterMAPhics.Expression.Text.Kind nativeRetVal = this.getNativeObject()->getKind();
				Kind retVal;
				// Constant is the fallback, so a native Constant and any native value not named
				// here both read as Kind.Constant; a native Id, for example, maps to Kind.Id.
				switch (nativeRetVal)
				{
					case InterMAPhics.Expression.Text.Kind.Attrib:
						retVal = Kind.Attrib;
						break;

					case InterMAPhics.Expression.Text.Kind.Id:
						retVal = Kind.Id;
						break;

					default:
						retVal = Kind.Constant;
						break;
				}
				return retVal;
			}
        
			/// Return Type: wchar_t*
			public unsafe string getConstantString()
			{
				// The native string is copied into a managed string first, and GC.KeepAlive then
				// keeps this wrapper reachable until the native call and the copy are finished.
				string retVal = new string(this.getNativeObject()->getConstantString());
				GC.KeepAlive(this);
				return retVal;
			}
        
			/// Return Type: wchar_t*
			public unsafe string getAttribName()
			{
				string retVal = new string(this.getNativeObject()->getAttribName());
				GC.KeepAlive(this);
				return retVal;
			}
        
			/// Return Type: IL_SDK::Expressions::Text::Identifier
			public unsafe TextIdentifier getIdentifier()
			{
				// TextIdentifier has only Title, so the native result is not inspected and Title
				// is returned.
				this.getNativeObject()->getIdentifier();
				return TextIdentifier.Title;
			}

			/// <summary>
			/// Casting to BaseObject reaches the hidden base getNativeObject; calling it on this
			/// would recurse into this same method.
			/// </summary>
			internal new unsafe InterMAPhics.Expression.Text* getNativeObject()
			{
				return (InterMAPhics.Expression.Text*)((BaseObject)this).getNativeObject();
			}
		}
    
		public class Boolean : Expression
		{
			public enum Kind
			{
				And,
				Or,
				Not
			}
        

			/// Return Type: IL_SDK::Expressions::Boolean::Kind
			public new unsafe Boolean.Kind getKind()
			{
				InterMAPhics.Expression.Boolean.Kind nativeRetVal = this.getNativeObject()->getKind();
				Kind retVal;
				// And is the fallback, so a native And and any unmatched native value both read as
				// Kind.And.
				switch (nativeRetVal)
				{
					case InterMAPhics.Expression.Boolean.Kind.Or:
						retVal = Kind.Or;
						break;

					case InterMAPhics.Expression.Boolean.Kind.Not:
						retVal = Kind.Not;
						break;

					default:
						retVal = Kind.And;
						break;
				}
				return retVal;
			}
			internal new unsafe InterMAPhics.Expression.Boolean* getNativeObject()
			{
				return (InterMAPhics.Expression.Boolean*)((BaseObject)this).getNativeObject();
			}
		}
    
		public class Numeric : Expression
		{
			public enum Kind
			{
				Constant,
				Attrib,
				Id,
				Add,
				Sub,
				Mul,
				Div,
				IntDiv,
				Mod
			}
        
        
			/// Return Type: IL_SDK::Expressions::Numeric::Kind
			public new unsafe Numeric.Kind getKind()
			{
				InterMAPhics.Expression.Numeric.Kind nativeRetVal = this.getNativeObject()->getKind();
            
				Kind retVal;
				// Each arithmetic kind maps one-to-one; a native Constant or any unmatched value
				// yields Kind.Constant, as in the text node.
				switch (nativeRetVal)
				{
					case InterMAPhics.Expression.Numeric.Kind.Attrib:
						retVal = Kind.Attrib;
						break;

					case InterMAPhics.Expression.Numeric.Kind.Id:
						retVal = Kind.Id;
						break;

					case InterMAPhics.Expression.Numeric.Kind.Add:
						retVal = Kind.Add;
						break;

					case InterMAPhics.Expression.Numeric.Kind.Sub:
						retVal = Kind.Sub;
						break;

					case InterMAPhics.Expression.Numeric.Kind.Mul:
						retVal = Kind.Mul;
						break;

					case InterMAPhics.Expression.Numeric.Kind.Div:
						retVal = Kind.Div;
						break;

					case InterMAPhics.Expression.Numeric.Kind.IntDiv:
						retVal = Kind.IntDiv;
						break;

					case InterMAPhics.Expression.Numeric.Kind.Mod:
						retVal = Kind.Mod;
						break;

					default:
						retVal = Kind.Constant;
						break;
				}
				return retVal;
			}

            /// Return Type: int
            public unsafe int getConstantInt()
            {
	            // Reads the native constant as an int; getConstantDouble below reads it as a
	            // double, and GC.KeepAlive holds the wrapper until the read is done.
	            System.Int32 retVal = this.getNativeObject()->getConstantInt();
	            GC.KeepAlive(this);
	            return retVal;
            }

            /// Return Type: double
			public unsafe double getConstantDouble()
			{
				System.Double retVal = this.getNativeObject()->getConstantDouble();
				GC.KeepAlive(this);
				return retVal;
			}
        
			/// Return Type: wchar_t*
			public unsafe string getAttribName()
			{
				string retVal = new string(this.getNativeObject()->getAttribName());
				GC.KeepAlive(this);
				return retVal;
			}
        
			/// Return Type: IL_SDK::Expressions::Numeric::Identifier
			public unsafe NumericIdentifier getIdentifier()
			{
				NumericIdentifier retVal;
				// Range is both the first NumericIdentifier member and the fallback, so a native
				// Range and any unknown native identifier both map to NumericIdentifier.Range.
				switch (this.getNativeObject()->getIdentifier())
				{
					case InterMAPhics.Expression.NumericIdentifier.SourceType:
						retVal = NumericIdentifier.SourceType;
						break;

					case InterMAPhics.Expression.NumericIdentifier.DataType:
						retVal = NumericIdentifier.DataType;
						break;

					case InterMAPhics.Expression.NumericIdentifier.Scale:
						retVal = NumericIdentifier.Scale;
						break;

					case InterMAPhics.Expression.NumericIdentifier.ScaleMM:
						retVal = NumericIdentifier.ScaleMM;
						break;

					case InterMAPhics.Expression.NumericIdentifier.RecordID:
						retVal = NumericIdentifier.RecordID;
						break;

					default:
						retVal = NumericIdentifier.Range;
						break;
				}
				return retVal;
			}
        

			internal new unsafe InterMAPhics.Expression.Numeric* getNativeObject()
			{
				return (InterMAPhics.Expression.Numeric*)((BaseObject)this).getNativeObject();
			}
		}
    
    
    
		public enum NumericIdentifier
		{
			Range,
			SourceType,
			DataType,
			Scale,
			ScaleMM,
			RecordID
		}
    
		public enum NumericComparison
		{
			Equal,
			NotEqual,
			LessThan,
			GreaterThan,
			LessThanEqual,
			GreaterThanEqual
		}
    
		public enum TextIdentifier
		{
			Title
		}
    
		public enum TextComparison
		{
			Exact,
			Contains,
			StartsWith,
			EndsWith
		}

		public enum Type
		{
			TypeNull,
			TypeDynamic,
			TypeBool,
			TypeText,
			TypeNumeric
		}
    
		public unsafe Type getType()
		{
			Type retVal;
			// Every native type has its own case, and the default also gives TypeNull, so an
			// unknown native type reads like a null expression.
			switch (this.getNativeObject()->getType())
			{
				case InterMAPhics.Expression.Type.TypeBool:
					retVal = Type.TypeBool;
					break;

				case InterMAPhics.Expression.Type.TypeDynamic:
					retVal = Type.TypeDynamic;
					break;

				case InterMAPhics.Expression.Type.TypeNull:
					retVal = Type.TypeNull;
					break;

				case InterMAPhics.Expression.Type.TypeNumeric:
					retVal = Type.TypeNumeric;
					break;

				case InterMAPhics.Expression.Type.TypeText:
					retVal = Type.TypeText;
					break;

                default:
                    retVal = Type.TypeNull;
                    break;
			}
			return (retVal);
		}

		public static string toString(Expression source)
		{
            string retVal;
            
			unsafe
			{
				// The result is null when the source is null, when it has no native object, or
				// when native toString returns a null pointer; otherwise the native bytes are
				// copied into a managed string.
				InterMAPhics.Expression* sourceNativeObject = null;
				if (source != null)
					sourceNativeObject = source.getNativeObject();

				if (sourceNativeObject != null)
				{
					sbyte* nativeString = sourceNativeObject->toString();
					if (nativeString != null)
						retVal = new string(nativeString);
					else
						retVal = null;
				}
				else
					retVal = null;
			}
			return retVal;
		}

		/// <summary>
		/// Casts the stored pointer to the native expression type; each node subclass hides this
		/// with a cast to its own narrower native type.
		/// </summary>
		internal new unsafe InterMAPhics.Expression* getNativeObject()
		{
	        return (InterMAPhics.Expression*)base.getNativeObject();
		}
    
	}
}
