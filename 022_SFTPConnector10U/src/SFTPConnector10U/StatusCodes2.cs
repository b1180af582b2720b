/*
 * Assigns the three status values 0, 1 and 2 when StatusCodes2's static constructor runs.
 */
namespace SFTPConnector10U
{
    internal sealed class StatusCodes2 : ChannelSession
    {
        static StatusCodes2()
        {
            FirstStatus = 0;
            SecondStatus = 1;
            ThirdStatus = 2;
        }
    }
}
