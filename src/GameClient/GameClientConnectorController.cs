/*
 * Starts and supervises the server connection using the host, port and zone set in the inspector.
 * StartConnecting picks a user-id source and hands everything to the shared GameClient. Update
 * then watches ConnectionState and cancels an attempt that runs too long. The ConnectionDone event
 * finally lands in HandleGameClientEvent, which fires the success or failure UnityEvent.
 */
using System;
using UnityEngine;

namespace GameClient
{
	public class GameClientConnectorController : GameClientControllerBase
	{
		[SerializeField]
		private string host;
		[SerializeField]
		private int port;
		[SerializeField]
		private string gameZone;

		[SerializeField]
		private string testUserId = null;

		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent connectSucceededHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

		[SerializeField]
		private GameClientControllerBase.GameClientControllerEvent connectFailedHandler =
			new GameClientControllerBase.GameClientControllerEvent ();

        [SerializeField]
        private float connectionTimeOut = 5;
        /// <summary>
        /// Seconds spent in the current attempt; it is reset whenever the client is idle or getting
        /// the user id, so time spent obtaining the id is not counted.
        /// </summary>
        private float connectionTimeCounter = 0;

		public bool Connected {
			get {
				return gameClient.IsConnected;
			}
		}

		public int Port {
			get { return port; }
			set { port = value; }
		}

		public string GameZone {
			get { return gameZone; }
			set { gameZone = value; }
		}

		public string TestUserId {
			get { return testUserId; }
			set { testUserId = value; }
		}

		public string Host {
			get { return host; }
			set { host = value; }
		}


        private void Update()
        {
            if (gameClient.ConnectionState != ConnectionState.NotConnecting &&
                gameClient.ConnectionState != ConnectionState.GettingUserId)
            {
                connectionTimeCounter += Time.deltaTime;
                // With the default limit of 5 and a 60 fps frame time of about 0.0167 s, this
                // fires after roughly 300 frames; the counter is then cleared so the next attempt
                // gets the full limit.
                if (connectionTimeCounter >= connectionTimeOut)
                {
                    HandleConnectionTimeOut();
                    connectionTimeCounter = 0;
                }
            }
            else
            {
                connectionTimeCounter = 0;
            }
        }

        private void HandleConnectionTimeOut()
        {
            gameClient.CancelConnection("Connection timed out.");
        }

		public void StartConnecting (IUserIdGetter userIdGetter, bool useTestId)
		{
			if (Connected) {
				throw new System.InvalidOperationException (
					"Can not call StartConnecting when already connected.");
			}
			// The test id is used only when useTestId is true and TestUserId is not blank, and
			// then any userIdGetter passed in is ignored. A blank test id falls back to
			// userIdGetter.
			if (!string.IsNullOrWhiteSpace (TestUserId) && useTestId) {
				gameClient.StartConnecting (Host, Port, GameZone, new TestUserIdGetter (TestUserId));
			}
			else {
				if (userIdGetter == null) {
					throw new Exception (
						"userIdGetter can not be null when useTestId = false");
				}
				gameClient.StartConnecting (Host, Port, GameZone,userIdGetter);
			}
		}

		#region implemented abstract members of GameClientControllerBase
		internal override void HandleGameClientEvent (GameClientEventArgument argument)
		{
			if (argument.EventName == GameClient.GameClientEvents.ConnectionDone) {
				// Any value other than true goes to the failure handler; both handlers receive the
				// event's Message.
				if (argument.Successful == true) {
					connectSucceededHandler.Invoke (argument.Message);
				
				} else {
					connectFailedHandler.Invoke (argument.Message);
				}
			}
		}
		#endregion

        public void Disconnect()
        {
            gameClient.Disconnect();
        }
	}

	/// <summary>
	/// Feeds a fixed user id to GameClient. It raises Finish synchronously inside
	/// StartGettingUserId, so a subscriber must be attached before that call.
	/// </summary>
	class TestUserIdGetter : IUserIdGetter
	{
		private string userId;

		#region IUserIdGetter implementation
		public event System.Action<bool, string> Finish;

		public void StartGettingUserId ()
		{
			Finish (true, userId);
		}
		#endregion

		public TestUserIdGetter (string testUserId)
		{
			this.userId = testUserId;
		}
	}
}
