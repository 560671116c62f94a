/*
 * Component holding a skybox material; its Awake method has an empty body.
 */
using System;
using UnityEngine;

[Serializable]
public class EnvironmentSetup : MonoBehaviour
{
    public Material skyboxMaterial;

    public virtual void Awake()
    {
    }
}
