// A plain stand-in of the game server, not a rebuild: it listens on 127.0.0.1 and speaks one JSON
// object a line with the SmartFox client replacement (stubs/SmartFox). A login to its one zone is
// answered with a login and "server_ready"; every extension request is answered with its own
// command and params, and purchase_verify also says that the receipt was not verified.
// Usage: GameServer [port (0: any free port)] [zone]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class GameServer
{
	public const string DefaultZone = "GameZone";

	readonly TcpListener listener;
	readonly string zone;
	readonly List<TcpClient> clients = new List<TcpClient>();

	public int Port { get; private set; }

	public int ConnectionCount
	{
		get
		{
			lock (clients)
			{
				return clients.Count;
			}
		}
	}

	public GameServer(int port, string zone)
	{
		this.zone = zone;
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		Task.Run(Accept);
	}

	async Task Accept()
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = await listener.AcceptTcpClientAsync();
			}
			catch (Exception)
			{
				return;
			}
			lock (clients)
			{
				clients.Add(client);
			}
			_ = Task.Run(() => Serve(client));
		}
	}

	void Serve(TcpClient client)
	{
		try
		{
			StreamReader reader = new StreamReader(client.GetStream());
			StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				foreach (JsonObject reply in Answer(JsonNode.Parse(line).AsObject()))
				{
					writer.WriteLine(reply.ToJsonString());
				}
			}
		}
		catch (IOException)
		{
		}
		catch (ObjectDisposedException)
		{
		}
		lock (clients)
		{
			clients.Remove(client);
		}
		client.Close();
		Console.WriteLine("A client connection closed.");
	}

	IEnumerable<JsonObject> Answer(JsonObject request)
	{
		JsonNode parameters = request["params"].DeepClone();
		string command = (string)request["cmd"];
		if ((string)request["request"] == "login")
		{
			string requestedZone = (string)request["zoneName"];
			if (requestedZone != zone)
			{
				yield return new JsonObject { ["type"] = "loginError", ["errorMessage"] = "Zone " + requestedZone + " does not exist." };
				yield break;
			}
			yield return new JsonObject { ["type"] = "login" };
			command = "server_ready";
			parameters = new JsonObject();
		}
		else if (command == "purchase_verify")
		{
			// This stand-in never verifies a purchase.
			parameters["verified"] = false;
		}
		yield return new JsonObject { ["type"] = "extensionResponse", ["cmd"] = command, ["params"] = parameters };
	}

	/// <summary>
	/// Stops listening and closes every client connection.
	/// </summary>
	public void Stop()
	{
		listener.Stop();
		lock (clients)
		{
			clients.ForEach(client => client.Close());
		}
	}

	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 9933;
		string zone = args.Length > 1 ? args[1] : DefaultZone;
		GameServer server = new GameServer(port, zone);
		Console.WriteLine("Game server stand-in on 127.0.0.1:" + server.Port + ", zone " + zone);
		Thread.Sleep(Timeout.Infinite);
	}
}
