/*
 * Exercises the GameClient controllers end to end with no engine, against a GameServer on a free
 * loopback port. A test adds controllers to a GameObject and records what their private UnityEvent
 * fields report through Program.Listen. It then calls Pump, which runs Program.Frame until the
 * expected messages arrive or 1000 frames pass. xUnit runs the constructor before each test,
 * pointing the connector at that test's server, and runs Dispose after it. The server sends each
 * extension request's params back under the same command, so most assertions check the exact JSON
 * a controller sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using GameClient;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// GameClient is one shared instance, so the tests run one at a time; each has its own server
/// stand-in and leaves the client disconnected and its controllers destroyed.
/// </summary>
public class GameClientTests : IDisposable
{
	const string Zone = "TestZone";
	/// <summary>
	/// Port 0 lets the OS pick a free port, read back through server.Port; the field is not
	/// readonly because RestartServer replaces it.
	/// </summary>
	GameServer server = new GameServer(0, Zone);
	readonly GameObject game = new GameObject();
	readonly GameClientConnectorController connector;

	public GameClientTests()
	{
		// AddComponent runs the connector's Awake at once, before the settings below are assigned.
		connector = game.AddComponent<GameClientConnectorController>();
		connector.Host = "127.0.0.1";
		connector.Port = server.Port;
		connector.GameZone = Zone;
		connector.TestUserId = "user_1";
	}

	public void Dispose()
	{
		connector.Disconnect();
		game.SendMessage("OnDestroy");
		// Stop also closes every client socket the server still holds, so no connection outlives
		// the test.
		server.Stop();
	}

	/// <summary>
	/// The returned list gains one string each time the named event is invoked, and only catches
	/// invocations raised after this call.
	/// </summary>
	static List<string> Listen(MonoBehaviour component, string eventField)
	{
		List<string> received = new List<string>();
		Program.Listen(component, eventField, received.Add);
		return received;
	}

	/// <summary>
	/// Runs up to 1000 frames of 0.001 s deltaTime with a 2 ms sleep each, stopping as soon as done
	/// holds; the final assert fails the test if it never did.
	/// </summary>
	static void Pump(GameObject[] scene, Func<bool> done)
	{
		for (int i = 0; i < 1000 && !done(); i++)
		{
			Program.Frame(scene, 0.001f);
			Thread.Sleep(2);
		}
		Assert.True(done());
	}

	void Pump(Func<bool> done)
	{
		Pump(new[] { game }, done);
	}

	/// <summary>
	/// With a null getter and true, the connector logs in with its TestUserId; pumps until the
	/// success handler has fired once.
	/// </summary>
	List<string> Connect()
	{
		List<string> succeeded = Listen(connector, "connectSucceededHandler");
		connector.StartConnecting(null, true);
		Pump(() => succeeded.Count > 0);
		return succeeded;
	}

	/// <summary>
	/// The new server listens on a new free port, so the connector must be pointed at it before the
	/// next Connect.
	/// </summary>
	void RestartServer()
	{
		server.Stop();
		server = new GameServer(0, Zone);
		connector.Port = server.Port;
	}

	[Fact]
	public void ConnectLogsInWithTheTestUserId()
	{
		// Null here depends on the previous test's Dispose having disconnected, which clears the
		// current user ID.
		Assert.Null(GameClientHelper.CurrentUserId);
		Assert.Equal(new[] { "Logged in successfully. User ID: user_1" }, Connect());
		Assert.Equal("user_1", GameClientHelper.CurrentUserId);
	}

	[Fact]
	public void FailedUserIdIsReportedAndNothingConnects()
	{
		// With no test ID set, the getter handed in is used.
		connector.TestUserId = null;
		List<string> failed = Listen(connector, "connectFailedHandler");
		// No Pump follows, so this getter's failure is reported synchronously, inside
		// StartConnecting.
		connector.StartConnecting(new NewBehaviourScript.CustomUserIdGetter(), false);
		Assert.Equal(new[] { "THG" }, failed);
		Assert.False(connector.Connected);
	}

	[Fact]
	public void LostConnectionIsReportedAndCanConnectAgain()
	{
		// The connection controller is added and listened to before Connect, so the loss raised
		// after server.Stop is recorded.
		List<string> lost = Listen(game.AddComponent<GameClientConnectionController>(), "connectionLostHandler");
		Connect();
		server.Stop();
		Pump(() => lost.Count == 1);
		Assert.False(connector.Connected);
		// A stopped listener accepts no more connections, so a new server is needed to show the
		// client can reconnect after a loss.
		RestartServer();
		Connect();
	}

	[Fact]
	public void DisconnectEndsTheConnection()
	{
		Connect();
		connector.Disconnect();
		Assert.False(connector.Connected);
		Assert.Null(GameClientHelper.CurrentUserId);
	}

	[Fact]
	public void AchievementRepliesReachTheirHandlers()
	{
		GameClientAchievementController achievements = game.AddComponent<GameClientAchievementController>();
		List<string> all = Listen(achievements, "allAchievementsDataRecievedHandler");
		List<string> unclaimed = Listen(achievements, "numberOfUnclaimedAchievementsHandler");
		List<string> claimed = Listen(achievements, "achievementClaimationHandler");
		Connect();
		achievements.StartGettingAllAchievementsData();
		achievements.StartGettingNumberOfUnclaimedAchievements();
		achievements.StartClaimingAchievement(7);
		// The three requests go out back to back with no frames between them, so Pump waits on all
		// three counts together.
		Pump(() => all.Count == 1 && unclaimed.Count == 1 && claimed.Count == 1);
		// The claim's params come back unchanged, so this checks the JSON that
		// StartClaimingAchievement(7) sent.
		Assert.Equal("{\"achie_id\":7}", claimed[0]);
	}

	[Fact]
	public void BattleRepliesReachTheirHandlers()
	{
		GameClientBattleInformationController battle = game.AddComponent<GameClientBattleInformationController>();
		List<string> started = Listen(battle, "gameStartHandler");
		List<string> ended = Listen(battle, "gameEndHandler");
		Connect();
		battle.StartSendingStartGame(2, 1);
		// Worked mapping to the reply below: map 2 and mode 1, result 1, then gem 10, gold 20,
		// wood 30, stone 40, and the skill array {5, 6} arrives as an object keyed "0" and "1".
		battle.StartSendingEndGame(2, 1, 1, 10, 20, 30, 40, new[] { 5, 6 });
		Pump(() => started.Count == 1 && ended.Count == 1);
		Assert.Equal("{\"map\":{\"map_id\":2,\"mode\":1}}", started[0]);
		Assert.Equal("{\"result\":1,\"resources\":{\"gem\":10,\"gold\":20,\"wood\":30,\"stone\":40}," +
			"\"map\":{\"map_id\":2,\"mode\":1},\"skills\":{\"0\":5,\"1\":6}}", ended[0]);
	}

	[Fact]
	public void BoughtSkillReplyReachesItsHandler()
	{
		GameClientBuySkillController buySkill = game.AddComponent<GameClientBuySkillController>();
		List<string> bought = Listen(buySkill, "finishBuyingSkillHandler");
		Connect();
		// Skill 3 and cost 15 come back as skill_id and gem.
		buySkill.StartBuyingSkill(3, 15);
		Pump(() => bought.Count == 1);
		Assert.Equal("{\"skill_id\":3,\"gem\":15}", bought[0]);
	}

	[Fact]
	public void GiftCodeReplyReachesItsHandler()
	{
		GameClientGiftCodeController giftCode = game.AddComponent<GameClientGiftCodeController>();
		List<string> results = Listen(giftCode, "gifCodeResultHandler");
		Connect();
		giftCode.StartSendingGiftCode("CODE-1");
		Pump(() => results.Count == 1);
		Assert.Equal("{\"gift_code\":\"CODE-1\"}", results[0]);
	}

	[Fact]
	public void PurchaseVerificationSendsPlatformReceiptAndGems()
	{
		GameClientPurchaseVerifyController purchase = game.AddComponent<GameClientPurchaseVerifyController>();
		List<string> verified = Listen(purchase, "verificationHandler");
		Connect();
		// Store 1, the receipt string and 50 gems are sent; the server adds verified false to
		// every purchase_verify reply.
		purchase.StartVerification(1, "receipt-1", 50);
		Pump(() => verified.Count == 1);
		Assert.Equal("{\"store\":1,\"receipt\":\"receipt-1\",\"gem\":50,\"verified\":false}", verified[0]);
		// The Google path sends store 0, embeds the receipt as a JSON object rather than a string,
		// and sends no gem field.
		GameClient.GameClient.Current.TestVerifyPurchaseGoogle("{\"orderId\":\"A-1\"}");
		Pump(() => verified.Count == 2);
		Assert.Equal("{\"store\":0,\"receipt\":{\"orderId\":\"A-1\"},\"verified\":false}", verified[1]);
	}

	[Fact]
	public void UserStatusAndUpgradeRepliesEachReachTheirOwnHandler()
	{
		GameClientUserStatusController status = game.AddComponent<GameClientUserStatusController>();
		// Indexed by the unit ID sent with each request.
		List<string>[] replies = Array.ConvertAll(new[] { "userStatusDataReceivedHandler",
			"upgradeHouseHandler", "upgradeAttackerHandler", "upgradeDefenderHandler",
			"upgradeHouseFinishHandler", "upgradeAttackerFinishHandler", "upgradeDefenderFinishHandler",
			"upgradeHouseFinishImmediatelyHandler", "upgradeAttackerFinishImmediatelyHandler",
			"upgradeDefenderFinishImmediatelyHandler" }, handler => Listen(status, handler));
		Connect();
		status.StartGettingUserStatus();
		status.StartUpgradingHouse(1, 10, 20, 30, 40, 50);
		status.StartUpgradingAttacker(2, 10, 20, 30, 40, 50);
		status.StartUpgradingDefender(3, 10, 20, 30, 40, 50);
		status.FinishUpgradingHouse(4);
		status.FinishUpgradingAttacker(5);
		status.FinishUpgradingDefender(6);
		status.FinishUpgradingHouseImmediately(7, 70);
		status.FinishUpgradingAttackerImmediately(8, 80);
		status.FinishUpgradingDefenderImmediately(9, 90);
		Pump(() => Array.TrueForAll(replies, received => received.Count == 1));
		// Index 0 belongs to StartGettingUserStatus, which sends no unit_id, so the check starts
		// at 1.
		for (int unitId = 1; unitId < replies.Length; unitId++)
		{
			Assert.Equal(unitId, (int)JsonNode.Parse(replies[unitId][0])["unit_id"]);
		}
		Assert.Equal("{\"unit_id\":3,\"gem\":10,\"gold\":20,\"wood\":30,\"stone\":40,\"time\":50}", replies[3][0]);
		// The immediate finish sends only the unit ID and its gem cost, unlike the upgrade starts,
		// which also send gold, wood, stone and time.
		Assert.Equal("{\"unit_id\":8,\"gem\":80}", replies[8][0]);
	}

	[Fact]
	public void SceneScriptReportsSixBattlesThenAsksForTheUserStatus()
	{
		// LoadScene wires the scene script to the connector as the example does; only Start is
		// sent by hand, and the rest happens during the pumped frames.
		GameObject[] scene = Program.LoadScene("127.0.0.1", server.Port, Zone, "user_2");
		List<string> ended = Listen(scene[0].GetComponent<GameClientBattleInformationController>(), "gameEndHandler");
		List<string> status = Listen(scene[0].GetComponent<GameClientUserStatusController>(), "userStatusDataReceivedHandler");
		Program.Send(scene, "Start");
		Pump(scene, () => status.Count == 1);
		// By the time the status reply arrives, exactly six game-end replies must have been
		// received.
		Assert.Equal(6, ended.Count);
		// The same closing messages as Program.Main, sent before Dispose runs.
		Program.Send(scene, "OnApplicationQuit");
		Program.Send(scene, "OnDestroy");
	}

	[Fact]
	public void FrameCounterLogsRisingNumbers()
	{
		GameObject counter = new GameObject();
		counter.AddComponent<NewBehaviourScript1>();
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		// Debug.Log in the engine stub writes to Console, so redirecting Console.Out captures the
		// script's log; the original writer is restored before the assertion.
		Console.SetOut(log);
		for (int i = 0; i < 3; i++)
		{
			counter.SendMessage("Update");
		}
		Console.SetOut(console);
		// No Frame runs here, so Time.frameCount does not change while the script logs 1, 2 and 3.
		Assert.Equal(new[] { "1", "2", "3" }, log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
	}

	[Fact]
	public void StartConnectingChoosesTheTestIdOrTheGetter()
	{
		List<string> failed = Listen(connector, "connectFailedHandler");
		// A test ID of a single space is passed over: the getter is used and its failure is
		// reported.
		connector.TestUserId = " ";
		connector.StartConnecting(new NewBehaviourScript.CustomUserIdGetter(), true);
		Assert.Equal(new[] { "THG" }, failed);
		connector.TestUserId = "user_1";
		// With a null getter and false, StartConnecting throws a plain Exception even though a
		// test ID is set.
		Assert.Throws<Exception>(() => connector.StartConnecting(null, false));
		Connect();
		// Starting again while already connected throws InvalidOperationException.
		Assert.Throws<InvalidOperationException>(() => connector.StartConnecting(null, true));
	}

	[Fact]
	public void FailedAttemptsAreReportedAndLeaveTheClientAbleToConnect()
	{
		List<string> failed = Listen(connector, "connectFailedHandler");
		connector.GameZone = "OtherZone";
		// An unknown zone gives a loginError, reported to the failure handler with a Login failure
		// prefix.
		connector.StartConnecting(null, true);
		Pump(() => failed.Count == 1);
		Assert.Equal("Login failure: Zone OtherZone does not exist.", failed[0]);
		connector.GameZone = Zone;
		server.Stop();
		// With the server stopped the TCP connect is refused, which the SmartFox stub reports as a
		// failed CONNECTION event.
		connector.StartConnecting(null, true);
		Pump(() => failed.Count == 2);
		Assert.Equal("Can not connect to SmartFox server.", failed[1]);
		// A server that closes the connection while the client logs in.
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		connector.Port = ((IPEndPoint)silent.LocalEndpoint).Port;
		// The listener below accepts but never answers.
		connector.StartConnecting(null, true);
		using (TcpClient accepted = silent.AcceptTcpClient())
		{
			// The accepted socket is disposed only after the client reaches
			// MakingManagedConnection, so the close happens in that state.
			Pump(() => GameClient.GameClient.Current.ConnectionState == ConnectionState.MakingManagedConnection);
		}
		silent.Stop();
		Pump(() => failed.Count == 3);
		Assert.Equal("Connection closed by the server.", failed[2]);
		// The client must still connect after all three failures.
		RestartServer();
		Connect();
	}

	[Fact]
	public void AttemptTimesOutOnlyWhileMakingTheConnection()
	{
		List<string> failed = Listen(connector, "connectFailedHandler");
		LateUserIdGetter getter = new LateUserIdGetter();
		// The getter never finishes on its own, so three frames of 5 s each pass with no failure
		// reported.
		connector.StartConnecting(getter, false);
		for (int i = 0; i < 3; i++)
		{
			Program.Frame(new[] { game }, 5);
		}
		Assert.Empty(failed);
		getter.Succeed("user_3");
		// Finish is raised synchronously, and the connection proceeds in the background; SpinUntil
		// waits up to 5 s without running frames.
		Assert.True(SpinWait.SpinUntil(() => connector.Connected && server.ConnectionCount == 1, 5000));
		// One more 5-second frame, now while the connection is being made, exceeds the timeout and
		// reports it.
		Program.Frame(new[] { game }, 5);
		Assert.Equal(new[] { "Connection timed out." }, failed);
		// The abandoned attempt's connection is closed.
		Assert.True(SpinWait.SpinUntil(() => server.ConnectionCount == 0, 5000));
		// Reconnecting with the same getter wakes only the new attempt.
		List<string> succeeded = Listen(connector, "connectSucceededHandler");
		connector.StartConnecting(getter, false);
		getter.Succeed("user_4");
		Pump(() => succeeded.Count == 1);
		// SpinUntil returning false after 300 ms means the server never held more than one
		// connection in that time.
		Assert.False(SpinWait.SpinUntil(() => server.ConnectionCount > 1, 300));
	}

	/// <summary>
	/// Does nothing when started and finishes only when the test calls Succeed, so the test
	/// controls when the user ID arrives.
	/// </summary>
	class LateUserIdGetter : IUserIdGetter
	{
		public event Action<bool, string> Finish;

		public void StartGettingUserId()
		{
		}

		public void Succeed(string userId)
		{
			Finish(true, userId);
		}
	}
}
