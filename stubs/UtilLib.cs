// Stand-in for UtilLib.WINAPI: the PC speaker is a device; its stand-in only takes the beep's time.
namespace UtilLib
{
    public class WINAPI
    {
        public static void Beep(int frequency, int duration)
        {
            System.Threading.Thread.Sleep(duration);
        }
    }
}
