/*
 * Bit flags naming what a cooler serves; ALL combines GPU, MEMORY and POWER_SUPPLY into 7.
 */
namespace GraphicsCard {
    enum NV_GPU_COOLER_TARGET
    {
        NONE = 0,
        GPU = 1,
        MEMORY = 2,
        POWER_SUPPLY = 4,
        ALL = (GPU | MEMORY | POWER_SUPPLY)
    };
}
