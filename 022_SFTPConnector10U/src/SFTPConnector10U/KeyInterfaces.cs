/*
 * Internal key contracts composed by interface inheritance: IKeyProvider supplies EncodePublicKey
 * as a byte array, IStateActions groups three BigNumber parameters that IChannelFactory and
 * IChannelReader reach through IStateProvider.Parameters, and the channel interfaces add their own
 * BigNumber getters, with IChannelExtended adding six on top of IChannelBase.
 */
using System;
namespace SFTPConnector10U {
    internal interface IChannelSource : PublicKeyInfo, IKeyProvider, IResultSource
    {

        BigNumber GetSecond();
    }
    internal interface IChannelFactory : IStateProvider, KeyInfoBase, IKeyProvider
    {

        BigNumber PrivateValue();
    }
    internal interface IChannelReader : IStateProvider, PublicKeyInfo, IKeyProvider
    {

        BigNumber PublicValue();
    }
    internal interface IStateActions
    {

        BigNumber Prime();

        BigNumber SubPrime();

        BigNumber Generator();
    }
    internal interface IKeyProvider
    {

        Byte[] EncodePublicKey();
    }
    internal interface IChannelBase : KeyInfoBase, IKeyProvider, IResultSource
    {

        BigNumber GetSecond();
    }
    internal interface IChannelExtended : IChannelBase, KeyInfoBase, IKeyProvider, IResultSource
    {

        BigNumber GetDp();

        BigNumber GetDq();

        BigNumber GetQInverse();

        BigNumber GetD();

        BigNumber GetP();

        BigNumber GetQ();
    }
}
