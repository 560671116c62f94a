/*
 * Scrolls the main texture offset with time along u, v or both, wrapping at 1.
 */
using System;
using UnityEngine;

[Serializable]
public class uv_water : MonoBehaviour
{
    public float scrollSpeed = 0.5f;
    public bool u;
    public bool v;

    public virtual void Update()
    {
        // At speed 0.5 a full cycle takes 1 s. At time 1.3, 1.3 % 1 gives 0.3.
        var dt = Time.time*2*scrollSpeed%1;
        // With u alone the offset is negated, so it scrolls the other way from the u-and-v case.
        if (u == true && v == true)
            renderer.material.SetTextureOffset("_MainTex", new Vector2(dt, dt));
        else if (u == true)
            renderer.material.SetTextureOffset("_MainTex", new Vector2(-dt, 0));
        else if (v == true)
            renderer.material.SetTextureOffset("_MainTex", new Vector2(0, dt));
    }

    public virtual void Main()
    {
    }
}
