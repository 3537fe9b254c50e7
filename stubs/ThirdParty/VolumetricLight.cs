// Stand-in for the Volumetric Lights package (VolumetricLight on a light, VolumetricLightRenderer on the camera):
// holders of what is set; nothing is drawn.
using UnityEngine;

[RequireComponent(typeof(Light))]
public class VolumetricLight : MonoBehaviour
{
    public float ScatteringCoef = 0.5f;
}

public class VolumetricLightRenderer : MonoBehaviour { }
