using UnityEngine;

/// <summary>
/// A named sound, as the scenes list them in the inspector.
/// </summary>
[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;
}
