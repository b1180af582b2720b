/*
 * Internal contract that hands out an IStateActions holding three BigNumber parameters.
 */
namespace SFTPConnector10U {
    internal interface IStateProvider
    {

        IStateActions Parameters();
    }
}
