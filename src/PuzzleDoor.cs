/*
 * Shows exactly one of three board objects for a layout type. Board fields that are null are
 * skipped.
 */
using UnityEngine;

public class PuzzleDoor : MonoBehaviour
{
    public GameObject board4x4, board6x6, board9x9;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Type 0 activates board6x6, type 1 activates board9x9 and type 2 activates board4x4. Any
    /// other value leaves all three as they were.
    /// </summary>
    public void SetBoard(int type)
    {
        if (type == 0)
        {
            if (board4x4 != null)
                board4x4.SetActive(false);
            if (board6x6 != null)
                board6x6.SetActive(true);
            if (board9x9 != null)
                board9x9.SetActive(false);
        }
        else if (type == 1)
        {
            if (board4x4 != null)
                board4x4.SetActive(false);
            if (board6x6 != null)
                board6x6.SetActive(false);
            if (board9x9 != null)
                board9x9.SetActive(true);
        }
        else if (type == 2)
        {
            if (board4x4 != null)
                board4x4.SetActive(true);
            if (board6x6 != null)
                board6x6.SetActive(false);
            if (board9x9 != null)
                board9x9.SetActive(false);
        }
    }
}
