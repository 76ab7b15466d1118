/*
 * One cooler's kind, controller, default and current level bounds, current level, default and
 * current policies, target, control kind and activity. RefreshOverclockRange reads the first
 * entry's current level bounds as the fan range, and RefreshOverclockValue reads its current
 * policy and current level as the fan setting.
 */
using System;

namespace GraphicsCard {
    struct NV_GPU_COOLER_SETTINGS_ITEM
    {
        public NV_GPU_COOLER_TYPE type;
        public NV_GPU_COOLER_CONTROLLER controller;
        public UInt32 default_level_min; // Min level 0-100%
        public UInt32 default_level_max; // Max level 0-100%
        public UInt32 current_level_min; // Current min level 0-100%
        public UInt32 current_level_max; // Current max level 0-100%
        public UInt32 current_level; // Current level, 0-100%
        public NV_GPU_COOLER_POLICY default_policy;
        public NV_GPU_COOLER_POLICY current_policy;
        public NV_GPU_COOLER_TARGET target;
        public NV_GPU_COOLER_CONTROL control;
        public NvCoolerActivityLevel active;
    }
}
