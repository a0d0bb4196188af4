/*
 * Gives random nonzero integer ids by hashing fresh GUIDs and drawing again whenever the hash is
 * zero.
 */
using System;

namespace Sketch.Helper
{
    public static class SketchRecordHelper
    {
        static int DebugIdCountIndex = 1;

        public static int GetUniqueHashId()
        {
            var result = 0;
            while (result == 0) result = Guid.NewGuid().GetHashCode();
            return result;
        }
    }
}
