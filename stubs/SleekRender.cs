// Stand-in for SleekRender (a post-effect renderer): its settings as a plain object, and the camera
// component that holds them. Nothing is rendered.
using UnityEngine;

namespace SleekRender
{
	public class SleekRenderSettings : ScriptableObject { }

	public class SleekRenderPostProcess : MonoBehaviour { public SleekRenderSettings settings; }
}
