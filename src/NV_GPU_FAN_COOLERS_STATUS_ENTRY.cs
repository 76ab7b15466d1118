using System;

namespace GraphicsCard {
    /// <summary>
    /// One cooler's status. RefreshCardInfo reads the RPM, RefreshOverclockRange the min and max
    /// levels, and RefreshOverclockValue the current level.
    /// </summary>
    struct NV_GPU_FAN_COOLERS_STATUS_ENTRY
    {
        internal UInt32 cooler_id;
        internal UInt32 rpm; // Cooler speed in RPM
        internal UInt32 level_min; // Min fan level 0-100%
        internal UInt32 level_max; // Max fan level 0-100%
        internal UInt32 level; // Current level 0-100%
        internal UInt32 reserved1; // reserved for future use
        internal UInt32 reserved2; // reserved for future use
        internal UInt32 reserved3; // reserved for future use
        internal UInt32 reserved4; // reserved for future use
        internal UInt32 reserved5; // reserved for future use
        internal UInt32 reserved6; // reserved for future use
        internal UInt32 reserved7; // reserved for future use
        internal UInt32 reserved8; // reserved for future use
    }
}
