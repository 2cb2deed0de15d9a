using UnityEngine;
using System;
using LitJson;

public class NetworkClock
{
	class TimePacket
	{
		public double time;
	}

	float _clockOffset = 0;
	float _sentTime = 0;

	PacketManager _packetMgr;
	

	public NetworkClock (PacketManager packetMgr)
	{
		_packetMgr = packetMgr;
	}

	public float ServerTime
	{
		get
		{
			// On player 0 the offset stays 0. On the other side, after sync, this tracks the
			// host's clock.
			return Time.realtimeSinceStartup - _clockOffset;
		}
	}

	/// <summary>
	/// Player 0 only answers pings. Any other player sends one and computes the offset from the
	/// reply. Either way the previous OnReceive handler is replaced.
	/// </summary>
	public void SyncClock(Action OnComplete, int player = 0)
	{
		if(player == 0)
		{
			BluetoothHandlerPlayer.Instance.OnReceive = (msg) =>
			{
				var packet = _packetMgr.DecodePacket(msg);
				
				switch(packet.header)
				{
				case "sync":
					// got ping, immediately pong
					_packetMgr.SendPacket("sync", JsonMapper.ToJson(new TimePacket { time = Time.realtimeSinceStartup} ));
					break;
				case "done":
					// got done, complete sync
					OnComplete();
					break;
				}
			};
		}
		else
		{
			_sentTime = Time.realtimeSinceStartup;
			_packetMgr.SendPacket("sync", JsonMapper.ToJson(new TimePacket { time = _sentTime} ));
			BluetoothHandlerPlayer.Instance.OnReceive = (msg) =>
			{
				var packet = _packetMgr.DecodePacket(msg);
				
				switch(packet.header)
				{
				case "sync":
					// got pong, time to do calculations!
					var pong = JsonMapper.ToObject<TimePacket>(packet.data);
					var time2 = Time.realtimeSinceStartup;
					// Example: sent at 10.0, pong arrives at 10.4 carrying 50.0. Then time1 =
					// 50.2, offset = -39.8, and ServerTime = 10.4 + 39.8 = 50.2.
					var roundTripTime = time2 - _sentTime;
					
					// apparently RTT/2 is a good estimation of time to deliver
					var time1 = (float)pong.time + (roundTripTime * 0.5f); 
					
					// local time minus the host time = offset!
					_clockOffset = Time.realtimeSinceStartup - time1;
					
					// send done to finish the sync
					_packetMgr.SendPacket("done", "{}");
					OnComplete();
					break;
				}
			};
		}
	}

} // class NetworkClock
