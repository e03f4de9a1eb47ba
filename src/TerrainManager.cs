using UnityEngine;

/// <summary>
/// Holder for the level's ground; LevelManager only keeps a reference to it.
/// </summary>
public class TerrainManager : MonoBehaviour {
}
