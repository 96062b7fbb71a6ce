/*
 * Holds a map's dimensions, mesh and GameMap, and turns one grid's type into a display colour.
 */
using System;
using UnityEngine;

public class MapData : MonoBehaviour
{
    public int Width;
    public int Length;
    public int Height;

    public Mesh mesh;

    public GameMap map;
    void Start()
    {
    }

    void Update()
    {

    }

    /// <summary>
    /// index must be within map.grids. Only normal grids are coloured by logic type, with white for
    /// any unlisted logic type, and any other grid type stays red. The two flag cases use custom
    /// Color32 values, and the Color result converts to Color32 on return.
    /// </summary>
    public Color32 indexGridColor32(int index)
    {
        Debug.Log(string.Format("[indexGridColor32]mapData grids count : {0}, index : {1}", map.grids.Count, index));
        var mapGrid = map.grids[index];
        var cs = Color.red;
        if (mapGrid.type == MapGridType.normal)
        {
            if (mapGrid.logicType == MapGridLogicType.respawn1)
            {
                cs = Color.blue;
            }
            else if (mapGrid.logicType == MapGridLogicType.respawn2)
            {
                cs = Color.cyan;
            }
            else if (mapGrid.logicType == MapGridLogicType.random)
            {
                cs = Color.green;
            }
            else if (mapGrid.logicType == MapGridLogicType.resource)
            {
                cs = Color.yellow;
            }
            else if (mapGrid.logicType == MapGridLogicType.flag1)
            {
                cs = new Color32(112, 88, 49, 255);
            }
            else if (mapGrid.logicType == MapGridLogicType.flag2)
            {
                cs = new Color32(64, 81, 51, 255);
            }
            else if (mapGrid.logicType == MapGridLogicType.prop)
            {
                cs = Color.black;
            }
            else
            {
                cs = Color.white;
            }
        }
        return cs;
    }
}
