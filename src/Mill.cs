/*
 * Animates a mill while animate is set: the arms turn, the stone spins, and a child named Horse,
 * if present, is pinned to the arms' HorseSpot. StartAnimate and StopAnimate toggle this and
 * switch the horse between pulling and roaming.
 */
using UnityEngine;
using UnityEngine.AI;

public class Mill : MonoBehaviour
{
    bool animate;
    private Transform arms;
    private Transform stone;

    // Use this for initialization
    void Start()
    {
        // Children Arms and Arms/Stone must exist, because Update uses them without checks.
        arms = transform.Find("Arms");
        stone = arms.Find("Stone");
    }

    // Update is called once per frame
    void Update()
    {
        if (animate)
        {
            // The arms turn 20 degrees per second about the mill's downward axis, while the stone
            // turns one degree per frame.
            arms.Rotate(-transform.up * Time.deltaTime * 20);
            stone.Rotate(new Vector3(-1, 0, 0));
            if (transform.Find("Horse"))
            {
                transform.Find("Horse").transform.position = arms.Find("HorseSpot").transform.position;
                transform.Find("Horse").transform.rotation = arms.Find("HorseSpot").transform.rotation;
                // The agent-enabled check limits this block to the first animated frame until
                // something re-enables the agent; the horse then plays Haul and stops steering
                // itself.
                if (transform.Find("Horse").GetComponent<NavMeshAgent>().enabled)
                {
                    transform.Find("Horse").GetComponent<AnimalManager>().DoAction("Haul");
                    transform.Find("Horse").GetComponent<Animator>().SetBool("Misc", false);
                    transform.Find("Horse").GetComponent<NavMeshAgent>().enabled = false;
                }
            }
        } 
    }

    private void StopMill()
    {
        if (transform.Find("Horse"))
        {
            transform.Find("Horse").GetComponent<AnimalManager>().DoAction("Roam");
            transform.Find("Horse").GetComponent<AnimalManager>().pushingMill = false;
        }
    }

    public void StartAnimate()
    {
        animate = true;
        if (transform.Find("Horse"))
        {
            transform.Find("Horse").GetComponent<Animator>().StopPlayback();
            transform.Find("Horse").GetComponent<AnimalManager>().pushingMill = true;
            transform.Find("Horse").GetComponent<Animator>().SetBool("Walk", true);
        }
    }

    public void StopAnimate()
    {
        StopMill();
        animate = false;
    }
}
