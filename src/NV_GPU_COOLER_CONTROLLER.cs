/*
 * Which controller drives a cooler; NONE is zero, the others follow.
 */
namespace GraphicsCard {
    enum NV_GPU_COOLER_CONTROLLER
    {
        NONE = 0,
        ADI,
        INTERNAL
    };
}
