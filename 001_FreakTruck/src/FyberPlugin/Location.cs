/*
 * Holds a geographic position as settable longitude and latitude doubles.
 */
namespace FyberPlugin
{
    public class Location
    {
        public Location()
        {
        }

        public double Long { get; set; }
        public double Lat { get; set; }
    }
}
