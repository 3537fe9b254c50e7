using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DestroyAfter : MonoBehaviour
{
    public int secondsToWait = 5;
    private void Start()
    {
        StartCoroutine(WaitThenDestroy());
    }

    IEnumerator WaitThenDestroy()
    {
        // Timer starts from Start, so counting begins on the object's first enabled frame.
        yield return new WaitForSeconds(secondsToWait);
        // Removes the whole object, not just this component.
        Destroy(gameObject);
    }
}
