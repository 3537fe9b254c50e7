/*
 * Starts a church service at the listed hours when the church has staff and sermon materials. It
 * idles all workers, takes one "Sermon Materials", and sends one random employee to the Sermon
 * Spot with the task "Do Sermon". It also rings the bell, whose trigger sphere grows for a while
 * carrying a "Sermon" EventTrig. StopSermon only stacks production again when work has started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Church : MonoBehaviour
{
    public List<int> sermonTimes = new List<int>();
    public Animator bell;
    /// <summary>
    /// Radius the bell trigger grows to. It grows in steps of range / 10, computed in integer
    /// division.
    /// </summary>
    public int range;

    private AudioSource bellSound;
    private SphereCollider bellTrigger;
    private GameTime gameTime;
    private Inventory inventory;
    private Work work;

    private void Awake()
    {
        bellSound = bell.GetComponent<AudioSource>();
        bellTrigger = bell.GetComponent<SphereCollider>();
        gameTime = FindObjectOfType<GameTime>();
        inventory = GetComponent<Inventory>();
        work = GetComponent<Work>();
        tag = "Church - " + GetComponentInParent<Town>().faction;
    }

    public void CheckSermon()
    {
        if (sermonTimes.Contains(gameTime.GetHour()) && work.employees.Count > 0 && inventory.CheckItemCount("Sermon Materials") > 0)
        {
            StartSermon();
        }
    }

    private void StartSermon()
    {
        work.MakeAllWorkersIdle();
        CharacterBase characterBase = work.employees[Random.Range(0, work.employees.Count)].GetComponent<CharacterBase>();
        inventory.RemoveItem("Sermon Materials");
        // He leaves his production for the sermon (a load leaves one still at work where he stands).
        characterBase.atWork = false;
        characterBase.interaction = transform.Find("Sermon Spot");
        characterBase.GetComponent<CharacterNav>().NavigateTo(characterBase.interaction.position, 0f, "Do Sermon");

        StartCoroutine(PlayBell());
    }

    public void StopSermon()
    {
        if(work.workStarted)
        {
            work.GetComponent<Production>().StackProduction();
        }
    }

    private IEnumerator PlayBell()
    {
        bell.enabled = true;
        bellSound.Play();
        bell.gameObject.AddComponent<EventTrig>().SetEvent("Sermon");
        while(bellTrigger.radius < range)
        {
            yield return new WaitForSeconds(1f);
            // Grows in steps of range / 10. For example, with range 50 the radius goes 1, 6, 11 …
            // 51, which is ten one-second steps from the reset radius of 1.
            bellTrigger.radius += range / 10;
        }
        bell.enabled = false;
        bellSound.Stop();
        yield return new WaitForSeconds(2f);
        // The radius goes back to 1 and the "Sermon" event is removed two seconds after the bell
        // stops.
        bellTrigger.radius = 1f;
        Destroy(bell.gameObject.GetComponent<EventTrig>());
    }
}
