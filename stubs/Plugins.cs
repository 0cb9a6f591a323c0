// Stand-ins for two third-party plug-ins:
// - TPHelper, the texture-atlas helper: SetTexture records the texture the object's mesh shows.
// - DigitalRuby.Tween, a tween library of which the game names only the namespace.
using UnityEngine;

public class TPHelper : MonoBehaviour
{
	public string texture;

	public void SetTexture(string name)
	{
		texture = name;
	}
}

namespace DigitalRuby.Tween
{
}
