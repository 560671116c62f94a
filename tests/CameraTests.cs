using UnityEngine;
using Xunit;

/// <summary>The store's gestures: birds-eye look-around, a shelf opened and walked, the 3D button, the wall frame.</summary>
public class CameraTests
{
	const string Shelf = "Template1(Clone)/My All-Time Bests";

	static Transform Cam() { return GameObject.Find("MainController(Clone)").transform; }

	static SceneMode Mode() { return SceneManager.instance.GetCurrentMode(); }

	[Fact]
	public void ATapOnAShelfMovesTheCameraToItAndTheTitleBecomesItsSelection()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			Assert.Contains("\"Reader's Corner\"", h.App.Screen());
			string screen = h.Do("pick " + Shelf, "click 500 400", "wait 60");

			Assert.Equal(SceneMode.BookshelfView, Mode());
			Assert.Contains("\"My All-Time Bests\"", screen);
			Assert.DoesNotContain("\"Reader's Corner\"", screen);
			Vector3 shelf = GameObject.Find(Shelf).collider.bounds.center;
			// in front of the shelf (at the height its first slot gives), looking at it
			Vector3 toShelf = shelf - Cam().position;
			toShelf.y = 0;
			Assert.InRange(toShelf.magnitude, 1, 2);
			Assert.True(Vector3.Dot(Cam().forward, toShelf) > 0.9f * toShelf.magnitude);
			Assert.Empty(Engine.Errors);
		}
	}
}
