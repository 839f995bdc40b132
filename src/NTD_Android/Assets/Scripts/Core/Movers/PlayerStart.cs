using UnityEngine;
using static ShmUtils;

/// <summary>
/// Handles where the player should be placed when loading a map.
/// </summary>
public class PlayerStart : Singleton<PlayerStart>
{
	public Vector2 GetPosition()
	{
		return TileBase.WorldToLocal(transform.position);
	}

    /// <summary>
    /// Moves an already present player to this spot when the map loads; skipped outside play mode.
    /// </summary>
    private void Awake()
    {
        if (Application.isPlaying && PlayerMover.GetPlayerHitable())
        {
			PlayerMover.GetPlayerHitable().transform.position = TileBase.LocalToWorld(GetPosition(), 0f);
        }
    }
}
