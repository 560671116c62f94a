/*
 * Checks the store camera's gestures: birds-eye orbit and zoom, opening a shelf by a tap or by
 * zooming past the limit, panning, dollying and swiping between shelves, and the 3D toggle. The
 * helpers measure from the main controller's transform. Orbit is the distance to a point above the
 * floor's centre, and Facing gives a level distance to an object and the cosine between the
 * camera's forward and that direction. TapOn enters the store and opens a shelf or the wall frame,
 * asserting the shelf view, the name in the top bar and a square view.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>The store's gestures: birds-eye look-around, a shelf opened and walked, the 3D button, the wall frame.</summary>
public class CameraTests
{
	const string Shelf = "Template1(Clone)/My All-Time Bests";
	const string Title = "My All-Time Bests";
	const string ThreeD = "click 800 25";

	static Transform Cam() { return GameObject.Find("MainController(Clone)").transform; }

	static SceneMode Mode() { return SceneManager.instance.GetCurrentMode(); }

	/// <summary>The camera's distance to the point it orbits, 0.8 above the floor's centre.</summary>
	static float Orbit() { return Vector3.Distance(Cam().position, GameObject.Find("floor").collider.bounds.center + new Vector3(0, 0.8f, 0)); }

	/// <summary>The camera's level distance to the object and how squarely it looks at it (1: straight at it).</summary>
	static float Facing(string path, out float distance)
	{
		Vector3 to = GameObject.Find(path).collider.bounds.center - Cam().position;
		// Zeroing y keeps the camera's height out of the distance and the direction.
		to.y = 0;
		distance = to.magnitude;
		// A dot product of unit vectors is the cosine of the angle, so the 0.99 used below allows
		// about 8 degrees.
		return Vector3.Dot(Cam().forward, to.normalized);
	}

	/// <summary>Enters the store and taps the object: the camera ends squarely before it and the top bar shows its name.</summary>
	static float TapOn(Harness h, string path)
	{
		h.EnterStore("reader@example.com");
		Assert.Contains("\"Reader's Corner\"", h.App.Screen());
		// Pick the object, tap, let the move run 60 frames, then a bare pick.
		string screen = h.Do("pick Template1(Clone)/" + path, "click 500 400", "wait 60", "pick");
		Assert.Equal(SceneMode.BookshelfView, Mode());
		Assert.Contains("\"" + path + "\"", screen);
		Assert.DoesNotContain("\"Reader's Corner\"", screen);
		float distance;
		Assert.True(Facing("Template1(Clone)/" + path, out distance) > 0.99f);
		return distance;
	}

	[Fact]
	public void InBirdsEyeADragOrbitsAndAPinchZoomsWithinTheLimits()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			Assert.Equal(SceneMode.BirdsEye, Mode());
			float far = Orbit();
			float yaw = Cam().eulerAngles.y;

			h.Do("drag 300 400 600 400");
			Assert.InRange(Cam().eulerAngles.y - yaw, 20, 26);	// 0.1° a pixel, held to 180 ± 25
			// The orbit radius stays the same to one decimal while yawing.
			Assert.Equal(far, Orbit(), 1);

			h.Do("pinch 512 400 100 400");
			float nearer = Orbit();
			// The first pinch brings the camera 4 to 6 units nearer.
			Assert.InRange(far - nearer, 4, 6);
			h.Do("pinch 512 400 100 400", "pinch 512 400 100 400", "pinch 512 400 100 400");
			// Three more pinches stop at half the starting distance, to zero decimals, so the zoom
			// is held there.
			Assert.Equal(far / 2, Orbit(), 0);
			Assert.Equal(SceneMode.BirdsEye, Mode());
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void SpreadingAgainAfterTheZoomLimitOverAShelfOpensIt()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			// Three pinches reach the zoom limit with Summer Reading picked, yet the mode stays
			// birds-eye.
			h.Do("pick Template1(Clone)/Summer Reading", "pinch 512 400 100 400", "pinch 512 400 100 400", "pinch 512 400 100 400");
			Assert.Equal(SceneMode.BirdsEye, Mode());
			// A fourth at the limit opens the picked shelf.
			string screen = h.Do("pinch 512 400 100 400", "wait 60");
			Assert.Equal(SceneMode.BookshelfView, Mode());
			Assert.Contains("\"Summer Reading\"", screen);
		}
	}

	[Fact]
	public void ATapOnAShelfMovesTheCameraToItAndTheTitleBecomesItsSelection()
	{
		using (Harness h = new Harness())
		{
			// The camera stops 1 to 2 units before the shelf.
			Assert.InRange(TapOn(h, Title), 1, 2);
			Assert.Contains("\n" + Shelf + "/Review3  layer", h.App.SceneText());	// the owner's review of a book on it shows its icon from the store's load
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void InShelfViewADragPansAPinchDolliesAndASwipeGoesToTheNextShelf()
	{
		using (Harness h = new Harness())
		{
			TapOn(h, Title);
			Vector3 at = Cam().position;
			h.Do("drag 500 400 500 100");
			// A 300-pixel upward drag lowers the camera by more than 0.8.
			Assert.True(Cam().position.y < at.y - 0.8f, at + " -> " + Cam().position);
			float before, after;
			Facing(Shelf, out before);
			h.Do("pinch 512 400 100 400");
			Facing(Shelf, out after);
			// A pinch dollies 0.5 to 1.2 units closer.
			Assert.InRange(before - after, 0.5f, 1.2f);

			// A rightward swipe goes on to Summer Reading; the leftward one after it comes back.
			string screen = h.Do("drag 300 400 600 400", "wait 60");
			Assert.Equal(SceneMode.BookshelfView, Mode());
			Assert.Contains("\"Summer Reading\"", screen);
			Assert.True(Facing("Template1(Clone)/Summer Reading", out after) > 0.99f);
			screen = h.Do("drag 600 400 300 400", "wait 60");
			Assert.Contains("\"My All-Time Bests\"", screen);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void InShelfViewAClosingPinchAfterTheLimitGoesBackToBirdsEye()
	{
		using (Harness h = new Harness())
		{
			TapOn(h, Title);
			float before, after;
			Facing(Shelf, out before);
			// The reversed pinch moves the camera 0.5 to 1.2 units back.
			h.Do("pinch 512 400 400 100");
			Facing(Shelf, out after);
			Assert.InRange(after - before, 0.5f, 1.2f);
			// back until the wall stops it, then one more closing pinch
			int pinches = 1;
			// One more pinch each round while the view is still the shelf, nine at most; 4 to 8
			// must flip it to birds-eye.
			for (; Mode() == SceneMode.BookshelfView && pinches < 9; pinches++) h.Do("pinch 512 400 400 100");
			Assert.InRange(pinches, 4, 8);
			Assert.Contains("\"Reader's Corner\"", h.Do("wait 60"));
			Assert.Equal(SceneMode.BirdsEye, Mode());
		}
	}

	[Fact]
	public void TheThreeDButtonGoesFromTheLastShelfToBirdsEyeAndBack()
	{
		using (Harness h = new Harness())
		{
			TapOn(h, Title);

			string screen = h.Do(ThreeD, "wait 60");
			Assert.Equal(SceneMode.BirdsEye, Mode());
			Assert.Contains("\"Reader's Corner\"", screen);
			// An 8 by 8 floor gives √128 ≈ 11.31, and × 1.8 ≈ 20.36, matched to one decimal.
			Assert.Equal(Math.Sqrt(8 * 8 * 2) * 1.8, Orbit(), 1);	// the birds-eye pose: the floor's diagonal × 1.8 away

			// A second press returns to the shelf that was open.
			screen = h.Do(ThreeD, "wait 60");
			Assert.Equal(SceneMode.BookshelfView, Mode());
			Assert.Contains("\"My All-Time Bests\"", screen);
		}
	}

	[Fact]
	public void ATapOnTheWallFrameFocusesTheCameraOnIt()
	{
		using (Harness h = new Harness())
		{
			// The wall frame ends about 1 unit away, to zero decimals.
			Assert.Equal(1, TapOn(h, "Wall Frame"), 1);
		}
	}

	[Fact]
	public void AClickOnATextThatIsNotShownSaysSoAndTheRunGoesOn()
	{
		using (Harness h = new Harness())
		{
			// A click on text that isn't drawn returns a can't line instead of failing, and the
			// login after it still reaches the loading scene.
			Assert.Equal("can't: nothing drawn holds \"Nowhere\"\n", h.Do("click Nowhere"));
			h.LogIn("reader@example.com");
			h.FramesUntil("LoadingView");
		}
	}
}
