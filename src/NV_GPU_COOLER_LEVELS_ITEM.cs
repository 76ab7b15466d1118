/*
 * One cooler's requested level and policy, as SetFanSpeed fills them.
 */
using System;

namespace GraphicsCard {
    struct NV_GPU_COOLER_LEVELS_ITEM
    {
        public UInt32 level; // Level 0-100%
        public NV_GPU_COOLER_POLICY policy;
    }
}
