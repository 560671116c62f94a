/*
 * Checks that the request priority queue hands out requests by priority, highest first, and keeps
 * push order among requests of equal priority.
 */
using Xunit;

public class NetworkRulesTests
{
	/// <summary>
	/// Only the priority and the response id are set; the id serves as a label for reading back the
	/// pop order.
	/// </summary>
	static NetworkManager.APIRequest Req(NetworkManager.RequestPriority p, string id)
	{
		return new NetworkManager.APIRequest { priority = p, responseID = id };
	}

	[Fact]
	public void PriorityQueueHandsOutHigherPriorityFirstAndKeepsArrivalOrderWithinAPriority()
	{
		var queue = new NetworkManager.PriorityQueue();
		queue.Push(Req(NetworkManager.RequestPriority.Low, "cover"));
		queue.Push(Req(NetworkManager.RequestPriority.Normal, "store"));
		queue.Push(Req(NetworkManager.RequestPriority.High, "urgent"));
		queue.Push(Req(NetworkManager.RequestPriority.Normal, "books"));
		queue.Push(Req(NetworkManager.RequestPriority.Low, "thumbnail"));

		var order = new System.Collections.Generic.List<string>();
		while (queue.Count() > 0) order.Add(queue.Pop().responseID);
		// High "urgent" comes out first, then both Normal requests in push order, then both Low
		// ones, so ties are never reordered.
		Assert.Equal(new[] { "urgent", "store", "books", "cover", "thumbnail" }, order);
	}
}
