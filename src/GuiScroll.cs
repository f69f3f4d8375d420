using UnityEngine;

/// <summary>
/// Slides its content toward TargetOffset, kept within the content's width.
/// </summary>
public class GuiScroll : MonoBehaviour
{
	public Vector2 ContentSize;
	public Rect Window;
	public Vector3 TargetOffset;

	public Vector3 ClampOffset(Vector3 offset)
	{
		offset.x = Mathf.Clamp(offset.x, -Mathf.Max(ContentSize.x - Window.size.x, 0f), 0f);
		return offset;
	}

	void Update()
	{
		Vector3 p = transform.localPosition;
		float t = Mathf.Clamp01(10f * Time.deltaTime);
		transform.localPosition = new Vector3(Mathf.Lerp(p.x, TargetOffset.x, t), Mathf.Lerp(p.y, TargetOffset.y, t), Mathf.Lerp(p.z, TargetOffset.z, t));
	}
}
