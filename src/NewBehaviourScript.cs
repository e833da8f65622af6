/*
 * Test script that connects with the connector's test user id on Start and, once connected, sends
 * six end-game reports and requests user status.
 */
using System;
using UnityEngine;

using GameClient;

class NewBehaviourScript : MonoBehaviour {
    [SerializeField]
    GameClientConnectorController gameClientConnectorController;

    public void Start() {
        // Passing null works only when the connector's TestUserId is not blank; otherwise
        // StartConnecting throws because no getter is given.
        gameClientConnectorController.StartConnecting(null, true);
    }

	public void HandleConnectionSucceeded (string message)
	{
        Debug.Log(message);

        for (int i = 0; i < 6; i ++)
        {
            // GetComponent needs a GameClientBattleInformationController on this same GameObject.
            // Each pass sends all zeros with usedSkills {1, 0, 0}.
            this.GetComponent<GameClientBattleInformationController>().StartSendingEndGame(0, 0, 0, 0, 0, 0, 0, new int[3] { 1, 0, 0 });
        }

        this.GetComponent<GameClientUserStatusController>().StartGettingUserStatus();
    }

	public void HandleConnectionFailed (string message)
	{
		Debug.Log ("Connection Failed. Reason: " + message);
	}

	public void HandleConnectionLost (string reason)
	{
		Debug.Log ("Connection lost. Reason: " + reason);
	}

	public void HandlePurchaseVerification(string response)
	{
		Debug.Log ("Handled purchase verification, response: " + response);
	}

	/// <summary>
	/// Always reports failure with a fixed string, and checks Finish for null before raising it.
	/// </summary>
	public class CustomUserIdGetter : IUserIdGetter
	{

		#region IUserIdGetter implementation
		public event Action<bool, string> Finish;

		public void StartGettingUserId ()
		{
            Debug.Log("Getting user's ID :D");
			if (Finish != null) {
				Finish (false, "THG");
			}
		}
		#endregion


	}
}
