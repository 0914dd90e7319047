/*
 * Connects the client thread to the rest of the program through two locked queues. The network
 * thread puts received user packets into one queue, and GetPacket hands them out one at a time.
 * SendPacket fills the other queue, which the network thread drains for sending. Both readers
 * return null when their queue is empty.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using JetBrains.Annotations;
using SevenZip;

public class NetClient : NetClientBase
{
	private Queue<netshared.UserPacket> _inPackets = new Queue<netshared.UserPacket>();
	private Queue<netshared.UserPacket> _outPackets = new Queue<netshared.UserPacket>();

	public NetClient(netshared.ILogger log) : base(log)
	{
	}

    [UsedImplicitly]
	protected override void HandlePacket(netshared.UserPacket packet)
	{
		lock (_inPackets)
		{
			_inPackets.Enqueue(packet);
		}
	}

	protected override netshared.UserPacket GetNextPacketToSend()
	{
		lock (_outPackets)
		{
		    if (_outPackets.Count == 0)
		    {
		        return null;
		    }
			return _outPackets.Dequeue();
		}
	}

    [UsedImplicitly]
	protected void SendPacket(netshared.UserPacket packet)
	{
		lock (_outPackets)
		{
			_outPackets.Enqueue(packet);
		}
	}

    public netshared.Packet GetPacket()
    {
		lock (_inPackets)
		{
			if (_inPackets.Count == 0)
            {
                return null;
            }
		    return _inPackets.Dequeue();
		}
	}

    /// <summary>
    /// On a logical disconnect the base logging runs first, then both queues are replaced, which
    /// discards every packet not yet read or sent.
    /// </summary>
    protected override void OnDisconnected()
    {
        base.OnDisconnected();
        lock (_outPackets)
        {
            _outPackets = new Queue<netshared.UserPacket>();
        }
        lock (_inPackets)
        {
            _inPackets = new Queue<netshared.UserPacket>();
        }
    }
}
