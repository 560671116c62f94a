/*
 * Logs the seeded user in through the network manager and checks the one reply's session, store,
 * user and verified fields.
 */
using System.Collections;
using System.Collections.Generic;
using Xunit;

public class ServerTests
{
	[Fact]
	public void TheSeededUserLogsInThroughNetworkManagerAndGetsSessionStoreAndUser()
	{
		using (Harness h = new Harness())
		{
			var replies = new List<NetworkManager.APIResponse>();
			// Both callbacks feed one list, so Assert.Single also fails on an error reply or on a
			// second reply.
			AppManager.instance.NetworkManager().Login("reader@example.com", "secret", new ResponseCallback(replies.Add), new ResponseCallback(replies.Add));
			h.App.RunUntilIdle();

			Hashtable reply = (Hashtable)Assert.Single(replies).result;
			Assert.Equal(1, h.State.UserBySession((string)reply["sessionKey"]).UserID);
			Assert.Equal("1", reply["storeID"].ToString());
			Assert.Equal("1", reply["userID"].ToString());
			Assert.Equal(true, reply["verified"]);
		}
	}
}
