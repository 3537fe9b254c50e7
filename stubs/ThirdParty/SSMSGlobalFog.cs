// Stand-in for SSMS's global fog camera effect: holds the fog height set on it; nothing is drawn.
using UnityEngine;

namespace SSMS
{
    public class SSMSGlobalFog : MonoBehaviour
    {
        public float height = 1f;
    }
}
