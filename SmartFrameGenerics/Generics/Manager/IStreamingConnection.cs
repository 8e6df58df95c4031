/*
 * Describes how a camera stream is reached: protocol, network address, port, path, user name and
 * password, and one full connection string; Unknown is the default protocol.
 */
using SmartFrame.Basic;

namespace SmartFrame.Generics.Manager
{
    public enum Streaming
    {
        Unknown, http, rtsp,
        RTSP_UDP, RTSP_TCP, TISF_UDP
    }
    public interface IStreamingConnection
    {
        Streaming Protocol { get; }
        NetworkAddress NetworkAddress { get; }
        int Port { get;  }
        string Path { get; }
        string UserName { get; }
        string Password { get; }
        string Connection { get; }       // Complete connection string including protocol, port and path

    }
}
