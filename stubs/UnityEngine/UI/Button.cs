// Stand-in for the Unity engine (UnityEngine.UI.Button): a uGUI button; only its interactable flag is kept.
namespace UnityEngine.UI
{
	public class Button : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}
}
