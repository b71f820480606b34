/*
 * A mutable value type holding x and y coordinates as doubles.
 */
namespace LorraLor
{
    public struct Coords
    {
        public double x;
        public double y;
    }
}
