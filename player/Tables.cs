// The start's scene and prefab tables: the root objects each Unity scene held and the prefabs the scripts load,
// with the components, children, layers and inspector fields that the scripts read on them.
using System;
using UnityEngine;

public static class Tables
{
	// Layers the scripts test: 8 store objects, 9 books and the buttons on shelves, 10 slots, 11 the floor.
	const int Items = 8, Books = 9, Slots = 10, Floor = 11;

	public static void Register()
	{
		Engine.RegisterScene("MainMenu", () => new GameObject("AppManager").AddComponent<AppManager>());
		Engine.RegisterScene("LoadingView", () => new GameObject("LoadingViewController").AddComponent<LoadingViewController>());
		Engine.RegisterScene("StoreView", StoreView);
		Engine.RegisterScene("BookSearchView", BookSearchView);

		Engine.RegisterPrefab("MainController", () => Obj("MainController", 0, typeof(Camera), typeof(CharacterController), typeof(CameraControl)));
		// the four store layouts of the store selection, with the sizes it gives them
		Vector2[] sizes = { new Vector2(20, 14), new Vector2(15, 10), new Vector2(15, 10), new Vector2(20, 15) };
		for (int i = 1; i <= 4; i++)
		{
			string env = "Env" + i, template = "Template" + i;
			Vector2 size = sizes[i - 1];
			Engine.RegisterPrefab("Environments/" + env, () => Obj(env, 0, typeof(MeshRenderer)));
			Engine.RegisterPrefab("Stores/" + template, () =>
			{
				GameObject g = Obj(template, 0, typeof(StoreProperty));
				StoreProperty store = g.GetComponent<StoreProperty>();
				store.storeSize = size;
				store.invalidGrids = new Vector2[0];
				// the reading-session board on the wall
				GameObject board = Child(g, "ReadingBoard", typeof(BoxCollider), typeof(CommunityBoardObject));
				board.layer = Items;
				board.transform.position = new Vector3(-size.x * 0.2f, 1.5f, 0);
				return g;
			});
		}
		Engine.RegisterPrefab("BSF003", () =>
		{
			GameObject g = Solid("BSF003", Items, new Vector3(1.6f, 2, 0.4f), typeof(BookshelfProperty));
			g.GetComponent<BookshelfProperty>().sizeInGrid = new Vector2(4, 1);
			Child(g, "TitlePlane", typeof(MeshRenderer)).transform.localScale = new Vector3(1, 1, 0.25f);
			return g;
		});
		// a bookshelf whose slots hold several books
		Engine.RegisterPrefab("BSF012", () =>
		{
			GameObject g = Solid("BSF012", Items, new Vector3(1.6f, 2, 0.4f), typeof(BookshelfProperty));
			BookshelfProperty shelf = g.GetComponent<BookshelfProperty>();
			shelf.sizeInGrid = new Vector2(4, 1);
			shelf.bAllowMultipleBooks = true;
			Child(g, "TitlePlane", typeof(MeshRenderer)).transform.localScale = new Vector3(1, 1, 0.25f);
			return g;
		});
		Engine.RegisterPrefab("FRM001", () =>
		{
			GameObject g = Solid("FRM001", Items, new Vector3(0.8f, 0.6f, 0.05f), typeof(RenvirioObjectProperty), typeof(WallObjectProperty));
			g.GetComponent<RenvirioObjectProperty>().sizeInGrid = new Vector2(2, 1);
			g.GetComponent<WallObjectProperty>().title = "Wall Frame";
			return g;
		});
		// the shop's other items: objects of a grid footprint (width x depth cells of 0.4)
		foreach (string[] item in new[] { new[] { "CHR001", "1" }, new[] { "SOF001", "2" } })
			Engine.RegisterPrefab(item[0], () =>
			{
				int width = int.Parse(item[1]);
				GameObject g = Solid(item[0], Items, new Vector3(0.4f * width, 0.8f, 0.4f), typeof(RenvirioObjectProperty));
				g.GetComponent<RenvirioObjectProperty>().sizeInGrid = new Vector2(width, 1);
				return g;
			});
		Engine.RegisterPrefab("Items/Book", () =>
		{
			GameObject g = Solid("Book", Books, new Vector3(0.24f, 0.03f, 0.3f), typeof(BookProperty));
			BookProperty book = g.GetComponent<BookProperty>();
			book.frontObj = Child(g, "front", typeof(MeshRenderer), typeof(MeshFilter));
			book.backObj = Child(g, "back", typeof(MeshRenderer), typeof(MeshFilter));
			Child(g, "sparkles", typeof(ParticleEmitter));
			return g;
		});
		Engine.RegisterPrefab("Items/BigBook", () => Solid("BigBook", 0, new Vector3(0.24f, 0.03f, 0.3f)));
		Engine.RegisterPrefab("SlotBounds", () => Solid("SlotBounds", Slots, Vector3.one, typeof(SlotInterface)));
		Engine.RegisterPrefab("EditButton", () => Solid("EditButton", Books, new Vector3(0.2f, 0.01f, 0.2f), typeof(ButtonOnObject)));
		Engine.RegisterPrefab("DeleteButton", () => Solid("DeleteButton", Books, new Vector3(0.2f, 0.01f, 0.2f), typeof(ButtonOnObject)));
		Engine.RegisterPrefab("ReviewIcon", () =>
		{
			GameObject g = Obj("ReviewIcon", 0, typeof(ReviewIcon));
			GameObject[] icons = new GameObject[6];
			for (int i = 0; i < icons.Length; i++) icons[i] = Child(g, i == 0 ? "Tag" : "Star" + i, typeof(MeshRenderer));
			g.GetComponent<ReviewIcon>().reviewIcon = icons;
			return g;
		});
		Engine.RegisterPrefab("PlaceHolder", () =>
		{
			GameObject g = Solid("PlaceHolder", Items, Vector3.one, typeof(RenvirioObjectProperty));
			g.transform.localScale = new Vector3(0.4f, 0.4f, 1);
			g.transform.localEulerAngles = new Vector3(90, 0, 0);
			return g;
		});
		Engine.RegisterPrefab("GridPlane", () => Obj("GridPlane", 0, typeof(MeshRenderer)));
		Engine.RegisterPrefab("boastParticle", () => Obj("boastParticle", 0, typeof(ParticleEmitter)));
		Engine.RegisterPrefab("ebookIcon2", () => Obj("ebookIcon2", 0, typeof(MeshRenderer)));
	}

	/// <summary>The store scene: the scene manager with its inspector fields, the second camera and what the scripts Find.</summary>
	static void StoreView()
	{
		GameObject cover = Obj("LargeCover", 0, typeof(MeshRenderer));
		cover.renderer.sharedMaterial = new Material { name = "LargeCover (cutout)" };
		cover.renderer.sharedMaterial.SetFloat("_Cutoff", 0.5f);

		GameObject floor = Obj("floor", Floor, typeof(BoxCollider));
		floor.transform.position = new Vector3(-4, 0, -4);
		floor.GetComponent<BoxCollider>().size = new Vector3(8, 0.1f, 8);

		// the store's walls about the floor, which the camera's CharacterController stops at
		foreach (Vector3 at in new[] { new Vector3(-4, 5, -8.1f), new Vector3(-4, 5, 0.1f), new Vector3(-8.1f, 5, -4), new Vector3(0.1f, 5, -4) })
		{
			GameObject wall = Obj("wall", 0, typeof(BoxCollider));
			wall.transform.position = at;
			wall.GetComponent<BoxCollider>().size = at.x == -4 ? new Vector3(8, 10, 0.2f) : new Vector3(0.2f, 10, 8);
		}

		GameObject roof = Obj("RoofStructure", 0);
		roof.transform.position = new Vector3(-4, 3, -4);
		Child(roof, "Roof", typeof(MeshRenderer));

		SceneManager scene = Obj("SceneManager", 0, typeof(SceneManager)).GetComponent<SceneManager>();
		scene.SecondCameraView = new RenderTexture(512, 512, 24) { name = "SecondCameraView" };
		scene.secondCamera = Obj("SecondCamera", 0, typeof(Camera), typeof(SecondCameraControl)).camera;
		scene.secondCamera.targetTexture = scene.SecondCameraView;
		scene.ObjectSelected = new Material { name = "ObjectSelected" };
		scene.ObjectOverlapped = new Material { name = "ObjectOverlapped" };
		scene.addTexture = Art("slot_add");
		scene.addOKTexture = Art("slot_add_ok");
		scene.addNoTexture = Art("slot_add_no");
		scene.addSwitchTexture = Art("slot_add_switch");
	}

	/// <summary>The book search scene: three shelves of nine books, 2 units apart on x (the current page, the previous at +x,
	/// the next at -x), and the main camera facing -z with BookSearchControl.</summary>
	static void BookSearchView()
	{
		float[] at = { 0, 2, -2 };
		GameObject[] shelves = new GameObject[3];
		for (int s = 0; s < 3; s++)
		{
			shelves[s] = Obj("Bookshelf" + s, 0, typeof(BookSearchShelf));
			shelves[s].transform.position = new Vector3(at[s], 0, 0);
			GameObject[] books = new GameObject[9];
			for (int i = 0; i < 9; i++)
			{
				GameObject g = books[i] = Solid("Book" + i, Books, new Vector3(0.25f, 0.35f, 0.05f), typeof(BookSearchBook), typeof(ButtonOnObject));
				BookSearchBook book = g.GetComponent<BookSearchBook>();
				book.FrontObject = Child(g, "Front", typeof(MeshRenderer));
				book.BackObject = Child(g, "Back", typeof(MeshRenderer));
				book.InfoPlate = Child(g, "InfoPlate", typeof(MeshRenderer));
				book.InfoPlate.transform.localScale = new Vector3(0.6f, 0.7f, 0.01f);
				GameObject pick = Solid("BookPickButton", Books, Vector3.one, typeof(ButtonOnObject));
				pick.transform.parent = g.transform;
				pick.transform.localScale = new Vector3(0.15f, 1, 0.15f);
				Child(g, "ebookIcon", typeof(MeshRenderer));
				g.transform.parent = shelves[s].transform;
				g.transform.localPosition = new Vector3(0.66f * (1 - i % 3), 0.9f * (1 - i / 3), 0);
			}
			shelves[s].GetComponent<BookSearchShelf>().Books = books;
		}
		GameObject camera = Obj("MainCamera", 0, typeof(Camera), typeof(BookSearchControl));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, 3);
		camera.transform.rotation = Quaternion.Euler(0, 180, 0);
		camera.GetComponent<BookSearchControl>().Bookshelves = shelves;
	}

	static GameObject Obj(string name, int layer, params Type[] components)
	{
		GameObject g = new GameObject(name, components);
		g.layer = layer;
		return g;
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject g = Obj(name, parent.layer, components);
		g.transform.parent = parent.transform;
		return g;
	}

	/// <summary>An object with a renderer and a box collider of the given size (plus the given components).</summary>
	static GameObject Solid(string name, int layer, Vector3 size, params Type[] components)
	{
		GameObject g = Obj(name, layer, typeof(MeshRenderer), typeof(BoxCollider));
		foreach (Type t in components) g.AddComponent(t);
		g.GetComponent<BoxCollider>().size = size;
		return g;
	}

	/// <summary>Placeholder art from src/Resources when it is there, else a blank texture of that name.</summary>
	static Texture2D Art(string name)
	{
		return Resources.Load(name, typeof(Texture2D)) as Texture2D ?? new Texture2D(4, 4) { name = name };
	}
}
