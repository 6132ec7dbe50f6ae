/*
 * Cuts one randomly chosen ragdoll limb off a skinned character a second after it starts. Update
 * picks the bone, frees the ragdoll bodies, breaks that bone's joint and starts the SplitMesh
 * coroutine. SplitMesh reads the shared mesh on the main thread and hands plain arrays to
 * SplitInThread, which runs on a worker thread or inline depending on useThread. SplitInThread
 * splits limb-weighted triangles that cross a plane placed along the bone, can close the cut with
 * cap triangles, and remaps bone weights so vertices on the limb side follow only limb bones while
 * all others follow only the rest of the body. The coroutine then builds a new mesh from the
 * results and swaps it into the renderer, and the plane helpers at the end supply the side and
 * crossing-point math.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Holds every per-vertex attribute of one vertex created while cutting, plus its final index in
/// the enlarged vertex arrays and which side of the cut plane it belongs to, where true is the
/// positive side, toward the child bone.
/// </summary>
public struct Vertex
{
    public int vertexIndex;
    public Vector3 pos;
    public Vector3 normal;
    public Vector2 uv;
    public Vector2 uv1;
    public Vector2 uv2;
    public Vector4 tangent;
    public BoneWeight boneWeight;
    public bool side;

    /// <summary>
    /// Copies every field except vertexIndex, which stays 0. Each caller in SplitInThread assigns a
    /// fresh index right after cloning.
    /// </summary>
    public Vertex Clone()
    {
        Vertex variant = new Vertex();

        variant.pos = pos;
        variant.normal = normal;
        variant.uv = uv;
        variant.uv1 = uv1;
        variant.uv2 = uv2;
        variant.tangent = tangent;
        variant.boneWeight = new BoneWeight();
        variant.boneWeight.boneIndex0 = boneWeight.boneIndex0;
        variant.boneWeight.boneIndex1 = boneWeight.boneIndex1;
        variant.boneWeight.boneIndex2 = boneWeight.boneIndex2;
        variant.boneWeight.boneIndex3 = boneWeight.boneIndex3;
        variant.boneWeight.weight0 = boneWeight.weight0;
        variant.boneWeight.weight1 = boneWeight.weight1;
        variant.boneWeight.weight2 = boneWeight.weight2;
        variant.boneWeight.weight3 = boneWeight.weight3;
        variant.side = side;

        return variant;
    }
}

public class SliceTest : MonoBehaviour
{
    public Transform bodyRoot;

    /// <summary>
    /// All Rigidbodies under this object, collected in Start. Update picks the limb to cut from
    /// this array and releases every body in it at the moment of the cut.
    /// </summary>
    private Rigidbody[] ragdoll;

    /// <summary>
    /// Fraction of the way from the cut bone's joint to its first child where the cut plane sits: 0
    /// is at the joint, 1 at the child, and 0.9 puts the plane near the child end.
    /// </summary>
    public float cutPos = 0.9f;

    float time = 0.0f;

    /// <summary>
    /// Set on the first attempt, so the cut is tried at most once per Start.
    /// </summary>
    bool dismembered = false;

    /// <summary>
    /// When true, the split math runs on a worker thread and the Unity mesh reads and writes are
    /// spread over several frames. When false, everything happens inside one frame.
    /// </summary>
    public bool useThread = true;

    void Start()
    {
        // Kinematic bodies follow the animated bones instead of simulating, so the ragdoll stays
        // passive until the cut frees it.
        ragdoll = GetComponentsInChildren<Rigidbody>();
        foreach(Rigidbody rbody in ragdoll)
        {
            rbody.isKinematic = true;
        }
        time = 0.0f;
        dismembered = false;
    }

    void Update()
    {
        time += Time.deltaTime;

        // Runs on the first frame after one second. dismembered is set before the root check, so
        // if the random pick lands on bodyRoot the cut is skipped for good rather than retried on
        // a later frame.
        if(!dismembered && time > 1.0f)
        {
            dismembered = true;
            // With int arguments Random.Range excludes the upper bound, so any index from 0 to
            // Length-1 can be chosen.
            Rigidbody rbody = ragdoll[Random.Range(0, ragdoll.Length)];
            int index = System.Array.IndexOf(ragdoll, rbody);
            Transform bonetocut = ragdoll[index].transform;
            if(bonetocut == bodyRoot)
            {
                return;
            }

            foreach(Rigidbody rbody1 in ragdoll)
            {
                rbody1.isKinematic = false;
            }

            CharacterJoint joint = ragdoll[index].GetComponent<CharacterJoint>();
            if(joint != null)
            {
                // Zero break thresholds let physics break the joint at the first force it carries,
                // so the limb body detaches from its parent.
                joint.breakForce = 0.0f;
                joint.breakTorque = 0.0f;
                ragdoll[index].AddForceAtPosition(Vector3.forward * 100.0f, Vector3.zero);
            }
            Transform boneToCutParent = bonetocut.parent;

            // Every transform at and under the cut bone. These are the bones that will drive the
            // severed piece.
            HashSet<Transform> boneToCutChildren = new HashSet<Transform>(bonetocut.GetComponentsInChildren<Transform>());
            HashSet<Transform> boneToCutBody = new HashSet<Transform>(bodyRoot.GetComponentsInChildren<Transform>());
            // Keeps the transforms that are in exactly one of the two sets. When the cut bone lies
            // under bodyRoot, this leaves the body bones outside the limb subtree.
            boneToCutBody.SymmetricExceptWith(boneToCutChildren);

            // Only the first SkinnedMeshRenderer found under this object is cut.
            SkinnedMeshRenderer renderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            StartCoroutine(SplitMesh(renderer, cutPos, true, bonetocut, boneToCutParent, boneToCutBody, boneToCutChildren));
        }
    }

    /// <summary>
    /// Runs on the main thread, so every Unity API call happens here. It reads the mesh, runs
    /// SplitInThread on plain arrays, then builds and assigns a new mesh. If the split fails, the
    /// renderer keeps its old mesh.
    /// </summary>
    IEnumerator SplitMesh(SkinnedMeshRenderer renderer, float rootTipProgression, bool sealCut, Transform limbBone, Transform parentBone, HashSet<Transform> parentBones, HashSet<Transform> limbBones)
    {

        // Prepare required non-threaded data.
        Mesh mesh = renderer.sharedMesh;
        Transform[] rendererBones = renderer.bones;
        // Requires limbBone to have at least one child transform. That first child marks the far
        // end of the bone segment being cut.
        Transform childBone = limbBone.GetChild(0);
        bool[] isLimbBone = new bool[rendererBones.Length];
        int limbBoneIndex = -1;
        int parentBoneIndex = -1;
        int childBoneIndex = -1;
        // Because of the else-if chain, a bone takes at most one of the three roles. An index
        // stays -1 when its bone is not in renderer.bones.
        for (int i = 0; i < rendererBones.Length; i++)
        {
            if (rendererBones[i] == limbBone)
            {
                limbBoneIndex = i;
            } else if (rendererBones[i] == parentBone)
            {
                parentBoneIndex = i;
            } else if (rendererBones[i] == childBone)
            {
                childBoneIndex = i;
            }
            isLimbBone[i] = limbBones.Contains(rendererBones[i]);
        }
        // Remap table for vertices that stay on the limb: every body bone index becomes the limb
        // bone index, and limb-subtree bones keep their own. Example: bones [hip, thigh, shin]
        // with thigh cut gives [1, 1, 2].
        int[] limbTransformVector = new int[rendererBones.Length];
        for (int i = 0; i < limbTransformVector.Length; i++)
        {
            if (parentBones.Contains(rendererBones[i]))
            {
                limbTransformVector[i] = limbBoneIndex;
            }
            else
            {
                limbTransformVector[i] = i;
            }
        }
        // Remap table for every other vertex: limb-subtree bones collapse onto the parent bone,
        // and the rest keep their own. With the same bones it gives [0, 0, 0].
        int[] parentTransformVector = new int[rendererBones.Length];
        for (int i = 0; i < parentTransformVector.Length; i++)
        {
            if (limbBones.Contains(rendererBones[i]))
            {
                parentTransformVector[i] = parentBoneIndex; // both limb and parent bones will become the parent.
            }
            else
            {
                parentTransformVector[i] = i; // just parent bone
            }
        }
        Matrix4x4[] bindPoses = mesh.bindposes;
        // Inverting a bind pose gives the bone's transform in mesh space at bind time. Its
        // translation is therefore the joint position in the same space as mesh.vertices.
        Matrix4x4 severedJointMatrix = bindPoses[limbBoneIndex].inverse;
        Matrix4x4 severedJointChildMatrix = childBoneIndex != -1 ? bindPoses[childBoneIndex].inverse : Matrix4x4.identity;

        Vector3 position1 = severedJointMatrix.MultiplyPoint3x4(Vector3.zero);
        // When the child is not in the bone list, the far end is placed one unit from position1
        // along the world-space direction from limbBone to its first child.
        Vector3 position2 = childBoneIndex != -1 ? severedJointChildMatrix.MultiplyPoint3x4(Vector3.zero) : position1 + (childBone.position - limbBone.position).normalized; // attempt to estimate child-bone position if there is no child-bone
        // Example: joint at (0,0,0), child at (0,1,0) and cutPos 0.9 give a plane through
        // (0,0.9,0) with unit normal (0,1,0), pointing toward the child.
        Vector3 position = Vector3.Lerp(position1, position2, rootTipProgression);
        Vector3 deltaChildren = position1 - position2;
        Vector3 planeNormal = -deltaChildren.normalized;

        // Unity mesh properties return array copies and may only be read on the main thread, so
        // every read happens here. With useThread the reads are split across frames by the yields
        // between them.
        BoneWeight[] weights = mesh.boneWeights;
        if (useThread)
        {
            yield return null;
        }
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector4[] tangents = mesh.tangents;
        if (useThread)
        {
            yield return null;
        }
        Vector2[] uvs = mesh.uv;
        Vector2[] uv1s = mesh.uv2;
        Vector2[] uv2s = mesh.uv2;
        // This triangles copy is edited in place by SplitInThread, and its edited contents become
        // the start of newTriangles.
        int[] triangles = mesh.triangles;
        if (useThread)
        {
            yield return null;
        }

        // Filled by SplitInThread. newVertices left null is the failure signal checked below.
        BoneWeight[] newBoneWeights = null;
        Vector3[] newVertices = null;
        Vector3[] newNormals = null;
        Vector4[] newTangents = null;
        Vector2[] newUv = null;
        Vector2[] newUv1 = null;
        Vector2[] newUv2 = null;
        int[] newTriangles = null;


        // Split in thread
        bool done = false;
        if (useThread)
        {
            // The anonymous delegate captures these locals, so the ref arguments write straight
            // into the coroutine's own variables. The results are visible here once done turns
            // true.
            ThreadStart starter = delegate { SplitInThread(ref sealCut, ref planeNormal, ref position, ref limbTransformVector, ref parentTransformVector, 
                ref parentBoneIndex, ref limbBoneIndex, ref isLimbBone, ref weights, ref rendererBones, ref bindPoses, ref vertices, 
                ref normals, ref tangents, ref uvs, ref uv1s, ref uv2s, ref triangles, ref newBoneWeights, ref newVertices, ref newNormals, ref newTangents,
                ref newUv, ref newUv1, ref newUv2, ref newTriangles, ref done); };
            Thread _thread = new Thread(starter);
            _thread.Start();
            // Polls once per frame. SplitInThread sets done both after success and after a caught
            // exception, so this loop ends in both cases.
            while (!done)
            {
                yield return null;
            }
        } else
        {
            SplitInThread(ref sealCut, ref planeNormal, ref position, ref limbTransformVector, ref parentTransformVector,
                ref parentBoneIndex, ref limbBoneIndex, ref isLimbBone, ref weights, ref rendererBones, ref bindPoses, ref vertices,
                ref normals, ref tangents, ref uvs, ref uv1s, ref uv2s, ref triangles, ref newBoneWeights, ref newVertices, ref newNormals, ref newTangents,
                ref newUv, ref newUv1, ref newUv2, ref newTriangles, ref done);
        }

        if (newVertices == null)
        {
            yield break;
        }

        // A new Mesh replaces the shared one rather than editing it, so the original mesh object
        // keeps the uncut geometry.
        mesh = new Mesh();
        if (useThread)
        {
            yield return null;
        }

        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // current vertex count.
        mesh.vertices = newVertices;
        mesh.uv = newUv;
        if (uv1s.Length > 0)
        {
            mesh.uv2 = newUv1;
        }
        if (uv2s.Length > 0)
        {
            mesh.uv2 = newUv2;
        }
        if (useThread)
        {
            yield return null;
        }
        mesh.normals = newNormals;
        mesh.tangents = newTangents;
        mesh.triangles = newTriangles;
        if (useThread)
        {
            yield return null;
        }
        // The bind poses are reused unchanged. Only the bone indices inside the weights were
        // remapped, so every index still refers to the same renderer bone and pose.
        mesh.bindposes = bindPoses;
        mesh.boneWeights = newBoneWeights;
        mesh.RecalculateBounds();
        if (useThread)
        {
            yield return null;
        }
        renderer.sharedMesh = mesh;
    }

    /// <summary>
    /// Pure array work with no Unity object access, so it can run off the main thread. It splits
    /// each crossing limb triangle along the plane and can add a cap over the cut. It appends the
    /// new vertices and triangles to enlarged copies of the arrays, then remaps bone indices per
    /// vertex side. Any exception is logged and reported by leaving newVertices null.
    /// </summary>
    void SplitInThread(ref bool sealCut, ref Vector3 planeNormal, ref Vector3 position, ref int[] limbTransformVector, ref int[] parentTransformVector, 
        ref int parentBoneIndex, ref int limbBoneIndex, ref bool[] isLimbBone, ref BoneWeight[] weights, ref Transform[] rendererBones, ref Matrix4x4[] bindPoses, 
        ref Vector3[] vertices, ref Vector3[] normals, ref Vector4[] tangents, ref Vector2[] uvs, ref Vector2[] uv1s, ref Vector2[] uv2s, 
        ref int[] triangles, ref BoneWeight[] newBoneWeights, ref Vector3[] newVertices, ref Vector3[] newNormals, ref Vector4[] newTangents, 
        ref Vector2[] newUv, ref Vector2[] newUv1, ref Vector2[] newUv2, ref int[] newTriangles, ref bool done)
    {

        try
        {
            Vector4 plane = planeNormal;
            // The plane is stored as (nx, ny, nz, w) with w = -dot(n, position). That makes dot(n,
            // p) + w the signed distance of p from the plane, and it is zero on the plane because
            // n has unit length.
            plane.w = -(planeNormal.x * position.x + planeNormal.y * position.y + planeNormal.z * position.z);

            bool[] sides = new bool[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 p = vertices[i];
                // A point exactly on the plane counts as false, which is the parent side.
                sides[i] = p.x * plane.x + p.y * plane.y + p.z * plane.z + plane.w > 0;
            }

            List<Vertex> newVerticesList = new List<Vertex>();
            List<Triangle> newTrianglesList = new List<Triangle>();

            // Two centre vertices for the cap, one per side, both at the plane point. They take
            // the first two indices after the original vertices.
            Vertex newVertex11 = new Vertex();//advanced version cut plane
            Vertex newVertex00 = new Vertex();//advanced version cut plane
            if (sealCut)
            {
                newVertex11.pos = position;
                newVertex11.normal = planeNormal;
                newVertex11.tangent = planeNormal;
                newVertex11.uv = new Vector2(0.002f, 0.002f);
                newVertex11.side = false;
                // The parent-side centre is bound only to the parent bone and faces along the
                // normal, toward the child. The limb-side one below is bound to the limb bone and
                // faces the opposite way.
                newVertex11.boneWeight = new BoneWeight { boneIndex0 = parentBoneIndex, weight0 = 1.0f };
                newVertex11.vertexIndex = vertices.Length + newVerticesList.Count;
                newVerticesList.Add(newVertex11);

                newVertex00.pos = position;
                newVertex00.normal = -planeNormal;
                newVertex00.tangent = -planeNormal;
                newVertex00.uv = new Vector2(0.002f, 0.002f);
                newVertex00.side = true;
                newVertex00.boneWeight = new BoneWeight { boneIndex0 = limbBoneIndex, weight0 = 1.0f };
                newVertex00.vertexIndex = vertices.Length + newVerticesList.Count;
                newVerticesList.Add(newVertex00);
            }
            // Only triangles that exist when the loop starts are visited. New ones collect in
            // newTrianglesList and are appended after the loop.
            for (int s = 0; s < triangles.Length - 3; s += 3)
            {
                //if 3 points on got different sides, it means that
                //there should be 2 new vertex on those sides intersection lines
                if (sides[triangles[s]] != sides[triangles[s + 1]] || sides[triangles[s]] != sides[triangles[s + 2]])
                {
                    //check if traingle weight belongs to Limb
                    if ((
                        (weights[triangles[s]].weight0 > 0.0f && isLimbBone[weights[triangles[s]].boneIndex0]) ||
                        (weights[triangles[s]].weight1 > 0.0f && isLimbBone[weights[triangles[s]].boneIndex1]) ||
                        (weights[triangles[s]].weight2 > 0.0f && isLimbBone[weights[triangles[s]].boneIndex2]) ||
                        (weights[triangles[s]].weight3 > 0.0f && isLimbBone[weights[triangles[s]].boneIndex3])) ||
                        ((weights[triangles[s + 1]].weight0 > 0.0f && isLimbBone[weights[triangles[s + 1]].boneIndex0]) ||
                         (weights[triangles[s + 1]].weight1 > 0.0f && isLimbBone[weights[triangles[s + 1]].boneIndex1]) ||
                         (weights[triangles[s + 1]].weight2 > 0.0f && isLimbBone[weights[triangles[s + 1]].boneIndex2]) ||
                         (weights[triangles[s + 1]].weight3 > 0.0f && isLimbBone[weights[triangles[s + 1]].boneIndex3])) ||
                        ((weights[triangles[s + 2]].weight0 > 0.0f && isLimbBone[weights[triangles[s + 2]].boneIndex0]) ||
                         (weights[triangles[s + 2]].weight1 > 0.0f && isLimbBone[weights[triangles[s + 2]].boneIndex1]) ||
                         (weights[triangles[s + 2]].weight2 > 0.0f && isLimbBone[weights[triangles[s + 2]].boneIndex2]) ||
                         (weights[triangles[s + 2]].weight3 > 0.0f && isLimbBone[weights[triangles[s + 2]].boneIndex3])))
                    {
                        // In every branch B is the vertex alone on its side, and C and A follow it
                        // in the triangle's winding order. pointBtriangleIndex and
                        // pointCtriangleIndex are the slots in triangles that hold C and A.
                        // Example: sides (true, false, true) at slots s to s+2 takes the first
                        // branch, so B is the vertex at s+1, C at s+2 and A at s.
                        int pointBIndex;
                        int pointCIndex;
                        int pointBtriangleIndex;
                        int pointCtriangleIndex;
                        int pointAIndex;
                        //b c - means triangles b c points check where point is in front or back of plane
                        if (sides[triangles[s]] == sides[triangles[s + 2]])
                        {
                            pointBIndex = triangles[s + 1]; //3 connected triangles points
                            pointCIndex = triangles[s + 2];
                            pointBtriangleIndex = s + 2;
                            pointAIndex = triangles[s];
                            pointCtriangleIndex = s;
                        }
                        else if (sides[triangles[s]] == sides[triangles[s + 1]])
                        {
                            pointBIndex = triangles[s + 2];
                            pointCIndex = triangles[s];
                            pointBtriangleIndex = s;
                            pointAIndex = triangles[s + 1];
                            pointCtriangleIndex = s + 1;
                        }
                        else
                        {
                            pointBIndex = triangles[s];
                            pointCIndex = triangles[s + 1];
                            pointBtriangleIndex = s + 1;
                            pointAIndex = triangles[s + 2];
                            pointCtriangleIndex = s + 2;
                        }

                        //intesect distance on the lines ratio
                        float pointXDist = intersectCommon(ref vertices[pointBIndex], ref vertices[pointCIndex], ref plane);

                        //advanced cut
                        Vertex ABintersectionPoint = new Vertex();
                        // pointXDist is the fraction from B toward C at which the plane crosses
                        // that edge. This first copy of the crossing takes B's side and bone
                        // weights.
                        ABintersectionPoint.pos = Vector3.Lerp(vertices[pointBIndex], vertices[pointCIndex], pointXDist);
                        ABintersectionPoint.normal = Vector3.Lerp(normals[pointBIndex], normals[pointCIndex], pointXDist);
                        ABintersectionPoint.tangent = Vector4.Lerp(tangents[pointBIndex], tangents[pointCIndex], pointXDist);
                        ABintersectionPoint.uv = Vector2.Lerp(uvs[pointBIndex], uvs[pointCIndex], pointXDist);

                        if (uv1s.Length > 0)
                        {
                            ABintersectionPoint.uv1 = Vector2.Lerp(uv1s[pointBIndex], uv1s[pointCIndex], pointXDist);
                        }
                        if (uv2s.Length > 0)
                        {
                            ABintersectionPoint.uv2 = Vector2.Lerp(uv2s[pointBIndex], uv2s[pointCIndex], pointXDist);
                        }

                        ABintersectionPoint.side = sides[pointBIndex];
                        ABintersectionPoint.boneWeight = weights[pointBIndex];
                        ABintersectionPoint.vertexIndex = vertices.Length + newVerticesList.Count;

                        newVerticesList.Add(ABintersectionPoint);

                        //intesect distance on the lines ratio
                        float pointYDist = intersectCommon(ref vertices[pointBIndex], ref vertices[pointAIndex], ref plane);

                        //cut version
                        Vertex newVertexA = new Vertex();
                        // Same interpolation along the B-A edge, also on B's side.
                        newVertexA.pos = Vector3.Lerp(vertices[pointBIndex], vertices[pointAIndex], pointYDist);
                        newVertexA.normal = Vector3.Lerp(normals[pointBIndex], normals[pointAIndex], pointYDist);
                        newVertexA.tangent = Vector4.Lerp(tangents[pointBIndex], tangents[pointAIndex], pointYDist);
                        newVertexA.uv = Vector2.Lerp(uvs[pointBIndex], uvs[pointAIndex], pointYDist);

                        if (uv1s.Length > 0)
                        {
                            newVertexA.uv1 = Vector2.Lerp(uv1s[pointBIndex], uv1s[pointAIndex], pointYDist);
                        }
                        if (uv2s.Length > 0)
                        {
                            newVertexA.uv2 = Vector2.Lerp(uv2s[pointBIndex], uv2s[pointAIndex], pointYDist);
                        }

                        newVertexA.side = sides[pointBIndex];
                        newVertexA.boneWeight = weights[pointBIndex];
                        newVertexA.vertexIndex = vertices.Length + newVerticesList.Count;

                        newVerticesList.Add(newVertexA);

                        //reasign triangles
                        triangles[pointBtriangleIndex] = ABintersectionPoint.vertexIndex;
                        // Together with the line above, the original triangle becomes B, the B-C
                        // crossing, and the B-A crossing. That is the part on B's side, in the
                        // original winding.
                        triangles[pointCtriangleIndex] = newVertexA.vertexIndex;

                        // Y and X duplicate the two crossings at the same positions but carry the
                        // side and weights of C and A. As a result the two pieces share no
                        // vertices and can be driven by different bones.
                        Vertex newVertexY = ABintersectionPoint.Clone();
                        newVertexY.vertexIndex = vertices.Length + newVerticesList.Count;
                        newVertexY.side = sides[pointCIndex];
                        newVertexY.boneWeight = weights[pointCIndex];
                        newVerticesList.Add(newVertexY);

                        Vertex newVertexX = newVertexA.Clone();
                        newVertexX.vertexIndex = vertices.Length + newVerticesList.Count;
                        newVertexX.side = sides[pointAIndex];
                        newVertexX.boneWeight = weights[pointAIndex];
                        newVerticesList.Add(newVertexX);

                        // Triangles (Y, C, A) and (X, Y, A) fill the quad on the C-A side of the
                        // plane, with the same winding as the original triangle.
                        Triangle newTriangle1 = new Triangle();
                        newTriangle1.pointAIndex = newVertexY.vertexIndex;
                        newTriangle1.pointBIndex = pointCIndex;
                        newTriangle1.pointCIndex = pointAIndex;
                        newTrianglesList.Add(newTriangle1);

                        Triangle newTriangle2 = new Triangle();
                        newTriangle2.pointAIndex = newVertexX.vertexIndex;
                        newTriangle2.pointBIndex = newVertexY.vertexIndex;
                        newTriangle2.pointCIndex = pointAIndex;
                        newTrianglesList.Add(newTriangle2);

                        // The cap reuses the crossing points as further copies with the cap UV and
                        // a normal facing out of their own piece. Each pair is then fanned to the
                        // centre vertex of the same side.
                        if (sealCut)
                        {
                            Vertex ABintersectionPointNewUV = ABintersectionPoint.Clone();
                            ABintersectionPointNewUV.uv = new Vector2(0.001f, 0.001f);
                            ABintersectionPointNewUV.vertexIndex = vertices.Length + newVerticesList.Count;
                            // When B is on the child side (true), its copies face -planeNormal,
                            // back toward the parent, which is out of the limb's cut face. Copies
                            // on the other side get the opposite normal.
                            ABintersectionPointNewUV.normal = sides[pointBIndex] ? newVertex00.normal : newVertex11.normal;
                            newVerticesList.Add(ABintersectionPointNewUV);

                            Vertex newVertexANewUV = newVertexA.Clone();
                            newVertexANewUV.uv = new Vector2(0.001f, 0.001f);
                            newVertexANewUV.vertexIndex = vertices.Length + newVerticesList.Count;
                            newVertexANewUV.normal = sides[pointBIndex] ? newVertex00.normal : newVertex11.normal;
                            newVerticesList.Add(newVertexANewUV);

                            Vertex newVertexYNewUV = newVertexY.Clone();
                            newVertexYNewUV.uv = new Vector2(0.001f, 0.001f);
                            newVertexYNewUV.vertexIndex = vertices.Length + newVerticesList.Count;
                            newVertexYNewUV.normal = sides[pointBIndex] ? newVertex11.normal : newVertex00.normal;
                            newVerticesList.Add(newVertexYNewUV);

                            Vertex newVertexXNewUV = newVertexX.Clone();
                            newVertexXNewUV.uv = new Vector2(0.001f, 0.001f);
                            newVertexXNewUV.vertexIndex = vertices.Length + newVerticesList.Count;
                            newVertexXNewUV.normal = sides[pointBIndex] ? newVertex11.normal : newVertex00.normal;
                            newVerticesList.Add(newVertexXNewUV);

                            Triangle newTriangle3 = new Triangle();
                            newTriangle3.pointAIndex = newVertexANewUV.vertexIndex;
                            newTriangle3.pointBIndex = ABintersectionPointNewUV.vertexIndex;
                            // Both crossing copies here are on B's side, so they join the centre
                            // vertex of that side.
                            newTriangle3.pointCIndex = sides[pointBIndex] ? newVertex00.vertexIndex : newVertex11.vertexIndex;
                            newTrianglesList.Add(newTriangle3);

                            Triangle newTriangle4 = new Triangle();
                            newTriangle4.pointAIndex = newVertexYNewUV.vertexIndex;
                            newTriangle4.pointBIndex = newVertexXNewUV.vertexIndex;
                            // The C-A side copies join the other centre vertex.
                            newTriangle4.pointCIndex = sides[pointBIndex] ? newVertex11.vertexIndex : newVertex00.vertexIndex;
                            newTrianglesList.Add(newTriangle4);
                        }
                    }
                }
            }

            //add all created new data
            newVertices = new Vector3[vertices.Length + newVerticesList.Count];
            // Original vertices keep their indices. Each added vertex lands at vertices.Length
            // plus its list position, which matches the vertexIndex it was given when added.
            System.Array.Copy(vertices, newVertices, vertices.Length);
            bool[] side = new bool[vertices.Length + newVerticesList.Count];
            System.Array.Copy(sides, side, sides.Length);
            newBoneWeights = new BoneWeight[vertices.Length + newVerticesList.Count];
            System.Array.Copy(weights, newBoneWeights, vertices.Length);
            newUv = new Vector2[vertices.Length + newVerticesList.Count];
            System.Array.Copy(uvs, newUv, vertices.Length);
            // Stays null when the source channel is empty, and the coroutine then skips assigning
            // it.
            newUv1 = null;
            if (uv1s.Length > 0)
            {
                newUv1 = new Vector2[vertices.Length + newVerticesList.Count];
                System.Array.Copy(uv1s, newUv1, vertices.Length);
            }
            newUv2 = null;
            if (uv2s.Length > 0)
            {
                newUv2 = new Vector2[vertices.Length + newVerticesList.Count];
                System.Array.Copy(uv2s, newUv2, vertices.Length);
            }
            newNormals = new Vector3[vertices.Length + newVerticesList.Count];
            System.Array.Copy(normals, newNormals, vertices.Length);
            newTangents = new Vector4[vertices.Length + newVerticesList.Count];
            System.Array.Copy(tangents, newTangents, vertices.Length);
            for (int i = 0; i < newVerticesList.Count; i++)
            {
                newVertices[vertices.Length + i] = newVerticesList[i].pos;
                side[vertices.Length + i] = newVerticesList[i].side;
                newBoneWeights[vertices.Length + i] = newVerticesList[i].boneWeight;
                newUv[vertices.Length + i] = newVerticesList[i].uv;
                newNormals[vertices.Length + i] = newVerticesList[i].normal;
                newTangents[vertices.Length + i] = newVerticesList[i].tangent;
                if (uv1s.Length > 0)
                {
                    newUv1[vertices.Length + i] = newVerticesList[i].uv1;
                }
                if (uv2s.Length > 0)
                {
                    newUv2[vertices.Length + i] = newVerticesList[i].uv2;
                }
            }

            // The edited original triangles come first, then every new triangle's three indices in
            // order.
            newTriangles = new int[triangles.Length + newTrianglesList.Count * 3];
            System.Array.Copy(triangles, newTriangles, triangles.Length);

            for (int i = 0; i < newTrianglesList.Count; i++)
            {
                newTriangles[triangles.Length + i * 3] = newTrianglesList[i].pointAIndex;
                newTriangles[triangles.Length + i * 3 + 1] = newTrianglesList[i].pointBIndex;
                newTriangles[triangles.Length + i * 3 + 2] = newTrianglesList[i].pointCIndex;
            }


            // From here, weights refers to the enlarged newBoneWeights array. The remap below
            // therefore edits the weights the coroutine assigns to the mesh.
            weights = newBoneWeights;
            sides = side;

            // A vertex on the child side with a nonzero weight on any limb bone is moved onto limb
            // bones only; every other vertex is moved onto non-limb bones only. With the
            // hip/thigh/shin tables above, a child-side vertex weighted (thigh, hip) becomes
            // (thigh, thigh), and a parent-side vertex weighted (shin) becomes (hip).
            for (int i = 0; i < weights.Length; i++)
            {
                BoneWeight weight = weights[i];
                // If on cut-side
                if (sides[i]) {
                    // using limb
                    if ((weight.weight0 > 0.0f && isLimbBone[weight.boneIndex0]) ||
                        (weight.weight1 > 0.0f && isLimbBone[weight.boneIndex1]) ||
                        (weight.weight2 > 0.0f && isLimbBone[weight.boneIndex2]) ||
                        (weight.weight3 > 0.0f && isLimbBone[weight.boneIndex3]))
                    {
                        weight.boneIndex0 = limbTransformVector[weight.boneIndex0];
                        weight.boneIndex1 = limbTransformVector[weight.boneIndex1];
                        weight.boneIndex2 = limbTransformVector[weight.boneIndex2];
                        weight.boneIndex3 = limbTransformVector[weight.boneIndex3];
                    }
                    else
                    {
                        weight.boneIndex0 = parentTransformVector[weight.boneIndex0];
                        weight.boneIndex1 = parentTransformVector[weight.boneIndex1];
                        weight.boneIndex2 = parentTransformVector[weight.boneIndex2];
                        weight.boneIndex3 = parentTransformVector[weight.boneIndex3];
                    }
                }
                else
                {
                    weight.boneIndex0 = parentTransformVector[weight.boneIndex0];
                    weight.boneIndex1 = parentTransformVector[weight.boneIndex1];
                    weight.boneIndex2 = parentTransformVector[weight.boneIndex2];
                    weight.boneIndex3 = parentTransformVector[weight.boneIndex3];
                }
                weights[i] = weight;
            }
        } catch (System.Exception e)
        {
            // Any failure leaves newVertices null, so the coroutine keeps the old mesh.
            Debug.LogException(e);
            newVertices = null;
        }
        // Set after both the success and the failure path, which ends the coroutine's wait loop.
        done = true;
    }

    //return true if point is on the positive side of the plane
    public bool getSidePlane(ref Vector3 p, ref Vector4 plane)
    {
        float side = p.x * plane.x +
                     p.y * plane.y +
                     p.z * plane.z + plane.w;

        return side > 0 ? true : false;
    }

    //distance to the plane
    public static float distanceToPoint(ref Vector3 p, ref Vector4 plane)
    {
        float dist = p.x * plane.x +
                     p.y * plane.y +
                     p.z * plane.z + plane.w;
        return dist;
    }

    //solve plane intersect problem
    //for lerp value on the line
    public static float intersectCommon(ref Vector3 p1, ref Vector3 p2, ref Vector4 plane)
    {
        float dist = distanceToPoint(ref p1, ref plane);

        Vector3 lineVec = p2 - p1;

        float dotProd = lineVec.x * plane.x +
                        lineVec.y * plane.y +
                        lineVec.z * plane.z;

        // t + w equals dist, so the return value reduces to -dist / dotProd.
        float t = dist - plane.w;

        return -(plane.w + t) / dotProd;
    }
}
