using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using MSCPLComms;

/// <summary>
/// The serial module's remoting object, reached as another program reaches it.
/// </summary>
static class Remote
{
    static Remote()
    {
        ChannelServices.RegisterChannel(new TcpClientChannel("tests", null), false);
    }

    public static SerialRemotingObject Object()
    {
        return (SerialRemotingObject)Activator.GetObject(typeof(SerialRemotingObject), "tcp://localhost:45877/SerialModuleRemote");
    }
}
