// Plays the engine's part for the scene that holds NewBehaviourScript and NewBehaviourScript1:
// builds its objects, sets the inspector's values, then runs the frame loop.
// Usage: Example [host] [port] [zone] [test user ID] [frames]
using System;
using System.Reflection;
using System.Threading;
using GameClient;
using UnityEngine;
using UnityEngine.Events;

public static class Program
{
	const float FrameTime = 0.02f;

	static void Main(string[] args)
	{
		GameObject[] scene = LoadScene(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 9933,
			args.Length > 2 ? args[2] : "GameZone", args.Length > 3 ? args[3] : "test_user");
		int frames = args.Length > 4 ? int.Parse(args[4]) : 200;

		Send(scene, "Start");
		for (int i = 0; i < frames; i++)
		{
			Frame(scene, FrameTime);
			Thread.Sleep(TimeSpan.FromSeconds(FrameTime));
		}
		Send(scene, "OnApplicationQuit");
		Send(scene, "OnDestroy");
	}

	/// <summary>
	/// The scene's two objects, with the values its inspector sets.
	/// </summary>
	public static GameObject[] LoadScene(string host, int port, string zone, string testUserId)
	{
		GameObject game = new GameObject();
		GameClientConnectorController connector = game.AddComponent<GameClientConnectorController>();
		game.AddComponent<GameClientConnectionController>();
		game.AddComponent<GameClientBattleInformationController>();
		game.AddComponent<GameClientUserStatusController>();
		game.AddComponent<GameClientPurchaseVerifyController>();
		NewBehaviourScript script = game.AddComponent<NewBehaviourScript>();

		connector.Host = host;
		connector.Port = port;
		connector.GameZone = zone;
		connector.TestUserId = testUserId;
		Field(script, "gameClientConnectorController").SetValue(script, connector);
		Listen(connector, "connectSucceededHandler", script.HandleConnectionSucceeded);
		Listen(connector, "connectFailedHandler", script.HandleConnectionFailed);
		Listen(game.GetComponent<GameClientConnectionController>(), "connectionLostHandler", script.HandleConnectionLost);
		Listen(game.GetComponent<GameClientPurchaseVerifyController>(), "verificationHandler", script.HandlePurchaseVerification);

		GameObject counter = new GameObject();
		counter.AddComponent<NewBehaviourScript1>();
		return new GameObject[] { game, counter };
	}

	/// <summary>
	/// One frame: FixedUpdate, then Update, on every object.
	/// </summary>
	public static void Frame(GameObject[] scene, float deltaTime)
	{
		Time.frameCount++;
		Time.deltaTime = deltaTime;
		Send(scene, "FixedUpdate");
		Send(scene, "Update");
	}

	public static void Send(GameObject[] scene, string message)
	{
		foreach (GameObject gameObject in scene)
		{
			gameObject.SendMessage(message);
		}
	}

	/// <summary>
	/// Wires a serialized event field to a listener, as the inspector does.
	/// </summary>
	public static void Listen(object component, string eventField, Action<string> listener)
	{
		((UnityEvent<string>)Field(component, eventField).GetValue(component)).AddListener(listener);
	}

	static FieldInfo Field(object component, string field)
	{
		return component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
	}
}
