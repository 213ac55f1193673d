/*
 * Sends single log lines as UDP datagrams to one IPv4 endpoint on port 5555, which SetDestination
 * sets. Until then Info does nothing. The Obj helpers build short identity descriptions of objects
 * for use in such messages.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

namespace syrinex.logger {
public static class LogSender {
    public static string LOG_ADDRESS = null;

    private static int PORT = 5555;
    private static object sendLock = new object();
    private static IPEndPoint remoteEndPoint = null;
    private static Socket senderSocket = null;

    /// <summary>
    /// IPAddress.Parse throws FormatException on a bad string before any state changes. The
    /// endpoint and socket are swapped together under sendLock, and a later call replaces both.
    /// </summary>
    public static void SetDestination(string dstIp) {
        var remoteIpEndPoint = new IPEndPoint(IPAddress.Parse(dstIp), PORT);
        var sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        lock (sendLock) {
            remoteEndPoint = remoteIpEndPoint;
            senderSocket = sender;
        }
    }

    /// <summary>
    /// Sends the local long time, the process prefix and msg, separated by spaces and UTF-8
    /// encoded. Send failures are swallowed, so this never throws to its caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Info(string msg) {
        if (remoteEndPoint == null || senderSocket == null) {
            return;
        }
        try {
            string logPrefix = Logger.GetProcessPrefix();
            byte[] bytes = Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + " " + logPrefix + " " + msg);
            senderSocket.SendTo(bytes, remoteEndPoint);
        } catch (Exception ) {
            // ignore
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Obj(string n1, object v1, string n2, object v2, string n3, object v3, string n4, object v4) {
        return Obj(n1, v1) + ", " + Obj(n2, v2) + "; " + Obj(n3, v3) + ", " + Obj(n4, v4);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Obj(string n1, object v1, string n2, object v2, string n3, object v3) {
        return Obj(n1, v1) + ", " + Obj(n2, v2) + ", " + Obj(n3, v3);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Obj(string n1, object v1, string n2, object v2) {
        return Obj(n1, v1) + ": " + Obj(n2, v2);
    }

    /// <summary>
    /// RuntimeHelpers.GetHashCode gives the identity hash, bypassing any override, and "X4" pads it
    /// to at least four hex digits. Example: Obj("s", "abc") gives "s(String)#" plus that hex, and
    /// a null value gives "s=null".
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Obj(string objName, object objValue) {
        if (objValue == null) {
            return objName + "=null";
        }
        int hashCode = RuntimeHelpers.GetHashCode(objValue);
        string typeStr = objValue.GetType().Name;
        return objName + "(" + typeStr + ")" + "#" + hashCode.ToString("X4");
    }
}
}
