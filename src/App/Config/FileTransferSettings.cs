/*
 * Holds three serialized switches for receiving, sending and background sending of files. Clear
 * turns all three on, and Upgrade and Verify leave the values unchanged.
 */
using System.Runtime.Serialization;

namespace PelreLia.App.Config;

[DataContract]
internal class FileTransferSettings : ISettings
{
    [DataMember(Name="enableReceive", Order=0)]
    public bool EnableReceive { get; set; }
    
    
    [DataMember(Name="enableSend", Order=1)]
    public bool EnableSend { get; set; }
    
    
    [DataMember(Name="backgroundSend", Order=2)]
    public bool EnableBackgroundSend { get; set; }



    public void Clear()
    {
        EnableSend           = true;
        EnableReceive        = true;
        EnableBackgroundSend = true;
    }

    public void Upgrade(int version)
    {
    }

    public void Verify()
    {
    }
}
