using System.Diagnostics;

namespace System.Diagnostics.Contracts
{
    /// <summary>
    /// Contract class to define pre-conditions, post-conditions and object invariants.
    /// Use contracts to document the behavior of your code, and to aid verification tools.
    /// </summary>
    public static class Contract
    {
        /// <summary>
        /// Whatever this flag holds, every method below returns without reading its condition or
        /// message, so no call here ever throws or changes behaviour.
        /// </summary>
        private static bool ignoreAsserts = false;

        /// <summary>
        /// Indicate that the condition must be true on entry to the method.
        /// </summary>
        [Conditional("ASSUME")]
        public static void Requires(bool condition)
        {
            // Because of [Conditional("ASSUME")], callers compiled without the ASSUME symbol drop
            // this call entirely. The condition and message expressions are then never evaluated,
            // so any side effects written inside them disappear too.
            if (ignoreAsserts)
                return;
        }

        /// <summary>
        /// Indicate that the condition must be true on entry to the method.
        /// </summary>
        [Conditional("ASSUME")]
        public static void Requires(bool condition, string message)
        {
            if (ignoreAsserts)
                return; 
        }

        /// <summary>
        /// Indicate that the condition must be true every time the method exits normally.
        /// </summary>
        [Conditional("ASSUME")]
        public static void Ensures(bool condition)
        {
            if (ignoreAsserts)
                return;
        }

        /// <summary>
        /// Indicate that the condition must be true every time the method exits normally.
        /// </summary>
        [Conditional("ASSUME")]
        public static void Ensures(bool condition, string message)
        {
            if (ignoreAsserts)
                return;
        }

        /// <summary>
        /// Instructs code analysis tools to assume that the condition is true every time control flow reaches this point.
        /// </summary>
        [Conditional("ASSUME")]
        public static void Assume(bool condition)
        {
            if (ignoreAsserts)
                return;
        }

        /// <summary>
        /// Instructs code analysis tools to assume that the condition is true every time control flow reaches this point.
        /// </summary>
        [Conditional("ASSUME")]
        public static void Assume(bool condition, string message)
        {
            if (ignoreAsserts)
                return;
        }


        /// <summary>
        /// Instructs code analysis tools to prove that the condition is true every time control flow reaches this point.
        /// </summary>
        public static void Assert(bool condition)
        {
            // Assert has no Conditional attribute, so the call always remains. Unlike Requires,
            // Ensures and Assume, its argument expressions are always evaluated at the call site,
            // including any side effects.
            if (ignoreAsserts)
                return;
        }

        /// <summary>
        /// Instructs code analysis tools to prove that the condition is true every time control flow reaches this point.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            // The message, like the condition, is evaluated by the caller and then ignored.
            if (ignoreAsserts)
                return;
        }
 

    }
}
