using UnityEngine;

/// <summary>
/// Sits on the GlobalManager prefab and plays named clips from Resources on its AudioSource.
/// </summary>
public class SfxModule : MonoBehaviour {
    public void PlaySound(string name) {
        AudioSource source = GetComponent<AudioSource>();
        source.clip = (AudioClip)Resources.Load(name);
        source.Play();
    }
}
