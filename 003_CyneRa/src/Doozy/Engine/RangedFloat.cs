/*
 * Serializable float pair; nothing here keeps MinValue at or below MaxValue.
 */
using System;

namespace Doozy.Engine
{
    [Serializable]
    public struct RangedFloat
    {
        public float MinValue;
        public float MaxValue;
    }
}
