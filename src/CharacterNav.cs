/*
 * Moves a character over the NavMesh and decides when it walks, runs, stands still or has arrived.
 * NavigateTo stops any earlier stuck check, clears the old path and snaps a jittered target to the
 * mesh through GetPath, which sets the path and starts CheckStuck. StaggeredNavUpdate polls the
 * agent every few tenths of a second: it sets speeds and animations, and when the agent stops near
 * the path end it calls OnArrival, which hands the pending task on or navigates again. LateUpdate
 * pins characters doing in-place actions to their interaction point, and Follow drives a separate
 * loop that keeps retargeting a followed character.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class CharacterNav : CharacterBase
{
    [Header("Navigation")]
    public CharacterBase chBase;
    public bool walkInPlace;
    public float speed;
    /// <summary>
    /// Handle of the running CheckStuck coroutine. It is null when no check runs, and
    /// StaggeredNavUpdate re-navigates only while it is null.
    /// </summary>
    private Coroutine checkStuck;
    /// <summary>
    /// Number of stuck retries made by the current CheckStuck. It is also passed as the jitter
    /// radius, so each retry lands farther from the exact target.
    /// </summary>
    private int attempts;

    /// <summary>
    /// Offset added to the followed character's position, so several followers do not all aim at
    /// the same point.
    /// </summary>
    public Vector3 followVariance;
    public CharacterBase followTarget;
    /// <summary>
    /// Destination that GetPath snapped onto the mesh. OnArrival measures against it and the
    /// re-navigation paths reuse it.
    /// </summary>
    public Vector3 destinationVector;
    /// <summary>
    /// Task name handed to AIManager on departure and again on arrival. "None" means there is no
    /// task to hand over.
    /// </summary>
    public string onArrival = "None";
    /// <summary>
    /// Extra slack added to the agent's stopping distance before arrival is tested. For example, 1
    /// + 0.3 = 1.3 units when walking and 1.5 + 0.3 = 1.8 when running.
    /// </summary>
    public float pathEndThreshold = 0.3f;

    /// <summary>
    /// Polling loop that lasts as long as the agent exists. The random 0.1–0.3 s wait spreads the
    /// work of many characters over different frames.
    /// </summary>
    public IEnumerator StaggeredNavUpdate()
    {
        while (nav)
        {
            yield return new WaitForSeconds(Random.Range(.1f, .3f));

            // Forward part of the agent's desired velocity. Any non-zero value counts as moving
            // for the animations and for the arrival test.
            speed = Vector3.Project(nav.desiredVelocity, transform.forward).magnitude;

            // These actions keep the character in place at a mill or cart. LateUpdate then
            // positions the character, and the navigation logic below is skipped.
            if (chBase.action == "Hauling" || chBase.action == "Wheat Flour" || chBase.action == "Barley Flour")
            {
                walkInPlace = true;
            }
            else
            {
                walkInPlace = false;
            }

            if(!walkInPlace)
            {
                if (followTarget)
                {
                    if (!nav.enabled)
                    {
                        nav.enabled = true;
                    }

                    if(!CompareTag("Player"))
                    {
                        float followDistance = Vector3.Distance(transform.position, followTarget.transform.position);
                        // Hysteresis: the follower runs beyond 10 units, or while the target runs,
                        // and walks again within 5 units. Between 5 and 10 units, for example at
                        // 7, it keeps its previous state.
                        if (followDistance > 10f || followTarget.running)
                        {
                            running = true;
                        }
                        if (followDistance <= 5f && !followTarget.running)
                        {
                            running = false;
                        }
                    }
                }

                if (speed > 0f)
                {
                    anim.SetBool("Moving", true);
                    if (!CompareTag("Player"))
                    {
                        // During a storm, an NPC runs only while setLayer.curLayer is 15 and walks
                        // otherwise.
                        if (chBase.weather.storm)
                        {
                            if (setLayer.curLayer == 15)
                            {
                                running = true;
                            }
                            else
                            {
                                running = false;
                            }
                        }
                        else if(jobLocation && jobLocWork && jobLocWork.productionStarted && !atWork && Vector3.Distance(transform.position, jobLocation.position) > 20f)
                        {
                            running = true;
                        }
                    }
                }
                else
                {
                    anim.SetBool("Moving", false);
                }

                if (nav.enabled)
                {
                    // An agent that holds a path but has left the mesh is warped to its home's
                    // InternalSpawn. This is skipped while a save is loading.
                    if (!Util.loading && nav.hasPath && !nav.isOnNavMesh && !nav.isOnOffMeshLink)
                    {
                        Debug.Log("Not on navmesh");
                        nav.Warp(house.transform.Find("InternalSpawn").position); // Reset their position to the door of their home
                    }

                    // The path is gone, no stuck check runs, and the character stands within 1
                    // unit of the last destination. It re-issues the trip with the same task, so
                    // the arrival logic runs again.
                    if (!nav.pathPending && !nav.hasPath && checkStuck == null && Vector3.Distance(transform.position, destinationVector) <= 1f)
                    {
                        NavigateTo(destinationVector, 1f, onArrival);
                    }

                    // && binds tighter than ||, so arrival is tested when nothing is followed, or
                    // while following during "Alert" or "Keep Peace". Plain following never
                    // arrives here.
                    if(!followTarget || (action == "Alert" || action == "Keep Peace") && followTarget)
                    {
                        if (!nav.pathPending && nav.hasPath && nav.remainingDistance <= nav.stoppingDistance + pathEndThreshold)
                        {
                            // Arrival also needs the agent to have stopped, so a character still
                            // sliding through the end point is not stopped early.
                            if (speed == 0f || nav.velocity.sqrMagnitude == 0f)
                            {
                                OnArrival();
                            }
                        }
                    }
                }
            }

            if (running)
            {
                // A drunk or unwell runner is not sped up. Its agent keeps whatever speed and
                // stopping distance it already had.
                if (!anim.GetBool("Drunk") && !health.unwell)
                {
                    // Values are compared before they are written, so the agent is only changed
                    // when a value actually differs.
                    if (nav.speed != runSpeed)
                    {
                        nav.speed = runSpeed;
                    }
                    if (nav.stoppingDistance != 1.5f)
                    {
                        nav.stoppingDistance = 1.5f;
                    }
                    if (speed > 0f)
                    {
                        anim.SetBool("Running", true);
                    }
                    else
                    {
                        anim.SetBool("Running", false);
                    }
                }
            }
            else
            {
                // Walking speed: 1 when drunk or unwell, 1.9 from age 16 upward, and 1.6 for
                // younger characters.
                if (anim.GetBool("Drunk") || health.unwell)
                {
                    if (nav.speed != 1f)
                    {
                        nav.speed = 1f;
                    }
                }
                else if (age >= 16)
                {
                    if (nav.speed != 1.9f)
                    {
                        nav.speed = 1.9f;
                    }
                }
                else
                {
                    if (nav.speed != 1.6f)
                    {
                        nav.speed = 1.6f;
                    }
                }

                anim.SetBool("Running", false);
                if (nav.stoppingDistance != 1f)
                {
                    nav.stoppingDistance = 1f;
                }
            }
        }
    }

    /// <summary>
    /// Runs after the Update calls each frame. Every frame it puts an in-place worker back on its
    /// interaction point and marks the worker busy, so nothing else claims it.
    /// </summary>
    private void LateUpdate()
    {
        if (walkInPlace)
        {
            nav.enabled = true;
            chBase.busy = true; // Make sure they stay occupied for this duration
            if (chBase.interaction)
            {
                if (chBase.interaction.name == "Mill Spot")
                {
                    anim.SetBool("Pushing", true);
                    anim.SetBool("Moving", false);
                    // When a Horse exists three levels above the mill spot, the worker is moved to
                    // HorseSpotWorker. From the next frame on, the branch below handles the
                    // worker.
                    if (interaction.parent.parent.parent.Find("Horse"))
                    {
                        chBase.interaction = chBase.interaction.parent.parent.Find("HorseSpotWorker");
                    }
                    nav.Warp(chBase.interaction.position);
                }
                else if (chBase.interaction.name == "HorseSpotWorker")
                {
                    anim.SetBool("Moving", true);
                    anim.SetBool("Pushing", false);
                    nav.Warp(chBase.interaction.position);
                }
                else if (chBase.action == "Hauling")
                {
                    anim.SetBool("Moving", false);
                    nav.Warp(chBase.interaction.Find("HaulPoint").position);
                    // The hauling animation plays only while the cart itself reports a speed above
                    // zero. Otherwise the hauler stands still at HaulPoint.
                    if (chBase.interaction.GetComponent<Cart>().speed > 0f)
                    {
                        anim.SetBool("Hauling", true);
                    }
                    else
                    {
                        anim.SetBool("Hauling", false);
                    }

                }
                // Copies the interaction point's rotation, so the worker faces the same way as the
                // mill bar or cart.
                if (transform.eulerAngles != chBase.interaction.eulerAngles)
                {
                    transform.eulerAngles = chBase.interaction.eulerAngles;
                }
            }
        }
    }

    /// <summary>
    /// Starts a new trip and returns the snapped destination. It returns Vector3.zero when there is
    /// no agent, when no path is found, or when the variance is above 12, which resets the
    /// character instead.
    /// </summary>
    public Vector3 NavigateTo(Vector3 _destination, float _variance = 0f, string _onArrival = "None")
    {
        if (nav)
        {
            if(_variance > 12f)
            {
                Debug.Log(name + " variance is too high, going to reset");
                ResetCharacter("All");
                return Vector3.zero;
            }

            if (!chBase)
            {
                chBase = GetComponent<CharacterBase>();
            }

            // Stop any prior checks
            if (checkStuck != null)
            {
                // Only one stuck check may run at a time. GetPath starts a new one if it finds a
                // path.
                StopCoroutine(checkStuck);
            }

            nav.enabled = true;
            nav.ResetPath();
            onArrival = _onArrival;

            // NPCs are told their task at departure. OnArrival later confirms it by calling
            // SetTask with true.
            if (_onArrival != "None" && !CompareTag("Player"))
            {
                GetComponent<AIManager>().SetTask(_onArrival);
            }

            ClearAnimations();
            // CheckRun only ever sets running to true. Walking resumes through the distance rules
            // in StaggeredNavUpdate or through OnArrival.
            CheckRun();
            return GetPath(_destination, _variance);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Jitters x and z independently, each by up to ±variance. For example, (10, 0, 20) with a
    /// variance of 1 can become (10.6, 0, 19.3). The result is then snapped to the mesh within 2
    /// units and a path is calculated to it. On success the path is applied and a stuck check
    /// starts; on failure an NPC is warped and reset, and Vector3.zero is returned.
    /// </summary>
    private Vector3 GetPath(Vector3 _destination, float _variance = 0f)
    {
        Vector3 destination = _destination;
        destination.z += Random.Range(-_variance, _variance);
        destination.x += Random.Range(-_variance, _variance);

        // The path must start on the mesh, so an agent that has left it is first placed at its
        // home's entrance.
        if (!nav.isOnNavMesh && !nav.isOnOffMeshLink)
        {
            Debug.Log("Not on navmesh");
            nav.Warp(house.transform.Find("InternalSpawn").position);// Reset their position to the door of their home
        }

        // Look for path
        NavMeshHit hit;
        NavMeshPath path = new NavMeshPath();

        if (NavMesh.SamplePosition(destination, out hit, 2f, NavMesh.AllAreas))
        {
            if(nav.CalculatePath(hit.position, path))
            {
                // Find a path, navigate to it
                nav.SetPath(path);
                checkStuck = StartCoroutine(CheckStuck());
                destinationVector = hit.position;
                return destinationVector;
            }
            else
            {
                // No path exists, so an NPC is moved to a reachable point and reset: the Dismount
                // child, else the interaction itself, else its home. A player stays where it is.
                if (!CompareTag("Player"))
                {
                    if (interaction)
                    {
                        if (interaction.Find("Dismount"))
                        {
                            nav.Warp(interaction.Find("Dismount").position); // Fix for bug that causes NPCs to get stranded on top of fences and in trees and such
                        }
                        else
                        {
                            nav.Warp(interaction.position); // Fix for bug that causes NPCs to get stranded on top of fences and in trees and such
                        }
                        ResetCharacter("All");
                    }
                    else
                    {
                        nav.Warp(house.transform.Find("InternalSpawn").position); // Reset their position to the door of their home
                        ResetCharacter("All");
                    }
                }
            }       
           
            return Vector3.zero;
        }
        else
        {
            if (!CompareTag("Player"))
            {
                if (interaction)
                {
                    if (interaction.Find("Dismount"))
                    {
                        nav.Warp(interaction.Find("Dismount").position); // Fix for bug that causes NPCs to get stranded on top of fences and in trees and such
                    }
                    else
                    {
                        nav.Warp(interaction.position); // Fix for bug that causes NPCs to get stranded on top of fences and in trees and such
                    }
                    ResetCharacter("All");
                }
                else
                {
                    nav.Warp(house.transform.Find("InternalSpawn").position); // Reset their position to the door of their home
                    ResetCharacter("All");
                }
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Sets running for urgent tasks, whether the task is the pending arrival task or the current
    /// action. It also sets running when the interaction target is a character, guard or corpse 15
    /// or more units away.
    /// </summary>
    private void CheckRun()
    {
        if (onArrival == "Snowballs" || onArrival == "Extinguish Fire" || onArrival == "Collect Water" || onArrival == "Keep Peace" ||
            onArrival == "Alert" || onArrival == "Attend Sermon" || onArrival == "Reproduce" || onArrival == "Be Sexed" ||
            onArrival == "Waylay Target" || onArrival == "Waylay")
        {
            running = true;
        }

        if (action == "Snowballs" || action == "Extinguish Fire" || action == "Collect Water" || action == "Keep Peace" || action == "Alert" ||
            action == "Attend Sermon" || action == "Reproduce" || action == "Be Sexed" || action == "Waylay Target" || action == "Waylay")
        {
            running = true;
        }

        if (interaction)
        {
            if (interaction.CompareTag("Player") || interaction.CompareTag("Character") || interaction.CompareTag("CharacterDead") || interaction.CompareTag("Guard"))
            {
                if (Vector3.Distance(transform.position, interaction.position) >= 15f)
                {
                    running = true;
                }
            }
        }
    }

    /// <summary>
    /// Counts as arrival only within 2 units of destinationVector, which is wider than the stopping
    /// slack. Farther away, it navigates again with 1 unit of jitter.
    /// </summary>
    private void OnArrival()
    {
        if (Vector3.Distance(transform.position, destinationVector) <= 2f)
        {
            if (checkStuck != null)
            {
                StopCoroutine(checkStuck);
            }

            if (nav && !dead)
            {
                running = false;
                anim.SetBool("Moving", false);
                anim.SetBool("Running", false);
                if (!anim.GetBool("Torch"))
                {
                    PlayCharAnimation("Idle");
                }
                else
                {
                    PlayCharAnimation("Torch");
                }
                nav.ResetPath();
                // The agent is switched off once the character has arrived. NavigateTo, following,
                // and the in-place logic switch it back on.
                nav.enabled = false;

                if (!CompareTag("Player"))
                {
                    if (onArrival != "None")
                    {
                        GetComponent<AIManager>().SetTask(onArrival, true);
                    }
                }
                else
                {
                    // Player script
                    if (GameObject.FindWithTag("LocationMarker"))
                    {
                        // Arrival of the player removes its location marker. The inventory UI is
                        // refreshed only when it is open.
                        Destroy(GameObject.FindWithTag("LocationMarker"));
                        // Refresh the interface
                        if (FindObjectOfType<Interface>().openInventory)
                        {
                            FindObjectOfType<Interface>().RefreshInvUI();
                        }
                    }

                    if (interaction && action != string.Empty)
                    {
                        // The player starts its task only when both an interaction target and a
                        // non-empty action are set.
                        GetComponent<Player>().DoTask();
                    }
                }
            }
        }
        else
        {
            NavigateTo(destinationVector, 1f, onArrival);
        }
    }

    /// <summary>
    /// Clears the pending task, drops the current path and switches off the agent. An agent that
    /// has left the mesh is first placed at its home's entrance, then the stuck check is stopped.
    /// </summary>
    public void StopNav()
    {
        onArrival = string.Empty;
        if (nav.enabled)
        {
            if (!nav.isOnNavMesh && !nav.isOnOffMeshLink)
            {
                Debug.Log("Not on navmesh");
                nav.Warp(house.transform.Find("InternalSpawn").position);// Reset their position to the door of their home
            }
            nav.ResetPath();
            nav.enabled = false;
        }
        if (checkStuck != null)
        {
            StopCoroutine(checkStuck);
        }
    }

    // Tries to reset or re-navigates them if they need to be.
    private IEnumerator CheckStuck()
    {
        // Baseline position. After each wait, the character must have moved more than 0.8 units
        // from it.
        Vector3 lastPos = transform.position;
        attempts = 0;

        // Keeps checking while a settled path exists, the agent is enabled and alive, and the goal
        // is still beyond the stopping distance.
        while (!nav.pathPending && nav.hasPath && nav.enabled && nav.remainingDistance > nav.stoppingDistance && !dead)
        {
            yield return new WaitForSeconds(Random.Range(2f, 4f));

            if (!dead && nav.isOnNavMesh && !nav.isStopped)
            {
                // Each pause with 0.8 units or less of movement counts as stuck. After eight
                // retries, the next stuck pause resets the character.
                if (Vector3.Distance(transform.position, lastPos) <= 0.8f)
                {
                    if (attempts >= 8)
                    {
                        ResetCharacter("All");
                        StopCoroutine(checkStuck);
                        break;
                    }
                    else
                    {
                        attempts++;
                        int attempt = attempts;
                        // The jitter grows with each try, from ±1 on the first retry to ±8 on the
                        // eighth. This stays below NavigateTo's limit of 12.
                        NavigateTo(destinationVector, attempts, onArrival);
                        // The retry starts a fresh check, which counts from zero; this one's count goes on.
                        attempts = attempt;
                    }
                }
                else
                {
                    // Progress moves the baseline forward but does not lower the retry count. The
                    // count restarts only when a stuck check starts from zero.
                    lastPos = transform.position;
                }
            }            
        }

        // Ended (its path lost or done), no stuck check runs for this path any more.
        checkStuck = null;
    }

    /// <summary>
    /// Replaces whatever routine the character was running with the follow loop, and marks the
    /// action as "Follow".
    /// </summary>
    public void Follow(Transform _toFollow)
    {
        action = "Follow";
        followTarget = _toFollow.GetComponent<CharacterBase>();
        if (currentRoutine != null)
        {
            StopCoroutine(currentRoutine);
        }
        currentRoutine = StartCoroutine(CalcFollowTarget());
    }

    /// <summary>
    /// Every 0.5–1.5 s, points the agent at the target's position plus followVariance. The loop
    /// lasts as long as followTarget refers to a live object.
    /// </summary>
    private IEnumerator CalcFollowTarget()
    {
        while (followTarget)
        {
            // Ensure the NavMeshAgent component is active
            nav.enabled = true;

            // Set the destination to the position of the followed NPC
            nav.destination = followTarget.transform.position + followVariance;

            yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));

            // Only characters under 16 give up following. They reset when the target is gone,
            // sleeping, sitting, eating, praying, or working in place.
            if(age < 16)
            {
                if(!followTarget || followTarget.action == "Sleep" || followTarget.action == "SocialSit" || followTarget.action == "Eat" || 
                    followTarget.action == "Pray" || followTarget.GetComponent<CharacterNav>().walkInPlace)
                {
                    ResetCharacter("All");
                }
            }
        }
    }
}
