/*
 * Builds a randomized or saved look for a rigged character by loading meshes and materials from
 * Resources folders chosen by resourseTag, then applying them to the child SkinnedMeshRenderers at
 * every level of detail. Awake runs FetchComponents to sort the child renderers and fill the
 * option lists, and Start or Load then calls CreateRandomCharacter, which picks an index for each
 * slot still at -1 and applies it. ChangeComponent steps one slot through its options, and
 * ChangeArmourMaterial paints the armour renderers. Save, Load and SavePlayer persist the chosen
 * indices through ES2, so the option lists must be loaded in the same order for a saved index to
 * mean the same item. UpdatePortrait briefly moves the renderers to a random layer, renders them
 * into a RenderTexture through a camera on the neck bone, and a coroutine restores the layers half
 * a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomCharacter : MonoBehaviour
{

    /// <summary>
    /// Camera that renders the portrait; found among the children or created by UpdatePortrait,
    /// then reused by DisableCamera.
    /// </summary>
    private Camera portraitCam;
    /// <summary>
    /// Taken in CreateRandomCharacter; its doCheck flag is off while the portrait layers are
    /// swapped and is set back on in DisableCamera.
    /// </summary>
    private SetLayer setLayer;

    /// <summary>
    /// Drives every resource path below and, through its substrings "Female", "Child" and
    /// "Wealthy_...", the gender, the hair style folder and whether beards and bottoms are used.
    /// </summary>
    [Header("Tag For Loading Resources")]
    public string resourseTag;

    /// <summary>
    /// Portrait target; created at 256x256 on first use and reused on later portraits.
    /// </summary>
    public RenderTexture rt;

    /// <summary>
    /// Set only by FetchComponents: "Female" when resourseTag contains that word, otherwise "Male".
    /// </summary>
    public string gender;

    // Character Elements
    Animator anim;

    /// <summary>
    /// Renderers sorted by name substring. Index 0 to 3 are treated as LOD0 to LOD3 (belts and eyes
    /// use only three), so children must appear in that order in the hierarchy.
    /// </summary>
    List<SkinnedMeshRenderer> bodies = new List<SkinnedMeshRenderer>();
    List<SkinnedMeshRenderer> armours = new List<SkinnedMeshRenderer>();
    List<SkinnedMeshRenderer> belts = new List<SkinnedMeshRenderer>();
    List<SkinnedMeshRenderer> coats = new List<SkinnedMeshRenderer>();
    List<SkinnedMeshRenderer> hoods = new List<SkinnedMeshRenderer>();
    List<SkinnedMeshRenderer> eyes = new List<SkinnedMeshRenderer>();

    /// <summary>
    /// Candidate meshes for the hair and beard renderers; for adult males a trailing null entry is
    /// added to each list as a "none" choice.
    /// </summary>
    List<Mesh> hairOptions = new List<Mesh>();
    List<Mesh> beardOptions = new List<Mesh>();

    /// <summary>
    /// Material pools loaded from Resources; the selected* and *Material indices below point into
    /// these lists.
    /// </summary>
    List<Material> beltMaterialOptions = new List<Material>();
    List<Material> topMaterialOptions = new List<Material>();
    List<Material> bottomMaterialOptions = new List<Material>();
    List<Material> shoesMaterialOptions = new List<Material>();
    List<Material> bodyMaterialOptions = new List<Material>();
    List<Material> hairMaterialOptions = new List<Material>();
    List<Material> armourLeatherMaterialOptions = new List<Material>();
    List<Material> armourChainMaterialOptions = new List<Material>();
    List<Material> winterCoatMaterialOptions = new List<Material>();
    List<Material> hoodMaterialOptions = new List<Material>();
    List<Material> eyesMaterialOptions = new List<Material>();

    /// <summary>
    /// Mesh indices into hairOptions and beardOptions; -1 means not chosen yet, so
    /// CreateRandomCharacter picks one at random.
    /// </summary>
    [Header("Selected Accesory Mesh")]
    public int selectedHair = -1;

    public int selectedBeard = -1;

    // Index of the material array that we want to change
    [Header("Renderer Material Index")]
    public List<int> LOD0MatIndex = new List<int>();
    /// <summary>
    /// Each LODnMatIndex list maps a slot to a position in that LOD body renderer's material array:
    /// entry 0 is skin, 1 top, 2 bottom, 3 shoes. Each needs at least four entries.
    /// </summary>
    public List<int> LOD1MatIndex = new List<int>();
    public List<int> LOD2MatIndex = new List<int>();
    public List<int> LOD3MatIndex = new List<int>();

    /// <summary>
    /// Indices into the matching material option lists; -1 marks a slot that CreateRandomCharacter
    /// should randomize.
    /// </summary>
    [Header("Selected Materials")]
    public int bodyMaterial = -1;
    public int topMaterial = -1, bottomMaterial = -1;
    public int beltMaterial = -1, shoesMaterial = -1, hairMaterial = -1, beardMaterial = -1, armourMaterial = -1, winterCoatMaterial = -1, hoodMaterial = -1, eyesMaterial = -1;

    /// <summary>
    /// Normal maps for ages 20, 30, 40 and 50, added in that order so that UpdateAge can address
    /// them by position 0 to 3.
    /// </summary>
    List<Texture2D> ageMaps = new List<Texture2D>();

    /// <summary>
    /// Loads the options before any Start runs, so Load or CreateRandomCharacter called from
    /// elsewhere finds the lists filled.
    /// </summary>
    void Awake()
    {
        FetchComponents();
        anim = GetComponent<Animator>();
    }

    void Start()
    {
        // While Util.loading is set, building is left to Load, which ends by calling
        // CreateRandomCharacter after restoring the saved indices.
        if (!Util.loading)
        {
            CreateRandomCharacter();
        }
    }

    /// <summary>
    /// Sets every choice back to -1 so that the following CreateRandomCharacter call randomizes all
    /// of them instead of keeping the current look.
    /// </summary>
    public void RandomPlayer()
    {
        bodyMaterial = -1;
        topMaterial = -1;
        bottomMaterial = -1;
        beltMaterial = -1;
        shoesMaterial = -1;
        hairMaterial = -1;
        beardMaterial = -1;

        armourMaterial = -1;
        winterCoatMaterial = -1;
        hoodMaterial = -1;
        eyesMaterial = -1;

        selectedHair = -1;
        selectedBeard = -1;

        // Reloads the option lists, so a resourseTag changed since Awake takes effect before the
        // new look is picked.
        FetchComponents();

        CreateRandomCharacter();
    }

    /// <summary>
    /// Sorts the child renderers and fills the option lists from Resources paths built from
    /// resourseTag and gender. A renderer whose name contains several keywords goes into each
    /// matching list.
    /// </summary>
    void FetchComponents()
    {
        // With no tag no path can be built, so the lists keep their old contents and gender is
        // left unchanged.
        if(resourseTag == null)
        {
            return;
        }

        hairOptions.Clear();
        beardOptions.Clear();

        beltMaterialOptions.Clear();
        topMaterialOptions.Clear();
        bottomMaterialOptions.Clear();
        shoesMaterialOptions.Clear();

        bodyMaterialOptions.Clear();
        hairMaterialOptions.Clear();

        armourLeatherMaterialOptions.Clear();
        armourChainMaterialOptions.Clear();
        winterCoatMaterialOptions.Clear();
        hoodMaterialOptions.Clear();

        eyesMaterialOptions.Clear();

        // Example: a tag containing "Female" loads "Characters/Age Maps/Female/Female-20"; any
        // other tag uses the Male folders.
        if (resourseTag.Contains("Female"))
        {
            gender = "Female";
        }
        else
        {
            gender = "Male";
        }

         ageMaps.Add(Resources.Load<Texture2D>("Characters/Age Maps/" + gender + "/" + gender + "-20"));
         ageMaps.Add(Resources.Load<Texture2D>("Characters/Age Maps/" + gender + "/" + gender + "-30"));
         ageMaps.Add(Resources.Load<Texture2D>("Characters/Age Maps/" + gender + "/" + gender + "-40"));
         ageMaps.Add(Resources.Load<Texture2D>("Characters/Age Maps/" + gender + "/" + gender + "-50"));

        // Armour, coat and hood renderers are hidden as they are found; only their materials are
        // set here.
        SkinnedMeshRenderer[] renderers = GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach (SkinnedMeshRenderer smr in renderers)
        {
            if (smr.name.Contains("Armour"))
            {
                armours.Add(smr);
                smr.gameObject.SetActive(false);
            }

            if (smr.name.Contains("Belt"))
            {
                belts.Add(smr);
            }

            if (smr.name.Contains("Body"))
            {
                bodies.Add(smr);
            }

            if (smr.name.Contains("Coat"))
            {
                coats.Add(smr);
                smr.gameObject.SetActive(false);
            }

            if (smr.name.Contains("Eyes"))
            {
                eyes.Add(smr);
            }

            if (smr.name.Contains("Hood"))
            {
                hoods.Add(smr);
                smr.gameObject.SetActive(false);
            }
        }

        // If the character has minimum one hair option
        if (transform.Find("Hair") || transform.Find("Hair LOD_0") )
        {
            // Child tags take their hair styles from the Child folder and all others from the
            // Adult folder; neither list is loaded when the object has no "Hair" or "Hair LOD_0"
            // child.
            if (resourseTag.Contains("Child"))
            {
                hairOptions.AddRange(Resources.LoadAll<Mesh>("Characters/Hair/" + gender + "/Styles/Child"));
            }
            else
            {
                hairOptions.AddRange(Resources.LoadAll<Mesh>("Characters/Hair/" + gender + "/Styles/Adult"));
            }
        }



        // Only adult males get beards and the null "no hair" or "no beard" entry. Example: 3 beard
        // meshes become 4 options, and picking index 3 leaves the Beard renderer without a mesh.
        if (gender == "Male" && !resourseTag.Contains("Child"))
        {

            if (transform.Find("Beard"))
            {
                beardOptions.AddRange(Resources.LoadAll<Mesh>("Characters/Beards/" + resourseTag + "/Styles/"));
            }

            if (beardOptions.Count > 0)
            {
                beardOptions.Add(null);
            }

            if (hairOptions.Count > 0)
            {
                hairOptions.Add(null);
            }
        }

        // Removes every "_A" and "_B" from the tag, so variants ending in "X_A" and "X_B" share
        // the clothing folder "X". The removal is not limited to the end of the tag.
        beltMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/" + resourseTag.Replace("_A", string.Empty).Replace("_B", string.Empty) + "/Belts"));
        topMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/" + resourseTag.Replace("_A", string.Empty).Replace("_B", string.Empty) + "/Tops"));
        bottomMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/" + resourseTag.Replace("_A", string.Empty).Replace("_B", string.Empty) + "/Bottoms"));
        shoesMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/" + resourseTag.Replace("_A", string.Empty).Replace("_B", string.Empty) + "/Shoes"));
        hairMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Hair/" + gender + "/Materials/"));
        hoodMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Hoods/"));

        // Tags containing "Wealthy_Woman" draw armour and coat materials from the Alt folders; all
        // others use the standard ones.
        if (!resourseTag.Contains("Wealthy_Woman"))
        {
            armourLeatherMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Armour_Leather/"));
            armourChainMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Armour_Chain/"));
            winterCoatMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Coats/"));
        }
        else
        {
            armourLeatherMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Armour_Alt_Leather/"));
            armourChainMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Armour_Alt_Chain/"));
            winterCoatMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Coats_Alt/"));
        }

        eyesMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Bodies/Eyes/"));

        // Children use skin materials from a separate per-gender folder.
        if (resourseTag.Contains("Child"))
        {
            bodyMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Bodies/Child/" + gender));
        }
        else
        {
            bodyMaterialOptions.AddRange(Resources.LoadAll<Material>("Characters/Materials/#Bodies/" + gender));
        }
    }

    /// <summary>
    /// Applies the current indices to the renderers and first fills any index still at -1 with
    /// Random.Range(0, count), which excludes count. Earlier choices, such as ones restored by
    /// Load, are kept.
    /// </summary>
    public void CreateRandomCharacter()
    {
        setLayer = GetComponent<SetLayer>();
        if (selectedHair == -1)
        {
            // With an empty option list Random.Range(0, 0) returns 0, which the later Count checks
            // keep from being used.
            selectedHair = Random.Range(0, hairOptions.Count);
        }
        if (selectedBeard == -1)
        {
            selectedBeard = Random.Range(0, beardOptions.Count);
        }

        // If the character has minimum one hair option
        if (hairOptions.Count > 0)
        {
            if (hairMaterial == -1)
            {
                hairMaterial = Random.Range(0, hairMaterialOptions.Count);
            }
            // A single "Hair" renderer gets both mesh and material; the LOD hair renderers only
            // get the material, so their meshes stay as authored. All four LOD children must exist
            // in that case.
            if (transform.Find("Hair"))
            {
                transform.Find("Hair").GetComponent<SkinnedMeshRenderer>().sharedMesh = hairOptions[selectedHair];
                transform.Find("Hair").GetComponent<SkinnedMeshRenderer>().material = hairMaterialOptions[hairMaterial];
            }
            else
			{
				transform.Find("Hair LOD_0").GetComponent<SkinnedMeshRenderer>().material = hairMaterialOptions[hairMaterial];
				transform.Find("Hair LOD_1").GetComponent<SkinnedMeshRenderer>().material = hairMaterialOptions[hairMaterial];
				transform.Find("Hair LOD_2").GetComponent<SkinnedMeshRenderer>().material = hairMaterialOptions[hairMaterial];
				transform.Find("Hair LOD_3").GetComponent<SkinnedMeshRenderer>().material = hairMaterialOptions[hairMaterial];
			}
        }

        if (beardOptions.Count > 0)
        {
            // The beard reuses the hair material, so beard and hair colour always match.
            transform.Find("Beard").GetComponent<SkinnedMeshRenderer>().sharedMesh = beardOptions[selectedBeard];
            transform.Find("Beard").GetComponent<SkinnedMeshRenderer>().material = hairMaterialOptions[hairMaterial];
        }

        // Renderer.materials returns a copy of the array, so the four copies are edited below and
        // written back together at the end.
        Material[] shareBodyMaterials = bodies[0].materials;
        Material[] shareBodyMaterials1 = bodies[1].materials;
        Material[] shareBodyMaterials2 = bodies[2].materials;
        Material[] shareBodyMaterials3 = bodies[3].materials;

        if (beltMaterialOptions.Count > 0)
        {
            if (beltMaterial == -1)
            {
                beltMaterial = Random.Range(0, beltMaterialOptions.Count);
            }

            // Belts have three renderers, so belts needs at least three entries; coats and hoods
            // below need four.
            belts[0].material = beltMaterialOptions[beltMaterial];
            belts[1].material = beltMaterialOptions[beltMaterial];
            belts[2].material = beltMaterialOptions[beltMaterial];
        }

		// Coat and hood materials are set only when both the pool and the renderers exist; the
		// renderers stay hidden.
		if (winterCoatMaterialOptions.Count > 0 && coats.Count > 0)
		{
			if (winterCoatMaterial == -1)
			{
				winterCoatMaterial = Random.Range(0, winterCoatMaterialOptions.Count);
			}
			coats[0].material = winterCoatMaterialOptions[winterCoatMaterial];
			coats[1].material = winterCoatMaterialOptions[winterCoatMaterial];
			coats[2].material = winterCoatMaterialOptions[winterCoatMaterial];
			coats[3].material = winterCoatMaterialOptions[winterCoatMaterial];
		}

		if (hoodMaterialOptions.Count > 0 && hoods.Count > 0)
		{
			if (hoodMaterial == -1)
			{
				hoodMaterial = Random.Range(0, hoodMaterialOptions.Count);
			}
			hoods[0].material = hoodMaterialOptions[hoodMaterial];
			hoods[1].material = hoodMaterialOptions[hoodMaterial];
			hoods[2].material = hoodMaterialOptions[hoodMaterial];
			hoods[3].material = hoodMaterialOptions[hoodMaterial];
		}

		if (eyesMaterialOptions.Count > 0)
        {
            if (eyesMaterial == -1)
            {
                eyesMaterial = Random.Range(0, eyesMaterialOptions.Count);
            }

            eyes[0].material = eyesMaterialOptions[eyesMaterial];
            eyes[1].material = eyesMaterialOptions[eyesMaterial];
            eyes[2].material = eyesMaterialOptions[eyesMaterial];
        }

        if (bodyMaterialOptions.Count > 0)
        {
            if (bodyMaterial == -1)
            {
                bodyMaterial = Random.Range(0, bodyMaterialOptions.Count);
            }

            // LODnMatIndex[0] chooses which slot of each LOD material array holds the skin.
            shareBodyMaterials[LOD0MatIndex[0]] = bodyMaterialOptions[bodyMaterial];
            shareBodyMaterials1[LOD1MatIndex[0]] = bodyMaterialOptions[bodyMaterial];
            shareBodyMaterials2[LOD2MatIndex[0]] = bodyMaterialOptions[bodyMaterial];
            shareBodyMaterials3[LOD3MatIndex[0]] = bodyMaterialOptions[bodyMaterial];
        }

        if (topMaterialOptions.Count > 0)
        {
            if (topMaterial == -1)
            {
                topMaterial = Random.Range(0, topMaterialOptions.Count);
            }

            shareBodyMaterials[LOD0MatIndex[1]] = topMaterialOptions[topMaterial];
            shareBodyMaterials1[LOD1MatIndex[1]] = topMaterialOptions[topMaterial];
            shareBodyMaterials2[LOD2MatIndex[1]] = topMaterialOptions[topMaterial];
            shareBodyMaterials3[LOD3MatIndex[1]] = topMaterialOptions[topMaterial];
        }

        // Tags containing "Wealthy_Female" skip the bottom slot, leaving the bottom material the
        // model already has.
        if (!resourseTag.Contains("Wealthy_Female"))
        {
            if (bottomMaterialOptions.Count > 0)
            {
                if (bottomMaterial == -1)
                {
                    bottomMaterial = Random.Range(0, bottomMaterialOptions.Count);
                }

                shareBodyMaterials[LOD0MatIndex[2]] = bottomMaterialOptions[bottomMaterial];
                shareBodyMaterials1[LOD1MatIndex[2]] = bottomMaterialOptions[bottomMaterial];
                shareBodyMaterials2[LOD2MatIndex[2]] = bottomMaterialOptions[bottomMaterial];
                shareBodyMaterials3[LOD3MatIndex[2]] = bottomMaterialOptions[bottomMaterial];

            }
        }

        if (shoesMaterialOptions.Count > 0)
        {
            if (shoesMaterial == -1)
            {
                shoesMaterial = Random.Range(0, shoesMaterialOptions.Count);
            }

            shareBodyMaterials[LOD0MatIndex[3]] = shoesMaterialOptions[shoesMaterial];
            shareBodyMaterials1[LOD1MatIndex[3]] = shoesMaterialOptions[shoesMaterial];
            shareBodyMaterials2[LOD2MatIndex[3]] = shoesMaterialOptions[shoesMaterial];
            shareBodyMaterials3[LOD3MatIndex[3]] = shoesMaterialOptions[shoesMaterial];
        }

        // Writing the arrays back is what puts the edited slots on the renderers.
        bodies[0].materials = shareBodyMaterials;
		bodies[1].materials = shareBodyMaterials1;
		bodies[2].materials = shareBodyMaterials2;
		bodies[3].materials = shareBodyMaterials3;

		// Age and portrait both read CharacterBase, so objects without one only get the materials.
		if (GetComponent<CharacterBase>())
        {
			UpdateAge();
			UpdatePortrait();
        }
    }

    /// <summary>
    /// Advances one named slot to its next option, wrapping to 0 at the end. Example: with 4 belt
    /// materials, index 3 becomes 4 and then 0. An index of -1 becomes 0. Names other than the
    /// listed ones change nothing.
    /// </summary>
    public void ChangeComponent(string _currentComponent)
    {
        // Read even for slots that do not touch the body, since the arrays are written back
        // unconditionally at the end.
        Material[] shareBodyMaterials = bodies[0].materials;
        Material[] shareBodyMaterials1 = bodies[1].materials;
        Material[] shareBodyMaterials2 = bodies[2].materials;
        Material[] shareBodyMaterials3 = bodies[3].materials;


        if (_currentComponent == "Belt")
        {
            beltMaterial++;
            if (beltMaterial >= beltMaterialOptions.Count)
            {
                beltMaterial = 0;
            }
            belts[0].material = beltMaterialOptions[beltMaterial];
            belts[1].material = beltMaterialOptions[beltMaterial];
            belts[2].material = beltMaterialOptions[beltMaterial];
        }

        if (_currentComponent == "Body")
        {
            // Skin and eyes advance together but wrap on their own counts. Example: with 5 skins
            // and 3 eyes, skin 4 pairs with eyes 1 after wrapping.
            bodyMaterial++;
            eyesMaterial++;
            if (bodyMaterial >= bodyMaterialOptions.Count)
            {
                bodyMaterial = 0;
            }

            shareBodyMaterials[LOD0MatIndex[0]] = bodyMaterialOptions[bodyMaterial];
            shareBodyMaterials1[LOD1MatIndex[0]] = bodyMaterialOptions[bodyMaterial];
            shareBodyMaterials2[LOD2MatIndex[0]] = bodyMaterialOptions[bodyMaterial];
            shareBodyMaterials3[LOD3MatIndex[0]] = bodyMaterialOptions[bodyMaterial];

            if (eyesMaterial >= eyesMaterialOptions.Count)
            {
                eyesMaterial = 0;
            }

            eyes[0].material = eyesMaterialOptions[eyesMaterial];
            eyes[1].material = eyesMaterialOptions[eyesMaterial];
            eyes[2].material = eyesMaterialOptions[eyesMaterial];
        }

        if (_currentComponent == "Top")
        {
            topMaterial++;
            if (topMaterial >= topMaterialOptions.Count)
            {
                topMaterial = 0;
            }

            shareBodyMaterials[LOD0MatIndex[1]] = topMaterialOptions[topMaterial];
            shareBodyMaterials1[LOD1MatIndex[1]] = topMaterialOptions[topMaterial];
            shareBodyMaterials2[LOD2MatIndex[1]] = topMaterialOptions[topMaterial];
            shareBodyMaterials3[LOD3MatIndex[1]] = topMaterialOptions[topMaterial];
        }

        if (_currentComponent == "Bottom")
        {
            bottomMaterial++;
            if (bottomMaterial >= bottomMaterialOptions.Count)
            {
                bottomMaterial = 0;
            }

            shareBodyMaterials[LOD0MatIndex[2]] = bottomMaterialOptions[bottomMaterial];
            shareBodyMaterials1[LOD1MatIndex[2]] = bottomMaterialOptions[bottomMaterial];
            shareBodyMaterials2[LOD2MatIndex[2]] = bottomMaterialOptions[bottomMaterial];
            shareBodyMaterials3[LOD3MatIndex[2]] = bottomMaterialOptions[bottomMaterial];
        }

        if (_currentComponent == "Shoe")
        {
            shoesMaterial++;
            if (shoesMaterial >= shoesMaterialOptions.Count)
            {
                shoesMaterial = 0;
            }

            shareBodyMaterials[LOD0MatIndex[3]] = shoesMaterialOptions[shoesMaterial];
            shareBodyMaterials1[LOD1MatIndex[3]] = shoesMaterialOptions[shoesMaterial];
            shareBodyMaterials2[LOD2MatIndex[3]] = shoesMaterialOptions[shoesMaterial];
            shareBodyMaterials3[LOD3MatIndex[3]] = shoesMaterialOptions[shoesMaterial];
        }

        if (_currentComponent == "Hair")
        {
            // Only the single "Hair" renderer is changed; the LOD hair renderers are left alone.
            selectedHair++;
            if (selectedHair >= hairOptions.Count)
            {
                selectedHair = 0;
            }
            transform.Find("Hair").GetComponent<SkinnedMeshRenderer>().sharedMesh = hairOptions[selectedHair];
        }

        if (_currentComponent == "Beard")
        {
            selectedBeard++;
            if (selectedBeard >= beardOptions.Count)
            {
                selectedBeard = 0;
            }
            transform.Find("Beard").GetComponent<SkinnedMeshRenderer>().sharedMesh = beardOptions[selectedBeard];
        }

        if (_currentComponent == "Hair Colour")
        {
            hairMaterial++;
            if (hairMaterial >= hairMaterialOptions.Count)
            {
                hairMaterial = 0;
            }

            // The beard follows the new hair colour when a "Beard" child exists.
            transform.Find("Hair").GetComponent<SkinnedMeshRenderer>().material = hairMaterialOptions[hairMaterial];
            if (transform.Find("Beard"))
            {
                transform.Find("Beard").GetComponent<SkinnedMeshRenderer>().material = hairMaterialOptions[hairMaterial];
            }
        }

        // Commits any body slot edits made above; for other slots this writes back unchanged
        // copies.
        bodies[0].materials = shareBodyMaterials;
		bodies[1].materials = shareBodyMaterials1;
		bodies[2].materials = shareBodyMaterials2;
		bodies[3].materials = shareBodyMaterials3;
	}

    /// <summary>
    /// Chooses a normal map by CharacterBase.age and sets it as "_BumpMap" on the skin material of
    /// each LOD. The materials getter gives the renderer's own material instances, so no write-back
    /// is needed.
    /// </summary>
    public void UpdateAge()
    {
        int age = GetComponent<CharacterBase>().age;

        // Age bands: under 30 uses map 0, 30 to 39 map 1, 40 to 49 map 2, 50 and over map 3.
        // Example: age 45 falls in the third branch and gets ageMaps[2].
        if (age < 30)
        {
            bodies[0].materials[LOD0MatIndex[0]].SetTexture("_BumpMap", ageMaps[0]);
			bodies[1].materials[LOD1MatIndex[0]].SetTexture("_BumpMap", ageMaps[0]);
			bodies[2].materials[LOD2MatIndex[0]].SetTexture("_BumpMap", ageMaps[0]);
			bodies[3].materials[LOD3MatIndex[0]].SetTexture("_BumpMap", ageMaps[0]);
		}
        else if (age >= 30 && age < 40)
        {
            bodies[0].materials[LOD0MatIndex[0]].SetTexture("_BumpMap", ageMaps[1]);
			bodies[1].materials[LOD1MatIndex[0]].SetTexture("_BumpMap", ageMaps[1]);
			bodies[2].materials[LOD2MatIndex[0]].SetTexture("_BumpMap", ageMaps[1]);
			bodies[3].materials[LOD3MatIndex[0]].SetTexture("_BumpMap", ageMaps[1]);
		} else if(age >= 40 && age < 50)
        {
            bodies[0].materials[LOD0MatIndex[0]].SetTexture("_BumpMap", ageMaps[2]);
			bodies[1].materials[LOD1MatIndex[0]].SetTexture("_BumpMap", ageMaps[2]);
			bodies[2].materials[LOD2MatIndex[0]].SetTexture("_BumpMap", ageMaps[2]);
			bodies[3].materials[LOD3MatIndex[0]].SetTexture("_BumpMap", ageMaps[2]);
		} else if(age >= 50)
        {
            bodies[0].materials[LOD0MatIndex[0]].SetTexture("_BumpMap", ageMaps[3]);
			bodies[1].materials[LOD1MatIndex[0]].SetTexture("_BumpMap", ageMaps[3]);
			bodies[2].materials[LOD2MatIndex[0]].SetTexture("_BumpMap", ageMaps[3]);
			bodies[3].materials[LOD3MatIndex[0]].SetTexture("_BumpMap", ageMaps[3]);
		}
    }

    /*------------------------------------------------LOAD/SAVE--------------------------------------------------------*/

    public void Save(string _toSave)
    {
        // Key is the caller's prefix plus the CharacterBase ID plus "_CustomCharacter". The change
        // is local, since strings are passed by value.
        _toSave += GetComponent<CharacterBase>().GetID() + "_CustomCharacter";

        // Dead characters are not written; objects without CharacterBase would pass this check.
        if (!GetComponent<CharacterBase>() || (GetComponent<CharacterBase>() && !GetComponent<CharacterBase>().dead))
        {
            ES2.Save(this, _toSave);
        }
    }

    /// <summary>
    /// Unlike Save, uses the given key as it is, so the caller must already include the ID and
    /// suffix.
    /// </summary>
    public void Load(string _toLoad)
    {
        if (!GetComponent<CharacterBase>() || (GetComponent<CharacterBase>() && !GetComponent<CharacterBase>().dead))
        {
            if (ES2.Exists(_toLoad))
            {
                // ES2 yields a CustomCharacter; only its index fields are copied, and its
                // GameObject is destroyed afterwards.
                CustomCharacter loaded = ES2.Load<CustomCharacter>(_toLoad);

                selectedHair = loaded.selectedHair;
                selectedBeard = loaded.selectedBeard;
                hairMaterial = loaded.hairMaterial;
                beardMaterial = loaded.beardMaterial;
                bodyMaterial = loaded.bodyMaterial;
                bottomMaterial = loaded.bottomMaterial;
                topMaterial = loaded.topMaterial;
                shoesMaterial = loaded.shoesMaterial;
                beltMaterial = loaded.beltMaterial;

                armourMaterial = loaded.armourMaterial;
                winterCoatMaterial = loaded.winterCoatMaterial;
                eyesMaterial = loaded.eyesMaterial;
                hoodMaterial = loaded.hoodMaterial;

                Destroy(loaded.gameObject);
            }
        }

        // Runs even when nothing was loaded or the character is dead; any index still at -1 is
        // then randomized.
        CreateRandomCharacter();
    }

    /*------------------------------------------------PORTRAIT--------------------------------------------------------*/

    public void UpdatePortrait()
    {
        // Dead characters get no new portrait unless buryCorpse is set.
        if (GetComponent<CharacterBase>().dead && !GetComponent<CharacterBase>().buryCorpse)
        {
            return;
        }

        // Paused until DisableCamera has put the renderers back on their normal layer.
        setLayer.doCheck = false;

        // The camera prefab is created once and parented to the neck bone; SetParent with false
        // keeps the prefab's local offset relative to the neck.
        if (!GetComponentInChildren<Camera>())
        {
            GameObject cam = Instantiate(Resources.Load("GUI/ProfilePics/Cam")) as GameObject;
            Transform neck = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:Neck");
            portraitCam = cam.GetComponent<Camera>();
            cam.transform.SetParent(neck, false);
        }
        else
        {
            portraitCam = GetComponentInChildren<Camera>();
        }

        if (!GetComponent<CharacterBase>() || (GetComponent<CharacterBase>() && !GetComponent<CharacterBase>().dead))
        {
            // Random.Range(20, 26) yields a layer from 20 to 25. Example: layer 22 gives the mask
            // 1 << 22 = 4194304, so camera and light affect only that layer.
            int randLayer = Random.Range(20, 26);
            portraitCam.GetComponent<Camera>().cullingMask = 1 << randLayer;
            portraitCam.GetComponent<Light>().cullingMask = 1 << randLayer;

            // Every renderer, Hair and Beard included, moves to the portrait layer so the camera
            // sees the character alone on it.
            foreach (SkinnedMeshRenderer renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                renderer.gameObject.layer = randLayer;
            }

            if (transform.Find("Hair"))
            {
                transform.Find("Hair").gameObject.layer = randLayer;
            }

            if (transform.Find("Beard"))
            {
                transform.Find("Beard").gameObject.layer = randLayer;
            }
        }

        // Left on for half a second by DisableCamera so the camera can render into rt.
        portraitCam.GetComponent<Camera>().enabled = true;
        portraitCam.GetComponent<Light>().enabled = true;

        // Created only when none is assigned, so each character keeps one texture across portrait
        // updates.
        if (!rt)
        {
            rt = new RenderTexture(256, 256, 32, RenderTextureFormat.ARGB32);
            rt.Create();
        }

        portraitCam.GetComponent<Camera>().targetTexture = rt;

        // Only the object tagged Player shows its texture in the "PlayerPortrait" RawImage.
        if (transform.CompareTag("Player"))
        {
            GameObject.Find("PlayerPortrait").GetComponent<RawImage>().texture = GetPortrait();
        }

        // Must follow the layer change, since the coroutine restores layers and turns doCheck back
        // on.
        StartCoroutine(DisableCamera());

    }

    public RenderTexture GetPortrait()
    {
        return rt;
    }

    /// <summary>
    /// Holds the Animator "Portrait" flag during the half-second capture, then turns the camera and
    /// light off and puts the renderers back on SetLayer.curLayer.
    /// </summary>
    IEnumerator DisableCamera()
    {
        if (GetComponent<Animator>())
        {
            GetComponent<Animator>().SetBool("Portrait", true);
        }
        yield return new WaitForSeconds(0.5f);

        portraitCam.GetComponent<Camera>().enabled = false;
        portraitCam.GetComponent<Light>().enabled = false;

        // Layers are restored only when they were changed, which is the same
        // living-or-no-CharacterBase check as in UpdatePortrait.
        if (!GetComponent<CharacterBase>() || (GetComponent<CharacterBase>() && !GetComponent<CharacterBase>().dead))
        {
            foreach (SkinnedMeshRenderer renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                renderer.gameObject.layer = GetComponent<SetLayer>().curLayer;
            }

            if (transform.Find("Hair"))
            {
                transform.Find("Hair").gameObject.layer = GetComponent<SetLayer>().curLayer;
            }

            if (transform.Find("Beard"))
            {
                transform.Find("Beard").gameObject.layer = GetComponent<SetLayer>().curLayer;
            }
        }


        if (GetComponent<Animator>())
        {
            GetComponent<Animator>().SetBool("Portrait", false);
        }

        // Re-enabled last, after every layer is restored.
        setLayer.doCheck = true;

    }

    /// <summary>
    /// Fills empty name fields with random names by gender, passes typed names to Util.RandomName,
    /// then saves the look, tag and both names under fixed "CharacterCreator?tag=" keys.
    /// </summary>
    public void SavePlayer()
    {

        Text firstName = GameObject.Find("FirstName").GetComponent<Text>();
        Text lastName = GameObject.Find("LastName").GetComponent<Text>();

        if (firstName.text == string.Empty)
        {
            if (gender == "Male")
            {
                RandomName("first_m");
            }
            else
            {
                RandomName("first_f");
            }
        }
        else
        {
            FindObjectOfType<Util>().RandomName(string.Empty, firstName.text);
        }

        if (lastName.text == string.Empty)
        {
            RandomName("last");
        }
        else
        {
            FindObjectOfType<Util>().RandomName(string.Empty, lastName.text);
        }

        // The _Base key stores resourseTag, which picks the resource folders the saved indices
        // refer to.
        ES2.Save(this, "CharacterCreator?tag=_Creator");
        ES2.Save(resourseTag, "CharacterCreator?tag=_Base");
        ES2.Save(firstName.text, "CharacterCreator?tag=_Name");
        ES2.Save(lastName.text, "CharacterCreator?tag=_Family");
    }

    // Fills a random name in to the NameInputField, so if we add name types or name list this auto updates from that and is not hard coded.
    public void RandomName(string _type)
    {
        // Each named Text sits inside an InputField on its parent, and names are written to that
        // field.
        InputField firstNameField = GameObject.Find("FirstName").transform.parent.GetComponent<InputField>();
        InputField lastNameField = GameObject.Find("LastName").transform.parent.GetComponent<InputField>();

        Util util = FindObjectOfType<Util>();

        // Only "first_m", "first_f" and "last" are handled; other types do nothing.
        if (_type == "first_m" || _type == "first_f")
        {
            firstNameField.text = util.RandomName(_type, string.Empty);
        }

        if (_type == "last")
        {
            lastNameField.text = util.RandomName("last", string.Empty);
        }
    }

    /// <summary>
    /// Applies one armour material to all four armour renderers. "Leather" picks from the leather
    /// pool and any other value from the chain pool.
    /// </summary>
    public void ChangeArmourMaterial(string _type)
    {
        // The index is drawn from the leather count and also used for the chain pool, so the chain
        // pool must hold at least as many materials. The choice is kept across type switches.
        if (armourMaterial == -1)
        {
            armourMaterial = Random.Range(0, armourLeatherMaterialOptions.Count);
        }

        if (_type == "Leather")
        {
            armours[0].material = armourLeatherMaterialOptions[armourMaterial];
            armours[1].material = armourLeatherMaterialOptions[armourMaterial];
            armours[2].material = armourLeatherMaterialOptions[armourMaterial];
            armours[3].material = armourLeatherMaterialOptions[armourMaterial];
        }
        else
        {
            armours[0].material = armourChainMaterialOptions[armourMaterial];
            armours[1].material = armourChainMaterialOptions[armourMaterial];
            armours[2].material = armourChainMaterialOptions[armourMaterial];
            armours[3].material = armourChainMaterialOptions[armourMaterial];
        }
    }

}
