/*
 * Selects a machine-wide or a per-user store.
 */
namespace GarsaLio.GalvoNix
{
    public enum Store
    {
        MachineStore = 1,
        UserStore = 2
    }
}
