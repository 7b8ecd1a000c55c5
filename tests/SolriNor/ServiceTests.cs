/*
 * Acts as an outside client of the running program, using the TCP command port 45876 and the
 * remoting object from Remote. Over TCP, each request is a length-prefixed TCP_data_struct.
 * Requests are built by Request and sent by Tcp; results are read from _ResponseType,
 * ErrorDescription and the receive buffer decoded as UTF-8. The constructor puts back the default
 * devices and rescans, so the ids looked up by serial with Id match the program's current ports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using DAQLib;
using MSCPLComms;
using Xunit;
using ProtocolType = MSCPLComms.ProtocolType;

/// <summary>
/// The TCP command port and the remoting port, used as another program on this machine uses them.
/// </summary>
[Collection("Program")]
public class ServiceTests
{
    private readonly ProgramFixture P;

    /// <summary>
    /// xUnit creates one instance per test, so every test starts from the default devices and a
    /// fresh scan.
    /// </summary>
    public ServiceTests(ProgramFixture fixture)
    {
        P = fixture;
        P.SetDevices(ProgramFixture.Devices);
        P.Rescan();
    }

    /// <summary>
    /// One request on the TCP command port, framed as the socket server frames it.
    /// </summary>
    internal static TCP_data_struct Tcp(TCP_data_struct request)
    {
        // Opens one connection per request, so the server's client count rises and falls with each
        // call.
        using (TcpClient client = new TcpClient("localhost", 45876))
        {
            // Reads wait up to 60 seconds before failing.
            client.ReceiveTimeout = 60000;
            NetworkStream s = client.GetStream();
            byte[] data = request.ToArray();
            // The frame is a 4-byte length from BitConverter in machine byte order, then the
            // struct bytes. On a little-endian machine a 300-byte struct is sent as 2C 01 00 00
            // followed by the 300 bytes.
            s.Write(BitConverter.GetBytes(data.Length), 0, 4);
            s.Write(data, 0, data.Length);
            BinaryReader reader = new BinaryReader(s);
            TCP_data_struct reply = new TCP_data_struct();
            // The reply uses the same framing: BinaryReader reads a little-endian Int32 length,
            // then that many bytes.
            reply.FromArray(reader.ReadBytes(reader.ReadInt32()));
            return reply;
        }
    }

    /// <summary>
    /// Fills a request with command, device id (default -1), protocol (default ccTalk) and the
    /// bytes to send. tx is copied into the struct's own buffer, so it must fit there.
    /// </summary>
    internal static TCP_data_struct Request(TcpCommands command, int deviceId = -1, ProtocolType protocol = ProtocolType.CCTALK, params byte[] tx)
    {
        TCP_data_struct t = new TCP_data_struct();
        t._Command = command;
        t._IntDeviceID = deviceId;
        t._ProtocolType = (int)protocol;
        t._TxBuffLen = tx.Length;
        tx.CopyTo(t._TxBuffer, 0);
        return t;
    }

    private static string Rx(TCP_data_struct t)
    {
        // Only the first _RxBuffLen bytes of the buffer belong to the reply.
        return Encoding.UTF8.GetString(t._RxBuffer, 0, t._RxBuffLen);
    }

    /// <summary>
    /// Looks up the device id the program assigned to a serial across every open port. Single
    /// throws if no device, or more than one, has that serial.
    /// </summary>
    private int Id(string serial)
    {
        return Ui.Run(() => P.Get<UniverSerialPort>("UniverSerialPort").GetOpenPortsInfo().Values
            .SelectMany(p => p.ValidatorsBySerialNumberDict.Values).Single(v => v.SerialNumber == serial).DeviceID);
    }

    [Fact]
    public void GetAllPortsListsTheLastScanAndScanAllPortsScansFirst()
    {
        // Each port line is "port;protocol", followed by one line per device:
        // "port;product;serial;revision;id;address". Nama devices show -1 for the address.
        string ql3 = "COM1;QL3;100231;375;" + Id("100231") + ";2\n";
        string all = Rx(Tcp(Request(TcpCommands.GET_ALLPORTS)));
        Assert.Equal("COM1;CCTALK\n" + ql3 + "COM1;SP-1;7788;102;" + Id("7788") + ";40\nCOM2;NAMA\nCOM2;MS2;55;210;" + Id("55") + ";-1\n", all);

        // GET_ALLPORTS keeps returning the last scan, while SCAN_ALLPORTS rescans. The rescan
        // lists the added QL2 and the device-less COM4 as "COM4;".
        P.SetDevices(ProgramFixture.Devices + "DEVICE COM2 CCTALK QL2 66 1 - 5 CHECKSUM\nPORT COM4\n");
        try
        {
            Assert.Equal(all, Rx(Tcp(Request(TcpCommands.GET_ALLPORTS))));
            TCP_data_struct scanned = Tcp(Request(TcpCommands.SCAN_ALLPORTS));
            Assert.Equal((int)ResponseType.GOOD_RESPONSE, scanned._ResponseType);
            Assert.Contains("COM2;CCTALK\nCOM2;QL2;66;1;" + Id("66") + ";5\n", Rx(scanned));
            Assert.Contains("COM4;\n", Rx(scanned));
        }
        finally
        {
            P.SetDevices(ProgramFixture.Devices);
            P.Rescan();
        }
    }

    [Fact]
    public void PollOneAnswersForADeviceThatAnswersAndNotForIdMinusOne()
    {
        // A POLLONE to SP-1 gets a good response and one to MS2 times out. Id -1 matches no device
        // and says so.
        Assert.Equal((int)ResponseType.GOOD_RESPONSE, Tcp(Request(TcpCommands.POLLONE, Id("7788")))._ResponseType);
        Assert.Equal((int)ResponseType.TIMEOUT, Tcp(Request(TcpCommands.POLLONE, Id("55")))._ResponseType);
        TCP_data_struct none = Tcp(Request(TcpCommands.POLLONE, -1));
        Assert.Equal((int)ResponseType.TIMEOUT, none._ResponseType);
        Assert.Equal("No device with id = -1", none.ErrorDescription);
    }

    [Fact]
    public void SendReturnsTheDevicesReplyOrTheLengthErrorOrTimeoutWithThePortStatus()
    {
        // Sending byte 244 to the QL3 by id returns "QL3". Sending 242 with id -1 over Nama
        // returns "55", the serial of the only Nama device.
        TCP_data_struct byId = Tcp(Request(TcpCommands.SEND, Id("100231"), ProtocolType.CCTALK, 244));
        Assert.Equal((int)ResponseType.GOOD_RESPONSE, byId._ResponseType);
        Assert.Equal("QL3", Rx(byId));
        TCP_data_struct single = Tcp(Request(TcpCommands.SEND, -1, ProtocolType.NAMA, 242));
        Assert.Equal("55", Rx(single));

        TCP_data_struct tooLong = Request(TcpCommands.SEND, Id("100231"));
        // A length of 10001 is refused, and the message contains the length.
        tooLong._TxBuffLen = 10001;
        Assert.Equal("usp.send():errror, txbufflen =10001", Tcp(tooLong).ErrorDescription);

        // SP-1 does not answer 99. The error starts with the port and the ccTalk frame in hex:
        // destination 0x28 (40), data length 0, source 1, header 0x63 (99).
        TCP_data_struct silent = Tcp(Request(TcpCommands.SEND, Id("7788"), ProtocolType.CCTALK, 99));
        Assert.Equal((int)ResponseType.TIMEOUT, silent._ResponseType);
        Assert.StartsWith("COM1: no reply to 28 00 01 63", silent.ErrorDescription);

        // The last scan knows two ccTalk devices, so a send to the one ccTalk device fails at first;
        // the retry's poll finds only SP-1 left, and its answer is the reply.
        P.SetDevices(ProgramFixture.Devices.Replace("DEVICE COM1 CCTALK QL3 100231 375 CFG12 2 CRC16\n", ""));
        try
        {
            // A send with id -1 over ccTalk, after the QL3 is removed, must succeed on the retry
            // and return SP-1's serial.
            TCP_data_struct retried = Tcp(Request(TcpCommands.SEND, -1, ProtocolType.CCTALK, 242));
            Assert.Equal((int)ResponseType.GOOD_RESPONSE, retried._ResponseType);
            Assert.Equal("7788", Rx(retried));
        }
        finally
        {
            P.SetDevices(ProgramFixture.Devices);
            P.Rescan();
        }
    }

    [Fact]
    public void DaqCommandReadsVoltsSetsAndReadsLinesAndSaysWhenThereIsNoDaq()
    {
        TCP_data_struct analog = Request(TcpCommands.DAQ_COMMAND);
        // Reads analog channel 1, which must report 3.30 volts.
        analog.Dao.Command = (byte)DAQCommands.ANALOG;
        analog.Dao.Chan = 1;
        Assert.Equal(3.30f, Tcp(analog).Dao.V);

        TCP_data_struct dio = Request(TcpCommands.DAQ_COMMAND);
        dio.Dao.Command = (byte)DAQCommands.DIO;
        // Only the bits set in dir1to8 are kept from the written state, so 0xA5 & 0x0F gives 0x05.
        // A later read with Update 0 and state 0 must still return 0x05, showing the read did not
        // overwrite the lines.
        dio.Dao.dir1to8 = 0x0F;
        dio.Dao.state1to8 = 0xA5;
        dio.Dao.Update = 1;
        Assert.Equal(0x05, Tcp(dio).Dao.state1to8);
        dio.Dao.state1to8 = 0;
        dio.Dao.Update = 0;
        Assert.Equal(0x05, Tcp(dio).Dao.state1to8);

        // With no DAQ line in the devices, the same analog request times out with a message.
        P.SetDevices("PORT COM1\n");
        try
        {
            TCP_data_struct none = Tcp(analog);
            Assert.Equal((int)ResponseType.TIMEOUT, none._ResponseType);
            Assert.Equal("Can't connect to USB DAQ", none.ErrorDescription);
        }
        finally
        {
            P.SetDevices(ProgramFixture.Devices);
        }
    }

    [Fact]
    public void TheClientCountFollowsConnectsAndDisconnects()
    {
        // The label reads "Clients N" with clients connected, and "No Clients " (trailing space)
        // with none.
        Func<string> clients = () => Ui.Run(() => P.Get<ToolStripStatusLabel>("toolStripStatusLabel_clients").Text);
        TcpClient first = new TcpClient("localhost", 45876);
        TcpClient second = new TcpClient("localhost", 45876);
        Assert.True(Ui.WaitUntil(() => clients() == "Clients 2"));
        first.Close();
        Assert.True(Ui.WaitUntil(() => clients() == "Clients 1"));
        second.Close();
        Assert.True(Ui.WaitUntil(() => clients() == "No Clients "));
        // A new connection after the count fell to none must be counted again.
        using (TcpClient again = new TcpClient("localhost", 45876))
            Assert.True(Ui.WaitUntil(() => clients() == "Clients 1"));
    }

    [Fact]
    public void TheRemotingObjectRunsCommandsPortsMemoryAndCCTalk()
    {
        // RunCommand fills the same struct with the reply: 242 over ccTalk on COM1 returns the
        // QL3's serial.
        SerialRemotingObject remote = Remote.Object();
        TCP_data_struct send = Request(TcpCommands.SEND, -1, ProtocolType.CCTALK, 242);
        remote.RunCommand(ref send, ExecType.usb, "COM1", true);
        Assert.Equal("100231", Rx(send));

        // The blocked COM3 cannot be opened. Once COM2 is closed, a send to it reports "COM2 is
        // closed" until the port is opened again.
        Assert.False(remote.PortCommand("COM3", PortCommands.OPEN));
        Assert.True(remote.PortCommand("COM2", PortCommands.CLOSE));
        send = Request(TcpCommands.SEND, -1, ProtocolType.NAMA, 244);
        remote.RunCommand(ref send, ExecType.usb, "COM2", true);
        Assert.Equal("COM2 is closed", send.ErrorDescription);
        Assert.True(remote.PortCommand("COM2", PortCommands.OPEN));
        send = Request(TcpCommands.SEND, -1, ProtocolType.NAMA, 244);
        remote.RunCommand(ref send, ExecType.usb, "COM2", true);
        Assert.Equal("MS2", Rx(send));

        string error;
        byte[] data = { 7, 8, 9 };
        // Writes 7 8 9 at 0x300, then reads four bytes from 0x2FF: a 0 at 0x2FF, followed by the
        // written bytes.
        Assert.Equal(ResponseType.GOOD_RESPONSE, remote.DirectMemoryAccess(Operation.Write_op, 0x300, ref data, 500, out error));
        data = new byte[4];
        Assert.Equal(ResponseType.GOOD_RESPONSE, remote.DirectMemoryAccess(Operation.Read_op, 0x2FF, ref data, 500, out error));
        Assert.Equal(new byte[] { 0, 7, 8, 9 }, data);

        int id = Id("7788");
        data = new byte[] { 241 };
        // SendCCTalkCommand replaces data with the reply: 241 to SP-1 returns its revision "102"
        // in ASCII. 99 times out, and the error ends with the device id and the header as hex 63.
        Assert.Equal(ResponseType.GOOD_RESPONSE, remote.SendCCTalkCommand(id, 500, ref data, false, out error));
        Assert.Equal("102", Encoding.ASCII.GetString(data));
        data = new byte[] { 99 };
        Assert.Equal(ResponseType.TIMEOUT, remote.SendCCTalkCommand(id, 500, ref data, false, out error));
        Assert.EndsWith(",dev:" + id + ",code:63", error);

        // The remoting object's port view must include the open COM1.
        Assert.Contains("COM1", remote.GetUniversalPort().GetOpenPortsInfo().Keys);
    }
}
