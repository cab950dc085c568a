using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /// <summary>
    /// ExpressionGroup provides a means of grouping a set of logical expressions,
    /// allowing the evaluation of a set of related logical expressions to be evaluated as a unit.
    /// The results of the expression group are determined from the results of the
    /// individual expressions by evaluating the results using the logical operator associated with the group.
    /// </summary>
    public class ExpressionGroup : BaseObject
    {
        /// <summary>
		/// Add an expression to the expression group.
        /// </summary>
		/// <param name="source">Expression to be added to the expression group.</param>
		public unsafe void push_back(Expression.Boolean source)
        {
			InterMAPhics.Object* me = base.getNativeObject();
			// A null source throws NullReferenceException here, before the native call.
			InterMAPhics.Expression.Boolean* arg0 = source.getNativeObject();
			InterMAPhicsSharp.ExpressionGroup.imExpressionGroupPush_back((InterMAPhics.ExpressionGroup*)me, arg0);
			GC.KeepAlive(this);
        }

        /// <summary>
        /// Clear the expression group.
        /// </summary>
        public unsafe void clear()
        {
			InterMAPhics.Object* me = base.getNativeObject();
			InterMAPhicsSharp.ExpressionGroup.imExpressionGroupClear((InterMAPhics.ExpressionGroup*)me);
			GC.KeepAlive(this);
        }

        /// <summary>
		/// Returns the number of expressions in the expression group.
        /// </summary>
        /// <returns>Returns a size_t value which represents the number of expressions in the expression group.</returns>
        public unsafe System.UInt64 count()
        {
			InterMAPhics.Object* me = base.getNativeObject();
			// The native size_t count is returned widened to UInt64.
			UInt64 result = InterMAPhicsSharp.ExpressionGroup.imExpressionGroupCount((InterMAPhics.ExpressionGroup*)me);
			GC.KeepAlive(this);
			return result;
        }
        
        /// <summary>
		/// Use this to set whether the expressions should be treated as a conjunct or disjunct.
		/// A conjunct expression is considered to be satisfied if each of the component expressions are satisfied.
        /// A disjunct expression is satisfied if any of the component expressions are satisfied.
        /// This value is used when evaluating the expression using an Evaluator.
        /// </summary>
		/// <param name="conjunction">Conjunction value defined during the native exoression creation.</param>
        public unsafe void setConjunctionType(Conjunction conjunction)
        {
            int temp;
            // Only Or maps to 0. And, and any cast value, map to 1.
            if (conjunction == Conjunction.Or)
                temp = 0;
            else
                temp = 1;
            // The cast relies on the native Or being 0 and And being 1.
            InterMAPhics.ExpressionGroup.Conjunction conjunctionEnum = (InterMAPhics.ExpressionGroup.Conjunction)temp;
			InterMAPhics.ExpressionGroup* me = (InterMAPhics.ExpressionGroup*)base.getNativeObject();
			InterMAPhicsSharp.ExpressionGroup.imExpressionGroupSetConjunctionType(me, conjunctionEnum);
			GC.KeepAlive(this);
        }
        
        /// <summary>
		/// Defines how the members of the expression group will interact.
		/// An And type expression will be satisfied only if all members are satisfied.
		/// An Or type will be satisfied if any members are satisfied.
        /// </summary>
		/// <returns>Portrayal ExpressionGroup Conjunction enum named type.</returns>
        public unsafe Conjunction getConjunctionType()
        {
			InterMAPhics.ExpressionGroup* me = (InterMAPhics.ExpressionGroup*)base.getNativeObject();
            // Any non-zero native value is read as And, so only 0 reads as Or.
            if (InterMAPhicsSharp.ExpressionGroup.imExpressionGroupGetConjunctionType(me) != 0)
            {
				GC.KeepAlive(this);
				return Conjunction.And;
            }

			GC.KeepAlive(this);
			return Conjunction.Or;
        }

		/// <summary>
		/// Get native object.
		/// </summary>
		/// <returns>Native object.</returns>
		internal unsafe InterMAPhics.ExpressionGroup *getNativeObject()
		{
			return (InterMAPhics.ExpressionGroup *)base.getNativeObject();
		}

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The try is empty, so the finally always runs base.Dispose with the same flag.
            try
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public enum Conjunction
        {
            /// <summary>
            /// These values match the integers written by setConjunctionType.
            /// </summary>
            Or = 0x00,
            And = 0x01
        };
    }
}
