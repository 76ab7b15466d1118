/*
 * NVML clock domains; RefreshCardInfo queries only GRAPHICS and MEMORY.
 */
namespace GraphicsCard {
    enum NVML_CLOCK_TYPE {
        GRAPHICS = 0,
        SM = 1,
        MEMORY = 2,
        VIDEO = 3
    }
}
