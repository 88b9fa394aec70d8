using System;
using System.Collections.Generic;
using System.Reflection;



namespace ApiConceptsFramework.Contract
{
    /// <summary>
    /// Represents the target of a use of a low-level concept, for the purpose of calculating
    /// the cost of using it.
    /// </summary>
    public class MeasurableTarget
    {
        /// <summary>
        /// Gets or sets the type of the expression on which the low-level concept is used.
        /// </summary>
        /// <remarks>
        /// Many times, the type of the file will be unknown. This is the case when it corresponds
        /// to the return type of a method that's not available to the calculation utility yet.
        /// In other cases, the actual type is unknown because the expression is declared with
        /// the "var" keyword, which must be resolved by the compiler at compile-time.
        /// This property is the only one which is guaranteed to be unknown if this target isn't
        /// the target of a low-level concept use.
        /// </remarks>
        public Type Type { get; set; }

        /// <summary>
        /// Gets or sets the type member (such as class method) targeted by the expression.
        /// </summary>
        /// <remarks>
        /// This member is generally not available more than indirectly.
        /// </remarks>
        public MemberInfo Member { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the returned value (if any) of the
        /// current target is used.
        /// </summary>
        public bool ReturnedValueIsUsed { get; set; }



        /// <summary>
        /// Gets or sets the current list of usings, in the form of their namespace only as
        /// a string.
        /// </summary>
        public List<string> CurrentUsings { get; set; }

        /// <summary>
        /// Gets or sets the current list of assemblies referenced by the source file on which
        /// this measurable target is to be found.
        /// </summary>
        public List<Assembly> ReferencedAssemblies { get; set; }
    }
}
