// Stands in for NetFwTypeLib, the Windows Firewall COM type library (FirewallAPI.dll). Types only: the
// objects come from Type.GetTypeFromProgID, which Timing reaches only on Windows.
using System;
using System.Collections;

namespace NetFwTypeLib
{
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_ALLOW = 1
    }

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17
    }

    [Flags]
    public enum NET_FW_PROFILE_TYPE_
    {
        NET_FW_PROFILE_DOMAIN = 1,
        NET_FW_PROFILE_PRIVATE = 2,
        NET_FW_PROFILE_PUBLIC = 4
    }

    public interface INetFwRule
    {
        string Name { get; set; }
    }

    public interface INetFwRule2 : INetFwRule
    {
        bool Enabled { set; }
        NET_FW_ACTION_ Action { set; }
        int Protocol { set; }
        string LocalPorts { set; }
        int Profiles { set; }
    }

    public interface INetFwRules : IEnumerable
    {
        void Add(INetFwRule rule);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }
}
