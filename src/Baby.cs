using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A baby that lies in its house crib until it passes age 5, when it is replaced by a child family
/// member.
/// </summary>
public class Baby : CharacterBase
{
    private void Start ()
    {
		time 				= GameObject.Find ("Game").GetComponent <GameTime> ();
		SetID ();
		
		if(Util.loading)
		{
			Load (Util.gameToLoad + "?tag=" + GetID () + "_");
		}
		
		if(house)
		{
			transform.position = house.transform.Find ("Interior/Crib").position;
			house.transform.Find ("Interior/Crib").gameObject.SetActive (true);
		}
	}

	private void Update ()
	{
		if (age > 5)
		{
			// The child is created and linked to its living parents before this object is destroyed
			// (a baby born after its father's death has none); Destroy takes effect after the
			// frame, so position is still valid for the notice.
			GameObject child 										= family.CreateMember (firstName, gender, age, 500, house);
			family.familyMembers.Remove (GetComponent <CharacterBase>());
			foreach (CharacterBase parent in new CharacterBase[] { mother, father })
			{
				if (parent)
				{
					parent.children.Remove (GetComponent <CharacterBase>());
					parent.children.Add (child.GetComponent <CharacterBase>());
				}
			}
			child.GetComponent <CharacterBase>().mother 			= mother;
			child.GetComponent <CharacterBase>().father 			= father;
			Destroy (gameObject);
			
			if((mother && mother.CompareTag ("Player")) || (father && father.CompareTag ("Player")))
				Notifications.HiddenNotification ("FAMILY", "Your baby, " + firstName + " has grown into a beautiful child.", transform.position);
		}
	}
}
