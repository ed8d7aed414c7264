/*
 * Backs the status page. Its visibility flags follow the host's server state and are raised on
 * every StateChanged. The page lists the machine's IPv4 addresses, read once at construction. A
 * typed address and subnet mask narrow the list to rows in that subnet, and clearing restores the
 * full list. IpMessage is raised with each list change because its key depends on whether any row
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Quabevex.PrivateServer.GUI.ViewModels;

/// <summary>
/// One address of one interface, so an interface with several IPv4 addresses yields several rows.
/// </summary>
public record NetworkInterfaceRow(IPAddress Address, string Name, NetworkInterfaceType Type);

public class StatusViewModel : ViewModelBase
{
    /// <summary>
    /// Taken once at construction; every filter starts again from this full list.
    /// </summary>
    private readonly IReadOnlyList<NetworkInterfaceRow> _allInterfaces;
    private string _ipAddressInput = "";
    private string _subnetMaskInput = "";

    public StatusViewModel(ServerHost host)
        : base(host)
    {
        // One row per IPv4 address of the interfaces that are up, loopback left out.
        _allInterfaces = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => new NetworkInterfaceRow(a.Address, n.Name, n.NetworkInterfaceType)))
            .ToList();
        NetworkInterfaces = _allInterfaces;
        // All three flags are raised on each change, since exactly one of them is true in any of
        // the three states.
        host.StateChanged += () => Raise(nameof(NotStartedMessageVisible), nameof(UpdatingMessageVisible), nameof(StartedPanelVisible));
    }

    public string PS_STATUS_STOPPED => Text();
    public string PS_STATUS_UPDATING => Text();
    public string PS_STATUS_PORT_LISTEN => Text();
    public string PS_STATUS_CHOOSE_IP => Text();
    public string PS_STATUS_TEXT_IP_ADDRESS => Text();
    public string PS_STATUS_TEXT_SUBNET_MASK => Text();
    public string PS_STATUS_FILTER_IP_BUTTON => Text();
    public string PS_STATUS_CLEAR_FILTER_BUTTON => Text();

    public bool NotStartedMessageVisible => Host.State == ServerState.Stopped;
    public bool UpdatingMessageVisible => Host.State == ServerState.Updating;
    public bool StartedPanelVisible => Host.State == ServerState.Started;

    // The process that a firewall must let through.
    public string CurrentProcess => string.Format(Text("PS_STATUS_CURRENT_PROCESS"), Process.GetCurrentProcess().ProcessName, Environment.ProcessId);
    public int ListeningPort => Host.Settings.Port;
    /// <summary>
    /// The key switches when a filter leaves no rows.
    /// </summary>
    public string IpMessage => Text(NetworkInterfaces.Count > 0 ? "PS_STATUS_IP_MESSAGE" : "PS_STATUS_NO_IP_MATCH");
    public IReadOnlyList<NetworkInterfaceRow> NetworkInterfaces { get; private set; }

    public string IpAddressInput
    {
        get => _ipAddressInput;
        set
        {
            _ipAddressInput = value;
            Raise(nameof(InputValid));
        }
    }

    public string SubnetMaskInput
    {
        get => _subnetMaskInput;
        set
        {
            _subnetMaskInput = value;
            Raise(nameof(InputValid));
        }
    }

    /// <summary>
    /// SetFilter depends on this: both inputs must parse, or its null-forgiving calls fail.
    /// </summary>
    public bool InputValid => ParseIPv4(IpAddressInput) != null && ParseIPv4(SubnetMaskInput) != null;

    /// <summary>Keeps only the rows whose address is in the subnet of the typed address and mask.</summary>
    public void SetFilter()
    {
        var mask = Bits(ParseIPv4(SubnetMaskInput)!);
        var subnet = Bits(ParseIPv4(IpAddressInput)!) & mask;
        ShowInterfaces(_allInterfaces.Where(row => (Bits(row.Address) & mask) == subnet).ToList());
    }

    public void ClearFilter() => ShowInterfaces(_allInterfaces);

    /// <summary>
    /// The round-trip check rejects text that TryParse accepts but would print differently; for
    /// example, "10.1" parses as 10.0.0.1.
    /// </summary>
    private static IPAddress? ParseIPv4(string text) =>
        IPAddress.TryParse(text, out var address) && address.AddressFamily == AddressFamily.InterNetwork && address.ToString() == text
            ? address
            : null;

    /// <summary>
    /// The four network-order bytes are packed into a uint in machine order; because address and
    /// mask are packed alike, AND and equality still work per byte.
    /// </summary>
    private static uint Bits(IPAddress address) => BitConverter.ToUInt32(address.GetAddressBytes());

    private void ShowInterfaces(IReadOnlyList<NetworkInterfaceRow> rows)
    {
        NetworkInterfaces = rows;
        Raise(nameof(NetworkInterfaces), nameof(IpMessage));
    }
}
