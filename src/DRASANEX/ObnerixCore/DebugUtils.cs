/*
 * Wraps Unity's Debug.Assert in static helpers marked Conditional("USE_HOGE"), so calls to them
 * and their argument evaluation vanish unless that symbol is defined.
 */
using UnityEngine;

namespace DRASANEX.ObnerixCore
{
    public class DebugUtils
    {
        [System.Diagnostics.Conditional("USE_HOGE")]
        public static void
        EA_ASSERT(bool f) {Debug.Assert(f); }

        [System.Diagnostics.Conditional("USE_HOGE")]
        public static void
        EA_ASSERT_FORMATTED(bool f, string s) { Debug.Assert(f,s); }

        [System.Diagnostics.Conditional("USE_HOGE")]
        public static void
        EA_ASSERT_MESSAGE(bool f, string s) { Debug.Assert(f, s); }

    }
}
