/*
 * Routes each received Protocol to the single handler registered for its message number, through
 * one lazily created shared instance.
 */
using torlarex;
using System.Collections.Generic;
using System.IO;
using Google.ProtocolBuffers;
using Newtonsoft.Json;

public class MessageDispatcher
{
	private static MessageDispatcher instance = null;
	public delegate void DelegateAction(int msgno, MemoryStream stream);
	Dictionary<int, DelegateAction> DelegateActions = new Dictionary<int, DelegateAction>();

	public void SetDispatcher(int msgno, DelegateAction daction)
	{
		// Indexer assignment, so registering a number again replaces the earlier handler.
		DelegateActions[msgno] = daction;
	}

	public static MessageDispatcher Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new MessageDispatcher();
			}

			return instance;
		}

	}


	public void DispatchOneMessage(Protocol protocol)
	{
		MemoryStream stream = protocol.stream;
		int msgno = protocol.msgno;
		
		// Messages with no registered handler are dropped without notice.
		if (DelegateActions.ContainsKey(msgno))
		{
			DelegateActions[msgno](msgno, stream);
		}
	}

}
