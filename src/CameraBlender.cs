using System.Collections;
using UnityEngine;

/// <summary>
/// Blends the projection of the camera on this object toward a target matrix, element by element.
/// A new blend replaces one still running.
/// </summary>
public class CameraBlender : MonoBehaviour
{
	private int m_blendId;

	public void BlendToMatrix (Matrix4x4 target, float duration)
	{
		m_blendId++;
		StartCoroutine (Blend (m_blendId, target, duration));
	}

	private IEnumerator Blend (int id, Matrix4x4 target, float duration)
	{
		Camera cam = GetComponent<Camera> ();
		Matrix4x4 from = cam.projectionMatrix;
		float time = 0.0f;
		while (time < duration) {
			time += Time.deltaTime;
			if (id != m_blendId)
				yield break;
			Matrix4x4 m = new Matrix4x4 ();
			for (int i = 0; i < 16; i++) {
				m [i] = Mathf.Lerp (from [i], target [i], time / duration);
			}
			cam.projectionMatrix = m;
			yield return null;
		}
		if (id == m_blendId)
			cam.projectionMatrix = target;
	}
}
