// The start's scene and prefab tables: the root objects each Unity scene held and the prefabs the scripts load,
// with the components, children, layers and inspector fields that the scripts read on them.
using UnityEngine;

public static class Tables
{
	public static void Register()
	{
		Engine.RegisterScene("MainMenu", () => new GameObject("AppManager").AddComponent<AppManager>());
	}
}
