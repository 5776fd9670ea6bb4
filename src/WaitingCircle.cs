/// <summary>
/// Spins its transform about z at speed degrees per second; SetActive shows or hides its
/// GameObject.
/// </summary>
[System.Serializable]
public class WaitingCircle : UnityEngine.MonoBehaviour
{
	public float speed = 100.0f;

	void Update ()
	{
		transform.Rotate ( new UnityEngine.Vector3( 0f, 0f, UnityEngine.Time.deltaTime * speed ) );
	}

	public void SetActive( bool a )
	{
		this.gameObject.SetActive( a );
	}
}
