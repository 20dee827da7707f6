/*
 * Places guide-line copies of the width and height prefabs every cellSize units along local X and
 * Y, centered on this object's origin. Each line is named by its index, so a later OnEnable finds
 * and repositions it instead of instantiating another.
 */
using UnityEngine;

/// <summary>
/// OnEnable also runs in the editor, so each enable reuses guide lines made earlier under the same
/// name instead of adding another full set.
/// </summary>
[ExecuteInEditMode]
public class CreateGrid : MonoBehaviour
{
    [Space(50)]
    public bool createWidthGuider;
    public GameObject widthObj;
    public int widthCount;
    [Space(50)]
    public bool createHieghtGuider;
    public GameObject heightObj;
    public int heightCount;

    public int cellSize = 10;
    public int width=1080;
    public int height=1920;

    void OnEnable()
    {
        if (createWidthGuider)
        {
            // With the defaults, 1080 / 10 gives 108, so i runs from -54 to 53 and lines sit at x
            // = -540 through 530; an odd count loses one line to integer division, and cellSize
            // must be nonzero because it is a divisor.
            widthCount= width / cellSize;
            for (int i = (widthCount/2)*-1; i < (widthCount/2);i++)
            {

                var existing = transform.Find("LineWidth_" + i.ToString());
                var createItem = existing != null ? existing.gameObject : Instantiate(widthObj, this.gameObject.transform);

                createItem.transform.localPosition = new Vector3(i*cellSize, 0,0);
                createItem.name = "LineWidth_" + i.ToString();
            }
        }

        if (createHieghtGuider)
        {
            heightCount = height / cellSize;
            for (int i = (heightCount / 2) * -1; i < (heightCount / 2); i++)
            {

                var existing = transform.Find("LineHeight_" + i.ToString());
                var createItem = existing != null ? existing.gameObject : Instantiate(heightObj, this.gameObject.transform);

                createItem.transform.localPosition = new Vector3(0, i * cellSize, 0);
                createItem.name="LineHeight_"+ i.ToString();
            }
        }
    }
}
