/*
 * Holds one network message: its ID, send time, target network view, sender and a variable-length
 * argument payload.
 */
using UnityEngine;
using System.Security;
using System.Xml.Serialization;

public class NetMessage {
	public NetMessageID netMessageID;
	public double timeSent;
	public NetworkViewID netViewID;
	public NetworkPlayer sender;
	public object[] data;
	
	/// <summary>
	/// Leaves every field at its default.
	/// </summary>
	public NetMessage()
	{
	}

	public NetMessage(NetMessageID a_ID, double a_timeSent, NetworkViewID a_targetPlayerViewID, NetworkPlayer a_Sender,  params object[] a_data) {
		netMessageID = a_ID;
		timeSent = a_timeSent;
		netViewID = a_targetPlayerViewID;
		sender = a_Sender;
		data = a_data;
	}
}
