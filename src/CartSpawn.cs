/*
 * Spawns a cart five units above this point under the same parent, sets this point as its home and
 * builds its ID.
 */
using UnityEngine;
using UnityEngine.AI;

public class CartSpawn : MonoBehaviour
{
  void Awake() {
    GameObject newCart = Instantiate(Resources.Load("Work/Cart"), new Vector3(transform.position.x, transform.position.y + 5, transform.position.z), Quaternion.identity, transform.parent) as GameObject;
    // Only when not loading is the agent disabled and terrain leveling added.
    if(!Util.loading) {
      newCart.GetComponent<NavMeshAgent>().enabled = false;
      newCart.AddComponent<LevelOnTerrain>();
    }

    newCart.GetComponent<Cart>().homePos = transform.position;
    newCart.GetComponent<Cart>().SetID();
  }
}
