using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using LitJson;

public class PacketManager
{
	/// <summary>
	/// Wire envelope. Each send takes the next packetID, which DrawDebug uses to order the log.
	/// </summary>
	public class WrappedPacket
	{
		public double packetID;
		public string header;
		public string data;


		// Debug string.
		public override string ToString ()
		{
			return string.Format ("[PacketManager packetID={0}, header={1}, data={2}", packetID, header, data);
		}
		
	}
	
	public double packetID = 0;
	public List<WrappedPacket> _packetQueue = new List<WrappedPacket>();

	public PacketManager()
	{
	}
	
	// Every packet needs to have a header.
	// Helper method to send packets without 'data'.
	public string SendPacket(string header)
	{
		return SendPacket(header, "{}");
	}
	
	// Send a packet.
	public string SendPacket(string header, string data)
	{
		// Post-increment, so the first packet sent has ID 0.
		var wrappedPacket = new WrappedPacket {packetID = packetID++, header = header, data = data};
		var jsonStr = JsonMapper.ToJson(wrappedPacket);
		
		BluetoothNativeBinding.Send(jsonStr);
		return jsonStr;
		
	}
	
	// Decodes an incoming packet and stores it in a log for debugging purposes.
	public WrappedPacket DecodePacket(string data)
	{
		var decodedObj = JsonMapper.ToObject<WrappedPacket>(data);
		
		_packetQueue.Add(decodedObj);
		
		// Keeps only the five most recently decoded packets.
		if(_packetQueue.Count > 5) _packetQueue.RemoveAt(0);
		
		return decodedObj;
	}
	
	// Debug output.
	public void DrawDebug()
	{
		var str = string.Empty;
		
		// Shows the data of the two highest IDs in the log. Those IDs come from the sender's
		// counter, not this one.
		var packets = _packetQueue.OrderByDescending(n => n.packetID).Take(2).ToArray();
		
		foreach(var packet in packets)
		{
			str += new JSONFormatter(packet.data).Format();
		}
		
		GUI.Box(new Rect(0, 50, Screen.width * 0.75f, Screen.height - 50), string.Empty);
		GUI.Label(new Rect(0, 50, Screen.width * 0.75f, Screen.height - 50), str);
	}

} // class PacketManager
