/*
 * Holds one corner's state and picks its texture through TPHelper: outline after Reset, stone when
 * locked, off for an unlocked interior and on when done. A locked corner ignores Done and repeated
 * Lock calls.
 */
using UnityEngine;
using DigitalRuby.Tween;

public class UnitCorner : MonoBehaviour {

    public bool m_isInterior = false;

    public bool m_isDone = false;

    public bool m_verticalLink = false;

    public bool m_horizontalLink = false;

    /// <summary>
    /// Set only by SetInterior(true) or Lock; Reset does not clear it.
    /// </summary>
    private bool m_isLock = false;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Clears the four public flags and restores the outline texture.
    /// </summary>
    public void Reset()
    {
        m_isInterior = false;
        m_isDone = false;
        m_verticalLink = false;
        m_horizontalLink = false;

        TPHelper tph = this.GetComponent<TPHelper>();
        if (tph != null)
        {
            tph.SetTexture("piece_outline.png");
        }
    }

    /// <summary>
    /// Marks the corner as interior even when no TPHelper is present, but records the lock only
    /// when one is found.
    /// </summary>
    public void SetInterior(bool isLock)
    {
        m_isInterior = true;

        TPHelper tph = this.GetComponent<TPHelper>();
        if (tph != null)
        {
            if (isLock)
            {
                m_isLock = true;
                tph.SetTexture("piece_stone.png");
            }
            else
            {
                tph.SetTexture("piece_off.png");
            }
        }
    }

    public void Done()
    {
        if(m_isLock)
        {
            return;
        }

        m_isDone = true;

        TPHelper tph = this.GetComponent<TPHelper>();
        if (tph != null)
        {
            tph.SetTexture("piece_on.png");
        }
    }

    public void Lock()
    {
        if(m_isLock)
        {
            return;
        }

        m_isLock = true;

        TPHelper tph = this.GetComponent<TPHelper>();
        if (tph != null)
        {
            tph.SetTexture("piece_stone.png");
        }
    }
}
