using System;

namespace GraphicsCard {
    /// <summary>
    /// One cooler's control request. SetFanSpeed sets level to 0 in auto mode, because the level
    /// counts only in manual mode.
    /// </summary>
    struct NV_GPU_FAN_COOLERS_CONTROL_ENTRY
    {
        public UInt32 cooler_id;
        public UInt32 level; // Level 0-100%, valid only when fan control_mode is manual
        public NV_GPU_FAN_COOLER_CONTROL_MODE control_mode;
        public UInt32 reserved1; // reserved for future use
        public UInt32 reserved2; // reserved for future use
        public UInt32 reserved3; // reserved for future use
        public UInt32 reserved4; // reserved for future use
        public UInt32 reserved5; // reserved for future use
        public UInt32 reserved6; // reserved for future use
        public UInt32 reserved7; // reserved for future use
        public UInt32 reserved8; // reserved for future use
    }
}
