/*
 * Forwards a skill purchase, given a skill id and a gem amount, to the shared GameClient. It
 * raises finishBuyingSkillHandler with the string payload when the BuySkill extension response
 * comes back, and ignores every other event.
 */
using UnityEngine;

namespace GameClient
{
	public class GameClientBuySkillController : GameClientControllerBase
	{
		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent finishBuyingSkillHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		public void StartBuyingSkill (int skillId, int gemAmount)
		{
			gameClient.StartBuyingSkill (skillId, gemAmount);
		}

		#region implemented abstract members of GameClientControllerBase
		internal override void HandleGameClientEvent (GameClientEventArgument argument)
		{
			if (argument.EventName == GameClient.GameClientEvents.ExtensionResponse) {
				switch (argument.Message) {
				case GameClient.ExtensionCommands.BuySkill:
					{
						finishBuyingSkillHandler.Invoke (argument.DataObject as string);
					}
					break;
				}
			}
		}
		#endregion
	}
}
