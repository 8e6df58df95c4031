/*
 * Declares hit testing at a point under DPI scaling: integer hit codes, distance to a code, and
 * its hot spot.
 */
namespace SmartFrame.Generic.Interfaces
{
    using P2D = System.Windows.Point;
    public interface IHitTest 
    {
        int getHit(P2D At, IDpiScaling dpiScaling);
        int getNextHit(P2D At, IDpiScaling dpiScaling);
        double getDistanceTo(P2D At, int HitCode, IDpiScaling dpiScaling);
        P2D getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling);
    }
}
