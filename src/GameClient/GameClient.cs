/*
 * A Unity client built on SmartFox keeps a single SmartFox instance, sends server-extension
 * requests with SFSObject payloads, and forwards connection and extension-response events to
 * registered controllers. Connecting goes through a one-shot GameClientConnector. An IUserIdGetter
 * first supplies an id, then the socket connects, the client logs in to the zone with that id, and
 * success is reported only once an extension response named server_ready arrives. Update pumps
 * SmartFox's ProcessEvents, which is where the library delivers queued events to these handlers,
 * so it must be called regularly. On a failed attempt or a lost connection the SmartFox instance
 * is replaced, which also clears UserId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

namespace GameClient
{
	public class GameClient
	{
		SmartFox smartFox;
		GameClientConnector connector;

		/// <summary>
		/// Created on first read and reused afterwards; because the constructor is private, this is
		/// the only way to obtain an instance.
		/// </summary>
		internal static GameClient Current
		{
			get
			{
				if (current == null)
				{
					current = new GameClient();
				}
				return current;
			}
		}

		static GameClient current = null;

		public string UserId { get; private set; }

		/// <summary>
		/// Every dispatched event goes to these controllers in registration order; a controller
		/// registered twice receives each event twice.
		/// </summary>
		List<GameClientControllerBase> gameClientControllers = new List<GameClientControllerBase>();

		/// <summary>
		/// Values used as GameClientEventArgument.EventName so controllers can tell the event kinds
		/// apart.
		/// </summary>
		public class GameClientEvents
		{
			public const string ConnectionDone = "Connection";
			public const string ConnectionLost = "ConnectionLoss";
			public const string ExtensionResponse = "ExtensionResponse";

			private GameClientEvents() { }
		}

		/// <summary>
		/// Command names sent in ExtensionRequest; responses come back with the server's cmd value,
		/// which OnSmartFoxExtensionResponse passes on as the argument's Message.
		/// </summary>
		public class ExtensionCommands
		{
			public const string UserStatus = "user_status";
			public const string AchievementStatus = "achie_status";
			public const string AchievementStatusLite = "achie_status_lite";
			public const string AchievementClaimation = "achie_claim";
			public const string UpgradeHouse = "upgrade_house";
			public const string UpgradeAttacker = "upgrade_attacker";
			public const string UpgradeDefender = "upgrade_defender";
			public const string UpgradeHouseFinish = "upgrade_house_finish";
			public const string UpgradeAttackerFinish = "upgrade_attacker_finish";
			public const string UpgradeDefenderFinish = "upgrade_defender_finish";
			public const string UpgradeHouseFinishImmediately = "house_finish_now";
			public const string UpgradeAttackerFinishImmediately = "attacker_finish_now";
			public const string UpgradeDefenderFinishImmediately = "defender_finish_now";
			public const string GameStart = "start_battle";
			public const string GameEnd = "end_battle";
			public const string InAppPurchaseVerification = "purchase_verify";
			public const string BuySkill = "buy_skill";
			public const string GiftCode = "gift_code";

			private ExtensionCommands() { }
		}

		private GameClient()
		{
			NewSmartFoxInstance();
		}

		void ResetUserId()
		{
			this.UserId = null;
		}

		/// <summary>
		/// The old instance is detached and disconnected first so its late events cannot reach this
		/// object; the fresh instance then starts with no connection and a null UserId.
		/// </summary>
		void ResetSmartFox()
		{
			ReleaseOldSmartFox();
			NewSmartFoxInstance();
		}

		void ReleaseOldSmartFox()
		{
			smartFox.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnSmartFoxConnectionLost);
			smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnSmartFoxExtensionResponse);
			if (smartFox.IsConnected)
			{
				smartFox.Disconnect();
			}
		}

		/// <summary>
		/// Only connection loss and extension responses are handled here; the connector attaches
		/// its own connection, login and server_ready listeners to the same instance for the
		/// duration of an attempt.
		/// </summary>
		void NewSmartFoxInstance()
		{
			smartFox = new SmartFox();
			ResetUserId();
			smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnSmartFoxConnectionLost);
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnSmartFoxExtensionResponse);

		}

		public void Update()
		{
			smartFox.ProcessEvents();
		}

		public void StartGettingNumberOfUnclaimedAchievements()
		{
			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.AchievementStatusLite, new SFSObject());
			Debug.Log("Start getting number of unclaimed achievements");
			smartFox.Send(request);
		}

		public void StartGettingAllAchievementsData()
		{
			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.AchievementStatus, new SFSObject());
			Debug.Log("Start getting all achievements data");
			smartFox.Send(request);
		}

		public void StartClaimingAchievement(int achievementId)
		{
			SFSObject data = new SFSObject();
			data.PutInt("achie_id", achievementId);
			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.AchievementClaimation, data);
			smartFox.Send(request);
		}

		public void StartSendingGameStart(int map, int mode)
		{
			SFSObject data = new SFSObject();
			SFSObject mapObject = new SFSObject();
			mapObject.PutInt("map_id", map);
			mapObject.PutInt("mode", mode);
			data.PutSFSObject("map", mapObject);
			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.GameStart, data);
			smartFox.Send(request);
			Debug.Log("Start sending start game");
		}

		/// <summary>
		/// Skills are keyed by array index as strings: usedSkills {7, 3} becomes {"0": 7, "1": 3},
		/// and an empty array sends an empty skills object.
		/// </summary>
		public void StartSendingGameEnd(int map, int mode, int result, int gem, int gold, int wood, int stone, int [] usedSkills)
		{
			SFSObject data = new SFSObject();

			data.PutInt("result", result);
			
			SFSObject resourcesObject = new SFSObject();
			resourcesObject.PutInt("gem", gem);
			resourcesObject.PutInt("gold", gold);
			resourcesObject.PutInt("wood", wood);
			resourcesObject.PutInt("stone", stone);
			data.PutSFSObject("resources", resourcesObject);
			
			SFSObject mapObject = new SFSObject();
			mapObject.PutInt("map_id", map);
			mapObject.PutInt("mode", mode);
			data.PutSFSObject("map", mapObject);
			
			SFSObject skillsObject = new SFSObject();
			for (int i = 0; i < usedSkills.Length; i++)
			{
				skillsObject.PutInt(i.ToString(), usedSkills[i]);
			}
			data.PutSFSObject("skills", skillsObject);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.GameEnd, data);
			smartFox.Send(request);
			Debug.Log("Start sending end game");
		}

		public void StartBuyingSkill(int skillId, int gemAmount)
		{
			SFSObject data = new SFSObject();
			data.PutInt("skill_id", skillId);
			data.PutInt("gem", gemAmount);
			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.BuySkill, data);
			smartFox.Send(request);
		}

		public bool IsConnected
		{
			get
			{
				return smartFox.IsConnected;
			}
		}

		/// <summary>
		/// Reports NotConnecting whenever no attempt is active, including after an attempt has
		/// finished, whether it succeeded or failed.
		/// </summary>
		public ConnectionState ConnectionState
		{
			get
			{
				if (connector == null)
				{
					return ConnectionState.NotConnecting;
				}
				return this.connector.ConnectionState;
			}
		}

		/// <summary>
		/// A new connector is created per call and bound to whichever SmartFox instance is current
		/// at that moment.
		/// </summary>
		public void StartConnecting(string host, int port, string gameZone, IUserIdGetter userIdGetter)
		{
			connector = new GameClientConnector();
			connector.Finish += connector_Finish;
			connector.StartConnecting(smartFox, host, port, gameZone, userIdGetter);
		}

		/// <summary>
		/// Runs before the connector's own cleanup handler, because it was subscribed before the
		/// connector's StartConnecting added its handler.
		/// </summary>
		void connector_Finish(bool success, string message)
		{
			GameClientEventArgument arg;
			if (success)
			{
				// On success the connector's message is the user id it logged in with.
				this.UserId = message;
				arg = new GameClientEventArgument(GameClientEvents.ConnectionDone, success, "Logged in successfully. User ID: " + UserId);
			}
			else
			{
				// A failed attempt leaves a fresh, unconnected instance behind, so the next
				// StartConnecting begins clean.
				ResetSmartFox();
				arg = new GameClientEventArgument(GameClientEvents.ConnectionDone, success, message);
			}

			// Controllers are notified while the connector is still set, so ConnectionState read
			// during the event still reflects the finished attempt's last stage.
			this.DispatchEvent(arg);

			// Unsubscribing during the Finish invocation does not stop the connector's remaining
			// handler, since a multicast delegate invokes the list it had when the call began.
			this.connector.Finish -= connector_Finish;
			this.connector = null;
		}

		public void Disconnect()
		{
			if (smartFox.IsConnected)
			{
				smartFox.Disconnect();
			}
		}

		public void CancelConnection(string reason)
		{
			if (connector != null)
			{
				connector.Cancel(reason);
			}
		}

		public void RegisterController(GameClientControllerBase controller)
		{
			this.gameClientControllers.Add(controller);
		}

		public void UnregisterController(GameClientControllerBase controller)
		{
			this.gameClientControllers.Remove(controller);
		}

		public void DispatchEvent(GameClientEventArgument argument)
		{
			foreach (GameClientControllerBase controller in this.gameClientControllers)
			{
				controller.HandleGameClientEvent(argument);
			}
		}

		/// <summary>
		/// If an attempt is still running, cancelling it already fires a failed ConnectionDone with
		/// this reason and replaces the instance; the freshly created instance is then replaced
		/// once more, and ConnectionLost follows.
		/// </summary>
		void OnSmartFoxConnectionLost(BaseEvent baseEvent)
		{
			CancelConnection((string)baseEvent.Params["reason"]);
			ResetSmartFox();
			DispatchEvent(new GameClientEventArgument(GameClientEvents.ConnectionLost, null, (string)baseEvent.Params["reason"]));
		}

		/// <summary>
		/// This also receives every extension response, including the server_ready command the
		/// connector waits for; the payload is passed on as a JSON string in DataObject, the
		/// command in Message, and Successful stays null.
		/// </summary>
		void OnSmartFoxExtensionResponse(BaseEvent baseEvent)
		{
			string command = (string)baseEvent.Params["cmd"];
			string data = ((SFSObject)baseEvent.Params["params"]).ToJson();
			Debug.Log("OnSmartFoxExtensionResponse. Command: " + command);
			Debug.Log("OnSmartFoxExtensionResponse. Data: " + data);
			DispatchEvent(new GameClientEventArgument(GameClientEvents.ExtensionResponse, null, command, data));
		}

		public void StartSendingGiftCode(string giftCode)
		{
			SFSObject data = new SFSObject();
			data.PutUtfString("gift_code", giftCode);
			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.GiftCode, data);
			smartFox.Send(request);
		}

		/// <summary>
		/// The JSON text is parsed into an SFSObject and nested under receipt, with store fixed at
		/// 0; StartPurchaseVerification instead sends the receipt as a plain string with a
		/// caller-chosen store and a gem amount.
		/// </summary>
		public void TestVerifyPurchaseGoogle(string json)
		{
			SFSObject data = new SFSObject();

			ISFSObject receipt = SFSObject.NewFromJsonData(json);
			
			data.PutInt("store", 0);
			data.PutSFSObject("receipt", receipt);
			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.InAppPurchaseVerification, data);
			smartFox.Send(request);
		}

		void MiscTest()
		{
		}

		public void StartPurchaseVerification(int platform, string verificationString, int amountOfGem)
		{
			SFSObject data = new SFSObject();

			data.PutInt("store", platform);
			data.PutUtfString("receipt", verificationString);
			data.PutInt("gem", amountOfGem);
			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.InAppPurchaseVerification, data);
			smartFox.Send(request);
		}

		public void StartGettingUserStatus()
		{
			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UserStatus, new SFSObject());
			Debug.Log("Start getting user status");
			smartFox.Send(request);
		}

		/// <summary>
		/// The house, attacker and defender upgrade senders build the same payload and differ only
		/// in the command; time is sent as a long.
		/// </summary>
		public void StartUpgradingHouse(int unitId, int gem, int gold, int wood, int stone, long time)
		{
			SFSObject data = new SFSObject();

			data.PutInt("unit_id", unitId);
			data.PutInt("gem", gem);
			data.PutInt("gold", gold);
			data.PutInt("wood", wood);
			data.PutInt("stone", stone);
			data.PutLong("time", time);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UpgradeHouse, data);
			smartFox.Send(request);
		}

		public void StartUpgradingAttacker(int unitId, int gem, int gold, int wood, int stone, long time)
		{
			SFSObject data = new SFSObject();

			data.PutInt("unit_id", unitId);
			data.PutInt("gem", gem);
			data.PutInt("gold", gold);
			data.PutInt("wood", wood);
			data.PutInt("stone", stone);
			data.PutLong("time", time);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UpgradeAttacker, data);
			smartFox.Send(request);
		}

		public void StartUpgradingDefender(int unitId, int gem, int gold, int wood, int stone, long time)
		{
			SFSObject data = new SFSObject();

			data.PutInt("unit_id", unitId);
			data.PutInt("gem", gem);
			data.PutInt("gold", gold);
			data.PutInt("wood", wood);
			data.PutInt("stone", stone);
			data.PutLong("time", time);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UpgradeDefender, data);
			smartFox.Send(request);
		}

		public void FinishUpgradingHouse(int unitId)
		{
			SFSObject data = new SFSObject();

			data.PutInt("unit_id", unitId);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UpgradeHouseFinish, data);
			smartFox.Send(request);
		}

		public void FinishUpgradingAttacker(int unitId)
		{
			SFSObject data = new SFSObject();

			data.PutInt("unit_id", unitId);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UpgradeAttackerFinish, data);
			smartFox.Send(request);
		}

		public void FinishUpgradingDefender(int unitId)
		{
			SFSObject data = new SFSObject();

			data.PutInt("unit_id", unitId);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UpgradeDefenderFinish, data);
			smartFox.Send(request);
		}

		/// <summary>
		/// The immediate-finish variants add a gem value to the unit id that the plain finish
		/// requests send.
		/// </summary>
		public void FinishUpgradingHouseImmediately(int unitId, int gem)
		{
			SFSObject data = new SFSObject();

			data.PutInt("unit_id", unitId);
			data.PutInt("gem", gem);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UpgradeHouseFinishImmediately, data);
			smartFox.Send(request);
		}

		public void FinishUpgradingAttackerImmediately(int unitId, int gem)
		{
			SFSObject data = new SFSObject();

			data.PutInt("unit_id", unitId);
			data.PutInt("gem", gem);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UpgradeAttackerFinishImmediately, data);
			smartFox.Send(request);
		}

		public void FinishUpgradingDefenderImmediately(int unitId, int gem)
		{
			SFSObject data = new SFSObject();

			data.PutInt("unit_id", unitId);
			data.PutInt("gem", gem);

			ExtensionRequest request = new ExtensionRequest(ExtensionCommands.UpgradeDefenderFinishImmediately, data);
			smartFox.Send(request);
		}
	}

	/// <summary>
	/// An attempt moves forward through these values: fetching the id, opening the socket, then
	/// logging in and waiting for server_ready; the connector never moves back.
	/// </summary>
	public enum ConnectionState
	{
		NotConnecting,
		GettingUserId,
		MakingNativeConnection,
		MakingManagedConnection
	}

	/// <summary>
	/// Drives one connection attempt through its stages and raises Finish with (true, userId) or
	/// (false, reason).
	/// </summary>
	class GameClientConnector
	{
		SmartFox smartFox;
		string host;
		int port;
		string gameZone;
		IUserIdGetter userIdGetter;
		string userId;
		const string ServerReadyEvent = "server_ready";

		public ConnectionState ConnectionState { get; private set; }

		public event Action<bool, string> Finish;

		public GameClientConnector()
		{
			this.ConnectionState = ConnectionState.NotConnecting;
		}

		/// <summary>
		/// Listeners are attached before the id fetch starts, and the handler subscribed to this
		/// object's own Finish detaches them and the getter subscription on any outcome, so the
		/// connector stops reacting once it has finished.
		/// </summary>
		public void StartConnecting(SmartFox smartFox, string host, int port, string gameZone, IUserIdGetter userIdGetter)
		{
			this.smartFox = smartFox;
			this.host = host;
			this.port = port;
			this.gameZone = gameZone;

			AddSmartFoxListener();
			this.Finish += (success, message) => { this.RemoveSmartFoxListener(); this.userIdGetter.Finish -= userIdGetter_Finish; };

			this.userIdGetter = userIdGetter;
			// Subscribing before StartGettingUserId means a getter that raises Finish
			// synchronously inside that call is still handled.
			userIdGetter.Finish += userIdGetter_Finish;
			this.ConnectionState = ConnectionState.GettingUserId;
			userIdGetter.StartGettingUserId();
		}

		/// <summary>
		/// Finish is never null here once StartConnecting has run, because the cleanup handler is
		/// always subscribed.
		/// </summary>
		public void Cancel(string reason)
		{
			Finish(false, reason);
		}

		/// <summary>
		/// On success the message is the user id, which is kept for the login parameters and for
		/// the final success report.
		/// </summary>
		void userIdGetter_Finish(bool success, string message)
		{
			if (success)
			{
				this.userId = message;
				this.ConnectionState = ConnectionState.MakingNativeConnection;
				smartFox.Connect(host, port);
			}
			else
			{
				if (this.Finish != null)
				{
					Finish(success, message);
				}
			}
		}

		/// <summary>
		/// After a successful socket connection, login is sent with an empty user name and
		/// password; the id travels in the parameters as user_id.
		/// </summary>
		void OnSmartFoxConnectionEvent(BaseEvent baseEvent)
		{
			if ((bool)baseEvent.Params["success"])
			{
				SFSObject ob = new SFSObject();
				ob.PutUtfString("user_id", userId);
				this.ConnectionState = ConnectionState.MakingManagedConnection;

				smartFox.Send(new LoginRequest("", "", gameZone, ob));
			}
			else
			{
				if (this.Finish != null)
				{
					this.Finish(false, "Can not connect to SmartFox server.");
				}
			}
		}

		/// <summary>
		/// A successful login does not finish the attempt; completion waits for the server_ready
		/// extension response.
		/// </summary>
		void OnSmartFoxLoginEvent(BaseEvent baseEvent) { }

		/// <summary>
		/// Other extension commands are ignored; the "as" cast yields null for a non-string cmd,
		/// which simply fails the comparison.
		/// </summary>
		void OnServerReady(BaseEvent baseEvent)
		{
			string command = baseEvent.Params["cmd"] as string;

			if (command == ServerReadyEvent)
			{
				if (this.Finish != null)
				{
					Finish(true, this.userId);
				}
			}
		}

		void OnSmartFoxLoginErrorEvent(BaseEvent baseEvent)
		{
			if (this.Finish != null)
			{
				this.Finish(false, "Login failure: " + baseEvent.Params["errorMessage"]);
			}
		}

		void AddSmartFoxListener()
		{
			smartFox.AddEventListener(SFSEvent.CONNECTION, OnSmartFoxConnectionEvent);
			smartFox.AddEventListener(SFSEvent.LOGIN, OnSmartFoxLoginEvent);
			smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnSmartFoxLoginErrorEvent);
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnServerReady);
		}

		void RemoveSmartFoxListener()
		{
			smartFox.RemoveEventListener(SFSEvent.CONNECTION, OnSmartFoxConnectionEvent);
			smartFox.RemoveEventListener(SFSEvent.LOGIN, OnSmartFoxLoginEvent);
			smartFox.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnSmartFoxLoginErrorEvent);
			smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnServerReady);
		}
	}

	/// <summary>
	/// An implementation starts fetching on StartGettingUserId and reports through Finish, passing
	/// (true, id) on success or (false, message) on failure.
	/// </summary>
	public interface IUserIdGetter
	{
		void StartGettingUserId();
		event Action<bool, string> Finish;
	}

	/// <summary>
	/// For ConnectionDone, Successful and Message carry the outcome and its text; ConnectionLost
	/// has a null Successful and the reason as Message; ExtensionResponse puts the command in
	/// Message and the JSON payload in DataObject.
	/// </summary>
	public class GameClientEventArgument
	{
		public string EventName { get; private set; }
		public bool? Successful { get; private set; }
		public string Message { get; private set; }
		public object DataObject { get; private set; }

		public GameClientEventArgument(string eventName, bool? successful = null, string message = null, object dataObject = null)
		{
			this.EventName = eventName;
			this.Successful = successful;
			this.Message = message;
			this.DataObject = dataObject;
		}
	}
}
