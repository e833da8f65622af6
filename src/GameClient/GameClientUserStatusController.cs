/*
 * Front end for a user's status data and for upgrades of three unit kinds: house, attacker and
 * defender. Every public method only forwards its arguments to the shared GameClient. Each server
 * reply comes back through HandleGameClientEvent, which maps one extension command name to one
 * UnityEvent. Each kind has three steps (start, finish and finish immediately), giving nine
 * upgrade commands plus the status request, each with its own handler wired in the inspector.
 */
using UnityEngine;

namespace GameClient
{
	public class GameClientUserStatusController : GameClientControllerBase
	{
		/// <summary>
		/// Receives the payload of the UserStatus response.
		/// </summary>
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent userStatusDataReceivedHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		/// <summary>
		/// Raised with the reply to a started upgrade; the attacker and defender fields below
		/// follow the same pattern.
		/// </summary>
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent upgradeHouseHandler =
			new GameClientControllerBase.GameClientControllerEvent ();
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent upgradeAttackerHandler =
			new GameClientControllerBase.GameClientControllerEvent ();
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent upgradeDefenderHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		/// <summary>
		/// Raised with the reply to an ordinary finish request for each unit kind.
		/// </summary>
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent upgradeHouseFinishHandler =
			new GameClientControllerBase.GameClientControllerEvent ();
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent upgradeAttackerFinishHandler =
			new GameClientControllerBase.GameClientControllerEvent ();
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent upgradeDefenderFinishHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		/// <summary>
		/// Raised with the reply to an immediate finish, which is sent together with a gem amount.
		/// </summary>
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent upgradeHouseFinishImmediatelyHandler =
			new GameClientControllerBase.GameClientControllerEvent ();
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent upgradeAttackerFinishImmediatelyHandler =
			new GameClientControllerBase.GameClientControllerEvent ();
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent upgradeDefenderFinishImmediatelyHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		public void StartGettingUserStatus ()
		{
			gameClient.StartGettingUserStatus ();
		}

		/// <summary>
		/// The gem, gold, wood and stone costs and the long time value go to GameClient unchanged;
		/// nothing is checked or deducted here.
		/// </summary>
		public void StartUpgradingHouse (int unitId, int gem, int gold, int wood, int stone, long time)
		{
			gameClient.StartUpgradingHouse (unitId, gem, gold, wood, stone, time);
		}

		public void StartUpgradingAttacker (int unitId, int gem, int gold, int wood, int stone, long time)
		{
			gameClient.StartUpgradingAttacker (unitId, gem, gold, wood, stone, time);
		}

		public void StartUpgradingDefender (int unitId, int gem, int gold, int wood, int stone, long time)
		{
			gameClient.StartUpgradingDefender (unitId, gem, gold, wood, stone, time);
		}

		/// <summary>
		/// Takes only the unit id, unlike the immediate variants below, which also carry a gem
		/// amount.
		/// </summary>
		public void FinishUpgradingHouse (int unitId)
		{
			gameClient.FinishUpgradingHouse (unitId);
		}

		public void FinishUpgradingAttacker (int unitId)
		{
			gameClient.FinishUpgradingAttacker (unitId);
		}

		public void FinishUpgradingDefender (int unitId)
		{
			gameClient.FinishUpgradingDefender (unitId);
		}

		/// <summary>
		/// The reply arrives under UpgradeHouseFinishImmediately, a command separate from the
		/// ordinary finish.
		/// </summary>
		public void FinishUpgradingHouseImmediately (int unitId, int gem)
		{
			gameClient.FinishUpgradingHouseImmediately (unitId, gem);
		}

		public void FinishUpgradingAttackerImmediately (int unitId, int gem)
		{
			gameClient.FinishUpgradingAttackerImmediately (unitId, gem);
		}

		public void FinishUpgradingDefenderImmediately (int unitId, int gem)
		{
			gameClient.FinishUpgradingDefenderImmediately (unitId, gem);
		}

		#region implemented abstract members of GameClientControllerBase

		/// <summary>
		/// Case order does not matter, since each command name maps to exactly one handler. Names
		/// not listed, and events other than ExtensionResponse, are dropped, and a DataObject that
		/// is not a string reaches listeners as null.
		/// </summary>
		internal override void HandleGameClientEvent (GameClientEventArgument argument)
		{
			if (argument.EventName == GameClient.GameClientEvents.ExtensionResponse) {
				switch (argument.Message) {
				case GameClient.ExtensionCommands.UserStatus:
					{
						userStatusDataReceivedHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.UpgradeHouseFinish:
					{
						upgradeHouseFinishHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.UpgradeDefenderFinish:
					{
						upgradeDefenderFinishHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.UpgradeAttackerFinish:
					{
						upgradeAttackerFinishHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.UpgradeHouseFinishImmediately:
					{
						upgradeHouseFinishImmediatelyHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.UpgradeDefenderFinishImmediately:
					{
						upgradeDefenderFinishImmediatelyHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.UpgradeAttackerFinishImmediately:
					{
						upgradeAttackerFinishImmediatelyHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.UpgradeHouse:
					{
						upgradeHouseHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.UpgradeDefender:
					{
						upgradeDefenderHandler.Invoke (argument.DataObject as string);
					}
					break;
				case GameClient.ExtensionCommands.UpgradeAttacker:
					{
						upgradeAttackerHandler.Invoke (argument.DataObject as string);
					}
					break;
				}
			}
		}
		#endregion

	}
}
