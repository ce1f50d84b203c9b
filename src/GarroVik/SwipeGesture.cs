/*
 * ScrollScreenDown is 1 and ScrollScreenUp is 2, so zero has no named member.
 */
namespace GarroVik
{
    public enum SwipeGesture
    {
        ScrollScreenDown = 1,
        ScrollScreenUp
    }
}
