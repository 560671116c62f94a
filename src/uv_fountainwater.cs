/*
 * Scrolls the main texture offset along u, v or both with time; with neither flag set, nothing
 * moves.
 */
using System;
using UnityEngine;

[Serializable]
public class uv_fountainwater : MonoBehaviour
{
    public float scrollSpeed = 0.5f;
    public bool u;
    public bool v;

    public virtual void Update()
    {
        // The offset wraps at 0.006. At speed 0.5 and time 1.0, 0.5 % 0.006 gives 0.002.
        var dt = Time.time*scrollSpeed%0.006f;
        if (u == true && v == true)
            renderer.material.SetTextureOffset("_MainTex", new Vector2(dt, dt));
        else if (u == true)
            renderer.material.SetTextureOffset("_MainTex", new Vector2(dt, 0));
        else if (v == true)
            renderer.material.SetTextureOffset("_MainTex", new Vector2(0, dt));
    }

    public virtual void Main()
    {
    }
}
