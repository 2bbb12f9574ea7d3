/*
 * Holds a byte array, keeping the reference passed in, not a copy.
 */
namespace DB
{
    public class ArData
    {
        public byte[] AR;

        public ArData(byte[] ARin)
        {
            this.AR = ARin;
        }
    }
}
