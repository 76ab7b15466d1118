/*
 * Kinds of cooler hardware, numbered upward from NONE at zero.
 */
namespace GraphicsCard {
    enum NV_GPU_COOLER_TYPE
    {
        NONE = 0,
        FAN,
        WATER,
        LIQUID_NO2
    };
}
