/*
 * Bundles an AwaitBoolDelegate with an integer TargetMs into one object.
 */
using System.Runtime.CompilerServices;

namespace Awaiter
{
    [IgnoreNamespace]
    public sealed class WaitTarget
    {
        public AwaitBoolDelegate Fn;
        public int TargetMs;
    }
}
