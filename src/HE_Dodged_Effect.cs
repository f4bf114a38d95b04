using UnityEngine;

public class HE_Dodged_Effect : MonoBehaviour {
	
	public	Color	m_Color;
	public	float 	m_DieTimer;
	
	// Use this for initialization
	void Start () {
		GetComponent<Renderer>().material.color = m_Color;
	}
	
	// Update is called once per frame
	void Update () {
		
		// The effect drifts upward one unit per second until the timer runs out.
		m_DieTimer -= Time.deltaTime;
		
		if(m_DieTimer <= 0f)
			Destroy(gameObject);
		
		transform.Translate(0f, Time.deltaTime, 0f);
	}
}
