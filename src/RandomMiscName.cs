/*
 * Picks a random line from the miscNames text resource. Only outside play mode, it sets that line,
 * an underscore and a random value as the AnimalManager's name.
 */
using UnityEngine;
using System.Collections;

public class RandomMiscName : MonoBehaviour
{
    public void GenerateName()
    {
        ArrayList animalNames = new ArrayList();
        TextAsset _data = Resources.Load<TextAsset>("textData/miscNames");
        animalNames.AddRange(_data.text.Split('\n'));

        if (!Application.isPlaying)
        {
            if (GetComponent<AnimalManager>()) GetComponent<AnimalManager>().animalName = animalNames[Random.Range(0, animalNames.Count)].ToString() + "_" + Random.value;
        }
    }
}
