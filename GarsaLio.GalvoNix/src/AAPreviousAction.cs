/*
 * Marks whether an action had no predecessor or was chained.
 */
namespace GarsaLio.GalvoNix
{
    public enum AAPreviousAction : int
    {
        PreviousActionNone  = 0,
        PreviousActionChain = 1,
    }
}
