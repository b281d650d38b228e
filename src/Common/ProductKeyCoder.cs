// Stand-in for the licence key component: this build issues no keys and refuses every request.
using System;

namespace Common
{
    /// <summary>
    /// Licence key component. This build issues no keys: every request is refused.
    /// </summary>
    public static class ProductKeyCoder
    {
        /// <summary>
        /// Keys of the numbered licence family for a prefix and a number of licence blocks.
        /// </summary>
        public class Chiavi1Number
        {
            private readonly string prefix;
            private readonly int count;

            public Chiavi1Number(string prefix, int count)
            {
                this.prefix = prefix;
                this.count = count;
            }

            /// <summary>
            /// Always refuses: licence keys are not issued by this build.
            /// </summary>
            public string getAllKeys()
            {
                throw new InvalidOperationException("Licence keys are not issued by this build (requested " + count + " block(s) for '" + prefix + "').");
            }
        }
    }
}
