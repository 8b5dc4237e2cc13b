/*
 * Sends any CardboardBoxMainMenu box that enters this trigger back to its stored start position
 * and turns it by a random angle about a random axis.
 */
using UnityEngine;

public class BoxResetterMainMenu : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
    {
        
    }

	private void OnTriggerEnter(Collider other) {
		if (other.GetComponent<CardboardBoxMainMenu>()) {
			Debug.Log("box hit");
			other.transform.position = other.GetComponent<CardboardBoxMainMenu>().startPos;
			other.transform.Rotate(new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)), Random.Range(0.0f, 360.0f));
		}
	}
}
