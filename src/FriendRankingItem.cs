using TMPro;
using UnityEngine;

/// <summary>
/// One friend in the ranking.
/// </summary>
public class FriendRankingItem : MonoBehaviour
{
	public PositionServer.PlayerPosition Friend;
	public TextMeshPro NameText, PlatformText, PositionText;
	public Renderer Picture;
	public GameObject YoBorder;
}
