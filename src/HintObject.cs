/*
 * Turns on a hint cell's outline. Init switches each of the four border helpers to the
 * borderon.png texture when its side is flagged as an edge. A side passed false is left as it was,
 * so a border turned on earlier is never turned off here.
 */
using UnityEngine;

public class HintObject : MonoBehaviour
{
    public TPHelper upperBorder;
    public TPHelper lowerBorder;
    public TPHelper leftBorder;
    public TPHelper rightBorder;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    //#hardcode
    public void Init(bool upedge, bool downedge, bool leftedge, bool rightedge)
    {
        if (upedge)
            upperBorder.SetTexture("borderon.png");

        if (downedge)
            lowerBorder.SetTexture("borderon.png");

        if (leftedge)
            leftBorder.SetTexture("borderon.png");

        if (rightedge)
            rightBorder.SetTexture("borderon.png");
    }
}
