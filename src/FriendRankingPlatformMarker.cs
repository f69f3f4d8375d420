using TMPro;
using UnityEngine;

/// <summary>
/// A platform number along the ranking.
/// </summary>
public class FriendRankingPlatformMarker : MonoBehaviour
{
	public TextMeshPro PlatformText;
}
