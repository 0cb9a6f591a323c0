/*
 * Number overlay for one stock cell. Each frame Update compares the content GameManager reports at
 * this cell's grid position with the number given to SetNumber. If both are non-empty and differ,
 * the plain sprite shows and the full sprite hides. Otherwise, including before SetNumber runs,
 * the full sprite shows.
 */
using UnityEngine;

public class InitNumObject : MonoBehaviour
{
    [SerializeField]
    public SpriteRenderer numberSprite;

    [SerializeField]
    public SpriteRenderer numberSpriteFull;

    string m_content;
    int m_x;
    int m_y;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        var content = GameManager.Instance.GetUnitContent(m_x, m_y, false);
        if (!string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(m_content) && !m_content.Equals(content))
        {
            if (numberSpriteFull != null)
                numberSpriteFull.gameObject.SetActive(false);
            if (numberSprite != null)
                numberSprite.gameObject.SetActive(true);
        }
        else
        {
            if (numberSpriteFull != null)
                numberSpriteFull.gameObject.SetActive(true);
            if (numberSprite != null)
                numberSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stores the grid cell for Update's lookup and places the overlay at 0.5 in front of the
    /// units. For x=2, y=3 the position is (2.206, -3.309, -0.5) plus the stock offset.
    /// </summary>
    public void SetPosition(int x, int y)
    {
        m_x = x;
        m_y = y;
        transform.localPosition = new Vector3(x * GlobalConfig.UnitSize, -y * GlobalConfig.UnitSize, -0.5f) + GameManager.Instance.GetStockOffset();
    }

    public void SetNumber(string s)
    {
        m_content = s;
        // Both renderers get the same atlas sprite. If the lookup returns null, they keep their
        // old sprites but m_content still changes.
        var sprite = SpriteAtlasLoader.Instance.getSprite("UI/Atlas/Gameplay", "Number-num_overlay_" + s);
        if (sprite != null)
        {
            if (this.numberSprite != null)
                this.numberSprite.sprite = sprite;
            if (this.numberSpriteFull != null)
                this.numberSpriteFull.sprite = sprite;
        }
    }
}
