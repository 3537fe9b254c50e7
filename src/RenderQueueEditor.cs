/*
 * Each frame, in edit mode too, writes renderQueueIndex into the shared material's render queue.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RenderQueueEditor : MonoBehaviour
{
    public int renderQueueIndex = 2800;

    void Update()
    {
        gameObject.GetComponent<Renderer>().sharedMaterial.renderQueue = renderQueueIndex;
    }

}
