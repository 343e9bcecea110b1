// Stand-in for DeCard.D8.Enum, written for this program: the baud rates the stand-in D8 reader
// can open its serial port with.
namespace DeCard.D8.Enum
{
    public enum D8BaudRate
    {
        B9600 = 9600,
        B19200 = 19200,
        B38400 = 38400,
        B57600 = 57600,
        B115200 = 115200
    }
}
