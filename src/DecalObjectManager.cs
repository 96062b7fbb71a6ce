/*
 * Static entry point for decal batches: it holds the terrain that every Decal samples heights from
 * and creates DecalObject batches. terrain must be assigned before any decal is added or moved.
 */
using UnityEngine;

public static class DecalObjectManager
{
    public static Terrain terrain; 

    /// <summary>
    /// 场景中创建贴花(划痕)管理批对象
    /// </summary>
    /// <param name="name">贴花批对象名称</param>
    /// <param name="layer">批对象离地距离</param>
    /// <param name="decalWidth">贴花对象宽度</param>
    /// <param name="decalLength">贴花对象长度</param>
    /// <param name="decalXSegNum">贴花对象x方向一根线段分割数</param>
    /// <param name="decalZSegNum">贴花对象z方向一根线段分割数</param>
    /// <param name="capacity">对象池容量(可选)</param>
    /// <returns>返回贴花(划痕)管理批对象</returns>
    public static DecalObject createDecalObject(string name,
                                                float layer,
                                                float decalWidth,
                                                float decalLength,
                                                int decalXSegNum,
                                                int decalZSegNum,
                                                int capacity = 20)
    {
        // The cube primitive supplies the MeshFilter and MeshRenderer that setup looks up. Its
        // collider is destroyed, setup clears its mesh, and placing it at the origin with no
        // rotation makes the world-space decal vertices land where they were computed.
        GameObject _go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject.Destroy(_go.GetComponent<Collider>());
        _go.isStatic = true;
        _go.transform.position = Vector3.zero;
        _go.transform.rotation = Quaternion.identity;

        DecalObject rt = _go.AddComponent<DecalObject>();

        rt.setup(layer,
                 decalWidth,
                 decalLength,
                 decalXSegNum,
                 decalZSegNum,
                 capacity);

        rt.name = name;

        return rt;
    }
}
