/*
 * While doCheck is on, repeatedly casts a short ray down from this object. When the hit is on
 * layer 11, 12, 13 or 14, it moves the object and its renderer and particle children onto that
 * layer; otherwise it puts them back on layer 15. The check runs forever in a coroutine at random
 * intervals, and curLayer records the layer chosen.
 */
using UnityEngine;
using System.Collections;

public class SetLayer : MonoBehaviour
{
    public bool doCheck;
    public int curLayer = 15;

    void Start()
    {
        StartCoroutine(DoLayerSet());
    }

    IEnumerator DoLayerSet()
    {
        while (true)
        {
            if (doCheck)
            {
                RaycastHit hit;
                // The ray is two units long, straight down, and uses the given layer mask.
                if (Physics.Raycast(transform.position, -Vector3.up, out hit, 2, -1208517649))
                {
                    if (hit.transform.gameObject.layer == 11 || hit.transform.gameObject.layer == 12 || hit.transform.gameObject.layer == 13 || hit.transform.gameObject.layer == 14)
                    {
                        curLayer = hit.transform.gameObject.layer;

                        // Children are rewritten only when the root's layer differs, so a child
                        // moved elsewhere is not reset while the root still matches.
                        if (gameObject.layer != hit.transform.gameObject.layer)
                        {
                            // Only objects holding a skinned mesh, a mesh renderer or a particle
                            // system change layer, plus the root; other children keep theirs.
                            foreach (SkinnedMeshRenderer _r in GetComponentsInChildren<SkinnedMeshRenderer>())
                            {
                                _r.gameObject.layer = hit.transform.gameObject.layer;
                            }
                            foreach (MeshRenderer _r in GetComponentsInChildren<MeshRenderer>())
                            {
                                _r.gameObject.layer = hit.transform.gameObject.layer;
                            }
                            foreach (ParticleSystem _r in GetComponentsInChildren<ParticleSystem>())
                            {
                                _r.gameObject.layer = hit.transform.gameObject.layer;
                            }
                            gameObject.layer = hit.transform.gameObject.layer;
                        }
                    }
                    else
                    {
                        SetDefaultLayer();
                    }
                }
                else
                {
                    SetDefaultLayer();
                }
            }

            // A random wait of 0.1 to 1 second staggers the checks of many such objects across
            // different frames.
            yield return new WaitForSeconds(Random.Range(0.1f, 1f));
        }
    }

    public void SetDefaultLayer()
    {
        // Does nothing when the root is already on layer 15, and curLayer is not touched in that
        // case.
        if (gameObject.layer != 15)
        {
            curLayer = 15;
            foreach (SkinnedMeshRenderer _r in GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                _r.gameObject.layer = 15;
            }
            foreach (MeshRenderer _r in GetComponentsInChildren<MeshRenderer>())
            {
                _r.gameObject.layer = 15;
            }
            foreach (ParticleSystem _r in GetComponentsInChildren<ParticleSystem>())
            {
                _r.gameObject.layer = 15;
            }
            gameObject.layer = 15;
        }
    }
}
