using UnityEngine;

public class AnimatorTime : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Lets the animation keep running when Time.timeScale is 0, such as during a pause.
		GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
