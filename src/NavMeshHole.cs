/*
 * Defines a box-shaped zone entity whose visible body and NavMeshObstacle always share one size,
 * with the box resting on the entity's pivot. The body's scale is the stored size: SerializeEntity
 * writes it as ZoneSize, and DeserializeEntity applies it through SetSize.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;

public class NavMeshHole : Entity
{
    public NavMeshObstacle cut;
    public Transform body;

    public NavMeshHole()
        : base()
    {    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void SerializeEntity(Dictionary<string, object> serializedState)
    {
        base.SerializeEntity(serializedState);

        Vector3Serializer size = new Vector3Serializer(body.localScale);
        serializedState.Add("ZoneSize", size);
    }

    public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
    {
        base.DeserializeEntity(serializedState, mapData, isLiveGame);

        if (serializedState.ContainsKey("ZoneSize"))
        {
            Vector3 size = ((Vector3Serializer)serializedState["ZoneSize"]).V3;
            SetSize(size);
        }
    }

    public Vector3 GetSize()
    {
        return body.localScale;
    }

    public void SetSize(Vector3 size)
    {
        body.localScale = size;
        // The body is lifted by half its height so its bottom sits at the pivot; for example,
        // height 4 puts its centre at 2.
        body.localPosition = new Vector3(0, size.y / 2f, 0);
        cut.size = new Vector3(size.x, size.y, size.z);
        cut.height = size.y;
        cut.center = new Vector3(0, size.y / 2f, 0);
    }
}
