/*
 * Tests the status view. A normal start shows the started panel and the listening port, and a port
 * already taken leaves the not-started message. The address filter narrows the network interface
 * rows to the subnet given by an IP address and a mask.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Quabevex.PrivateServer.Tests;

public class StatusTests : ProgramTest
{
    [Fact]
    public async Task StartedServerAnswersOverTls()
    {
        var status = StartProgram().Status;

        Assert.True(status.StartedPanelVisible);
        Assert.False(status.NotStartedMessageVisible);
        Assert.Equal(Port, status.ListeningPort);
        // A 404 for a missing file shows the TLS endpoint is accepting and answering requests.
        Assert.Equal(HttpStatusCode.NotFound, (await Get("missing.txt")).Status);
    }

    [Fact]
    public void PortInUseLeavesServerStopped()
    {
        // Holding the port on all addresses first makes the server's own bind fail.
        var other = new TcpListener(IPAddress.Any, Port);
        other.Start();
        try
        {
            var status = StartProgram().Status;

            Assert.True(status.NotStartedMessageVisible);
            Assert.False(status.StartedPanelVisible);
        }
        finally
        {
            // Stopping in finally frees the port even when an assertion throws.
            other.Stop();
        }
    }

    [Fact]
    public void FilterKeepsOnlyTheSubnetsRows()
    {
        var status = StartProgram().Status;
        var all = status.NetworkInterfaces;
        var address = all.First().Address.GetAddressBytes();
        status.SubnetMaskInput = "255.255.255.0";

        // Three octets are not a full address, so the input is rejected.
        status.IpAddressInput = "10.0.0";
        Assert.False(status.InputValid);

        status.IpAddressInput = $"{address[0]}.{address[1]}.{address[2]}.200";
        Assert.True(status.InputValid);
        status.SetFilter();
        Assert.Equal(all.Where(row => row.Address.GetAddressBytes().Take(3).SequenceEqual(address.Take(3))), status.NetworkInterfaces);

        // Adding one to the first octet (the byte cast wraps 255 to 0) puts the address outside
        // the first row's subnet.
        status.IpAddressInput = $"{(byte)(address[0] + 1)}.{address[1]}.{address[2]}.{address[3]}";
        status.SetFilter();
        Assert.Empty(status.NetworkInterfaces);
        Assert.Equal("No address matches the filter.", status.IpMessage);

        status.ClearFilter();
        Assert.Equal(all, status.NetworkInterfaces);
    }
}
