/*
 * Holds a static Count that each new instance resets to zero.
 */
namespace SELVETIX
{
    public class GCcounter
    {
        public static long Count;

        public GCcounter()
        {
            Count = 0;

        }
        ~GCcounter()
        {

        }
    }
}
