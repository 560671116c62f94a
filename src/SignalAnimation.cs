/*
 * Cycles a traffic-light texture on this object's material on a 15-second loop: red for 5 s, green
 * until 10 s, then blinking until 15 s. At 15 s it returns to red and zeroes the timer. The green
 * and off textures are loaded once in Awake.
 */
using System;
using UnityEngine;

[Serializable]
public class SignalAnimation : MonoBehaviour
{
    /// <summary>
    /// timeLapse keeps counting across stages. Each threshold is the time since the last reset, not
    /// the length of one stage.
    /// </summary>
    private stage currentStage = stage.Red;
    private float timeLapse;

    private Texture2D redTexture;
    private Texture2D greenTexture;
    private Texture2D offTexture;

    public virtual void Awake()
    {
        // Red is whatever texture the material has at start, and it is restored at each reset.
        redTexture = (Texture2D) transform.renderer.material.mainTexture;
        greenTexture = (Texture2D) Resources.Load("Stores/traffic light_green");
        offTexture = (Texture2D) Resources.Load("Stores/traffic light_off");
    }

    public virtual void Update()
    {
        timeLapse += Time.deltaTime;

        switch (currentStage)
        {
            case stage.Red:
                if (timeLapse > 5)
                {
                    currentStage = stage.Green;
                    transform.renderer.material.mainTexture = greenTexture;
                }
                break;
            case stage.Green:
                if (timeLapse > 10)
                {
                    currentStage = stage.Blink;
                    transform.renderer.material.mainTexture = offTexture;
                }
                break;
            case stage.Blink:
                {
                    // Half-second steps alternate. At 10.7 s the step is 21 (odd), so green shows;
                    // at 11.2 s it is 22 (even), so off shows.
                    int x = (int)(timeLapse / 0.5f);//by 0.5 sec
                    x = x % 2;
                    if (x == 0)
                        transform.renderer.material.mainTexture = offTexture;
                    else
                        transform.renderer.material.mainTexture = greenTexture;

                    // This check runs after the blink texture is set, so the reset frame ends on
                    // red.
                    if (timeLapse > 15)
                    {
                        transform.renderer.material.mainTexture = redTexture;
                        currentStage = stage.Red;
                        timeLapse = 0;
                    }
                    break;
                }
        }
    }

    public virtual void Main()
    {
    }
}
