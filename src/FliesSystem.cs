using UnityEngine;

/// <summary>
/// Flies (or bees) buzzing around part of a building: its particles and sound.
/// </summary>
public class FliesSystem : MonoBehaviour
{
    public void Enable()
    {
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Play();
        }
        if (GetComponent<AudioSource>())
        {
            GetComponent<AudioSource>().Play();
        }
    }

    public void Disable()
    {
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Stop();
        }
        if (GetComponent<AudioSource>())
        {
            GetComponent<AudioSource>().Stop();
        }
    }
}
