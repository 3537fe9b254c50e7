using System.Collections;
using UnityEngine;

/// <summary>
/// A character's voice. Lines are the clips in Resources/Voices/&lt;gender&gt;/&lt;kind&gt; (Chat, Yell,
/// Shock). The speaker (slot 0) starts at once and the listener (slot 1) answers a line later; a
/// chat goes on turn by turn until StopSpeak.
/// </summary>
public class Voices : MonoBehaviour
{
    public float lineLength = 3;
    AudioSource source;
    Coroutine speaking;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        if (!source)
        {
            source = gameObject.AddComponent<AudioSource>();
        }
    }

    public void StartSpeak(string _kind, int _slot)
    {
        StopSpeak();
        speaking = StartCoroutine(Speak(_kind, _slot));
    }

    public void StopSpeak()
    {
        if (speaking != null)
        {
            StopCoroutine(speaking);
            speaking = null;
        }
        source.Stop();
    }

    IEnumerator Speak(string _kind, int _slot)
    {
        AudioClip[] lines = Resources.LoadAll<AudioClip>("Voices/" + GetComponent<CharacterBase>().gender + "/" + _kind);

        yield return new WaitForSeconds(_slot * lineLength);

        do
        {
            if (lines.Length > 0)
            {
                source.clip = lines[Random.Range(0, lines.Length)];
                source.Play();
            }
            yield return new WaitForSeconds(lineLength * 2);
        } while (_kind == "Chat");

        speaking = null;
    }
}
