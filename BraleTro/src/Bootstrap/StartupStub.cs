/*
 * Declares an internal class whose static Initialize method and constructor have empty bodies and
 * are marked not to be inlined.
 */
using System.Runtime.CompilerServices;
namespace Bootstrap
{
    internal class StartupStub
    {
        private static bool initialized;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StartupStub()
        {
        }
    }
}
