// A small working replacement of the SmartFox 2X client library, written from GameClient's calls:
// a real TCP client that speaks one JSON object a line with the game server stand-in
// (stubs/GameServer). Socket work runs in the background and only queues events; ProcessEvents
// dispatches them on the caller's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

namespace Sfs2X
{
	public class SmartFox
	{
		TcpClient client;
		StreamWriter writer;
		readonly List<BaseEvent> queue = new List<BaseEvent>();
		readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();

		public bool IsConnected { get; private set; }

		public void Connect(string host, int port)
		{
			TcpClient tcp = new TcpClient();
			client = tcp;
			Task.Run(async () =>
			{
				try
				{
					await tcp.ConnectAsync(host, port);
				}
				catch (SocketException)
				{
					Queue(SFSEvent.CONNECTION, "success", false);
					return;
				}
				lock (queue)
				{
					if (client != tcp)
					{
						tcp.Close();
						return;
					}
					writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
					IsConnected = true;
				}
				Queue(SFSEvent.CONNECTION, "success", true);
				Read(tcp);
			});
		}

		void Read(TcpClient tcp)
		{
			try
			{
				StreamReader reader = new StreamReader(tcp.GetStream());
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					Dictionary<string, object> parameters = new Dictionary<string, object>();
					JsonObject message = JsonNode.Parse(line).AsObject();
					foreach (KeyValuePair<string, JsonNode> pair in message)
					{
						parameters[pair.Key] = pair.Value is JsonObject data ? new SFSObject(data) : pair.Value.GetValue<string>();
					}
					lock (queue)
					{
						queue.Add(new SFSEvent((string)parameters["type"], parameters));
					}
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			lock (queue)
			{
				if (client != tcp)
				{
					return;
				}
				client = null;
				IsConnected = false;
			}
			// The stub always gives this one fixed reason text; the SmartFox 2X client gives a
			// reason code from its ClientDisconnectionReason values, such as manual or idle.
			Queue(SFSEvent.CONNECTION_LOST, "reason", "Connection closed by the server.");
		}

		void Queue(string type, string key, object value)
		{
			lock (queue)
			{
				queue.Add(new SFSEvent(type, new Dictionary<string, object> { { key, value } }));
			}
		}

		public void Send(BaseRequest request)
		{
			writer.WriteLine(request.Message.ToJsonString());
		}

		/// <summary>
		/// Here a disconnect queues no event, and Read, seeing client changed, queues none either;
		/// the SmartFox 2X client dispatches CONNECTION_LOST with the manual reason after
		/// Disconnect.
		/// </summary>
		public void Disconnect()
		{
			lock (queue)
			{
				client?.Close();
				client = null;
				IsConnected = false;
			}
		}

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			if (!listeners.TryGetValue(eventType, out List<EventListenerDelegate> list))
			{
				listeners[eventType] = list = new List<EventListenerDelegate>();
			}
			list.Add(listener);
		}

		public void RemoveEventListener(string eventType, EventListenerDelegate listener)
		{
			if (listeners.TryGetValue(eventType, out List<EventListenerDelegate> list))
			{
				list.Remove(listener);
			}
		}

		public void ProcessEvents()
		{
			BaseEvent[] events;
			lock (queue)
			{
				events = queue.ToArray();
				queue.Clear();
			}
			foreach (BaseEvent baseEvent in events)
			{
				if (listeners.TryGetValue(baseEvent.Type, out List<EventListenerDelegate> list))
				{
					// A copy, as a listener may add or remove listeners while it is called.
					foreach (EventListenerDelegate listener in list.ToArray())
					{
						listener(baseEvent);
					}
				}
			}
		}
	}
}

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent baseEvent);

	public class BaseEvent
	{
		public string Type { get; private set; }
		public Dictionary<string, object> Params { get; private set; }

		public BaseEvent(string type, Dictionary<string, object> parameters)
		{
			Type = type;
			Params = parameters;
		}
	}

	public class SFSEvent : BaseEvent
	{
		public const string CONNECTION = "connection";
		public const string CONNECTION_LOST = "connectionLost";
		public const string LOGIN = "login";
		public const string LOGIN_ERROR = "loginError";
		public const string EXTENSION_RESPONSE = "extensionResponse";

		public SFSEvent(string type, Dictionary<string, object> parameters) : base(type, parameters)
		{
		}
	}
}

namespace Sfs2X.Entities.Data
{
	public interface ISFSObject
	{
		string ToJson();
	}

	public class SFSObject : ISFSObject
	{
		readonly JsonObject data;

		public SFSObject() : this(new JsonObject())
		{
		}

		internal SFSObject(JsonObject data)
		{
			this.data = data;
		}

		public static ISFSObject NewFromJsonData(string json)
		{
			return new SFSObject(JsonNode.Parse(json).AsObject());
		}

		public void PutInt(string key, int value)
		{
			data[key] = value;
		}

		public void PutLong(string key, long value)
		{
			data[key] = value;
		}

		public void PutUtfString(string key, string value)
		{
			data[key] = value;
		}

		public void PutSFSObject(string key, ISFSObject value)
		{
			data[key] = JsonNode.Parse(value.ToJson());
		}

		public string ToJson()
		{
			return data.ToJsonString();
		}
	}
}

namespace Sfs2X.Requests
{
	public abstract class BaseRequest
	{
		internal JsonObject Message { get; private set; }

		protected BaseRequest(string request, ISFSObject parameters)
		{
			Message = new JsonObject { ["request"] = request, ["params"] = JsonNode.Parse(parameters.ToJson()) };
		}
	}

	public class ExtensionRequest : BaseRequest
	{
		public ExtensionRequest(string cmd, ISFSObject parameters) : base("extension", parameters)
		{
			Message["cmd"] = cmd;
		}
	}

	public class LoginRequest : BaseRequest
	{
		public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters) : base("login", parameters)
		{
			Message["userName"] = userName;
			Message["password"] = password;
			Message["zoneName"] = zoneName;
		}
	}
}
