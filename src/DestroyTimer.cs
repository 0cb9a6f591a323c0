/*
 * Destroys its GameObject once DestroyTime seconds have passed after Start; a DestroyTime of zero
 * or less never destroys it.
 */
using UnityEngine;

public class DestroyTimer : MonoBehaviour {
    public float DestroyTime = 1.0f;
    float m_timer = -1;

    void Start ()
    {
        m_timer = DestroyTime;
    }

    void Update ()
    {
		if(m_timer > 0)
        {
            m_timer -= Time.deltaTime;
            if(m_timer <= 0)
            {
                Destroy(gameObject);
                m_timer = -1;
            }
        }
    }
}
