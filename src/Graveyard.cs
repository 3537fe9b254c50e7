/*
 * Manages a town graveyard. Dead characters given to AddGrave are placed on free grave nodes and
 * queued for burial, and those given to BurnBody are laid on the pyre and queued for cremation.
 * While work is started, GraveDigger loops every 70 to 119 seconds, takes an idle worker from the
 * Work component and gives it one job. It buries the oldest queued body first, else burns the
 * oldest queued body, else tends a random existing grave. Burials and cremations both call
 * DoFuneral, and the pyre transform is swapped for a fresh copy after each cremation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Graveyard : MonoBehaviour
{
    public GameObject prefab;
    private Transform pyre;
    public int graveCount;
    /// <summary>
    /// Grave positions, filled in order by graveCount.
    /// </summary>
    private List<Transform> graveNodes = new List<Transform>();
    public List<CharacterBase> toBury = new List<CharacterBase>();
    public List<CharacterBase> toBurn = new List<CharacterBase>();
    private bool graveyardFull;
    public bool diggingStarted;
    private bool pyreInUse;
    private Work work;

    void Start()
    {
        pyre = transform.Find("Pyre");
        work = GetComponent<Work>();
        // GetComponentsInChildren includes the Nodes object itself, so it is removed to leave only
        // the grave positions.
        graveNodes.AddRange(transform.Find("Nodes").GetComponentsInChildren<Transform>());
        graveNodes.Remove(transform.Find("Nodes"));

        // The loop is started here only if work is already running; diggingStarted is true for as
        // long as the loop runs.
        if (work.workStarted)
        {
            StartCoroutine(GraveDigger());
        }
    }

    public void AddGrave(GameObject _newGrave)
    {
        // The full check runs before placement: with 12 nodes the twelfth grave takes index 11 and
        // graveCount becomes 12. The thirteenth sets graveyardFull, which is never cleared, so it
        // and later graves stay unplaced and unparented.
        if (graveCount >= graveNodes.Count)
        {
            graveyardFull = true;
        }

        // In normal play the body is hidden until a digger buries it; while a save loads it is not
        // queued, and only its gravestone is refreshed.
        if (!Util.loading)
        {
            _newGrave.SetActive(false);
            toBury.Add(_newGrave.GetComponent<CharacterBase>());
        }

        else
        {
            StartCoroutine(UpdateGravestone(_newGrave));
        }

        if (!graveyardFull)
        {
            // The grave goes one unit above the graveyard origin, at the node's x and z.
            _newGrave.transform.position = new Vector3(graveNodes[graveCount].position.x, transform.position.y + 1f, graveNodes[graveCount].position.z);
            _newGrave.transform.parent = transform;
            graveCount++;
        }
    }

    /// <summary>
    /// Parents the body to the graveyard and lays it on the current pyre; GraveDigger burns queued
    /// bodies in order.
    /// </summary>
    public void BurnBody(GameObject _body)
    {
        _body.transform.parent = transform;
        _body.transform.position = pyre.position;
        toBurn.Add(_body.GetComponent<CharacterBase>());
    }

    /// <summary>
    /// Each family member other than the dead one that has an AIManager goes to a funeral event at
    /// the body. If the graveyard's parent has a Church, an idle church worker within 120 units
    /// goes to read, at the Grave/Headstone child if there is one, else at the body.
    /// </summary>
    void DoFuneral(GameObject _character)
    {
        foreach (CharacterBase character in _character.GetComponent<CharacterBase>().family.familyMembers)
        {
            if (character.gameObject != _character && character.GetComponent<AIManager>())
            {
                character.GetComponent<AIManager>().GoToEvent("Funeral", _character.transform, true);
            }
        }

        if (transform.parent.GetComponentInChildren<Church>())
        {
            Work churchWork = transform.parent.GetComponentInChildren<Church>().GetComponent<Work>();
            GameObject idleWorker = churchWork.GetIdleWorker();

            if (idleWorker && Vector3.Distance(idleWorker.transform.position, transform.position) <= 120f)
            {
                if (_character.transform.Find("Grave/Headstone"))
                {
                    idleWorker.GetComponent<AIManager>().interaction = _character.transform.Find("Grave/Headstone");
                    idleWorker.GetComponent<AIManager>().NavigateTo(_character.transform.Find("Grave/Headstone").position, 3f, "Funeral Reading");
                }

                else
                {
                    idleWorker.GetComponent<AIManager>().interaction = _character.transform;
                    idleWorker.GetComponent<AIManager>().NavigateTo(_character.transform.position, 3f, "Funeral Reading");
                }
            }
        }
    }

    /// <summary>
    /// After 5 seconds the gravestone's physics body is removed, its collider resized, and its
    /// portrait texture released and redrawn.
    /// </summary>
    IEnumerator UpdateGravestone(GameObject _grave)
    {
        yield return new WaitForSeconds(5);
        Destroy(_grave.GetComponentInChildren<Rigidbody>());
        _grave.GetComponent<BoxCollider>().size = new Vector3(1.3f, 1.13f, 1.14f);
        _grave.GetComponent<BoxCollider>().center = new Vector3(-0.46f, 0.68f, 0.44f);
        _grave.GetComponent<CustomCharacter>().rt.Release();
        _grave.GetComponent<CustomCharacter>().UpdatePortrait();
    }

    public IEnumerator GraveDigger()
    {
        diggingStarted = true;

        while (work.workStarted)
        {
            // The integer overload of Random.Range excludes its upper value, so the wait is 70 to
            // 119 seconds.
            yield return new WaitForSeconds(Random.Range(70, 120));
            GameObject graveDigger = work.GetIdleWorker();

            if (graveDigger)
            {
                if (toBury.Count > 0)
                {
                    // The digger walks to the Grave child of the queued body, at the graveyard's
                    // height, and is given 30 seconds before the body reappears for its funeral.
                    Vector3 pos = new Vector3(toBury[0].transform.Find("Grave").position.x, transform.position.y, toBury[0].transform.Find("Grave").position.z);
                    graveDigger.GetComponent<AIManager>().NavigateTo(pos, 1f, "Dig Grave");
                    yield return new WaitForSeconds(30f);

                    if (toBury[0].family.playerFamily)
                    {
                        Notifications.PopupNotification("Funeral", toBury[0].name + " is now ready to be sent into the afterlife. A funeral will be held soon. You will be able to vist their grave at any time.", toBury[0].transform.position);
                    }

                    toBury[0].gameObject.SetActive(true);
                    DoFuneral(toBury[0].gameObject);
                    StartCoroutine(UpdateGravestone(toBury[0].gameObject));
                    // The entry is removed only after the funeral starts; new bodies are appended,
                    // so index 0 still refers to the same body across the wait.
                    toBury.RemoveAt(0);
                    graveDigger.GetComponent<CharacterBase>().ResetCharacter("All");
                }

                else if (toBurn.Count > 0)
                {
                    if (!pyreInUse)
                    {
                        // pyreInUse covers the whole span from building the pyre until the burnt
                        // one is destroyed.
                        pyreInUse = true;
                        graveDigger.GetComponent<AIManager>().NavigateTo(pyre.position, 2f, "Construct Pyre");
                        Inventory marketInv = GetComponentInParent<Town>().GetComponentInChildren<Market>().GetComponent<Inventory>();

                        // Ten wood are taken from the market only if it holds at least ten; the
                        // pyre is built either way.
                        if (marketInv.CheckItemCount("Wood") >= 10)
                        {
                            marketInv.RemoveItem("Wood", 10);
                        }

                        yield return new WaitForSeconds(60f);
                        pyre.gameObject.SetActive(true);
                        DoFuneral(toBurn[0].gameObject);

                        if (toBurn[0].family.playerFamily)
                        {
                            Notifications.PopupNotification("Funeral", toBurn[0].name + " is now ready to be sent into the afterlife. A funeral will be held soon. Once the pyre has burned down this character will be no more.", toBurn[0].transform.position);
                        }

                        // Removes the body from its family's member list and its parents' child
                        // lists, clears its own parent and spouse fields, and clears the matching
                        // parent field of each child.
                        toBurn[0].family.familyMembers.Remove(toBurn[0]);
                        if (toBurn[0].mother) { toBurn[0].mother.children.Remove(toBurn[0]); }
                        if (toBurn[0].father) { toBurn[0].father.children.Remove(toBurn[0]); }
                        toBurn[0].spouse = null;
                        toBurn[0].mother = null;
                        toBurn[0].father = null;

                        foreach (CharacterBase character in toBurn[0].children)
                        {
                            if (character.mother == toBurn[0])
                            {
                                character.mother = null;
                            }

                            if (character.father == toBurn[0])
                            {
                                character.father = null;
                            }
                        }

                        // The body lies on the pyre for its funeral until the pyre has burned down.
                        Destroy(toBurn[0].gameObject, 70f);
                        toBurn.RemoveAt(0);
                        // The body is destroyed 70 seconds after it was scheduled, which is these
                        // 10 seconds plus the 60 below, the moment the old pyre is destroyed.
                        yield return new WaitForSeconds(10f);
                        graveDigger.GetComponent<CharacterBase>().ResetCharacter("All");
                        Transform oldPyre = pyre;
                        // The lit pyre gets a Fire that cannot be put out or spread. A hidden
                        // fresh pyre from Resources then takes its place under the graveyard as
                        // the target for the next cremation.
                        pyre.gameObject.AddComponent<Fire>().NoExtinguish();
                        pyre.GetComponent<Fire>().NoSpread();
                        pyre.name = "Pyre Burning";
                        GameObject newPyre = Instantiate(Resources.Load<GameObject>("Buildings/Pyre"), oldPyre.position, oldPyre.rotation, transform);
                        pyre = newPyre.transform;
                        pyre.gameObject.SetActive(false);
                        pyre.name = "Pyre";
                        yield return new WaitForSeconds(60f);
                        Destroy(oldPyre.gameObject);
                        pyreInUse = false;
                    }
                }

                else
                {
                    // With nothing queued, the digger tends a random child tagged CharacterDead,
                    // at the graveyard's height.
                    List<Transform> graves = new List<Transform>();

                    foreach (Transform t in transform.GetComponentsInChildren<Transform>())
                    {
                        if (t.CompareTag("CharacterDead"))
                        {
                            graves.Add(t);
                        }
                    }

                    if (graves.Count > 0)
                    {
                        Transform headstone = graves[Random.Range(0, graves.Count)];
                        graveDigger.GetComponent<AIManager>().interaction = headstone;
                        Vector3 pos = new Vector3(headstone.position.x, transform.position.y, headstone.position.z);
                        graveDigger.GetComponent<AIManager>().NavigateTo(pos, 2f, "Tend Grave");
                    }
                }
            }
        }

        // Cleared once the loop ends after work stops.
        diggingStarted = false;
    }
}
