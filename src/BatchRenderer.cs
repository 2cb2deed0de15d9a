/*
 * Pools copies of models by id for other objects to borrow. On Awake the definitions are grouped
 * under a vertex cap, and each group is built into one skinned mesh in which every copy is welded
 * to its own bone; instanced definitions are cloned instead. Fetch lends a bone or clone
 * round-robin and marks it in use. Release parents it back here, parks it far off and unmarks it,
 * so moving a borrowed transform moves its copy. The lookup table exists only after Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class BatchRenderer : MonoBehaviour
{
    /// <summary>
    /// useInstances chooses between cloning instance poolSize times and merging poolSize copies of
    /// mesh. id is the key for Fetch and Release and must be unique across all definitions, because
    /// the table is filled with Dictionary.Add.
    /// </summary>
    [Serializable]
    public class ModelDef
    {
        public Mesh mesh;
        public Material material;
        public string id;
        public bool useInstances;
        public GameObject instance;
        public int poolSize = 50;
    }

    /// <summary>
    /// bones are the lent handles, pooled holds the ones currently lent, currentPool is the
    /// round-robin cursor, and originScale is restored on release.
    /// </summary>
    [Serializable]
    public class ModelBatch
    {
        public Transform[] bones;
        public HashSet<Transform> pooled;
        public int poolSize;
        public int currentPool;
        public Transform[] pool;
        public Vector3 originScale;

        public ModelBatch(Transform[] bones, int poolSize, Vector3 originScale)
        {
            this.bones = bones;
            this.poolSize = poolSize;
            this.originScale = originScale;
            this.currentPool = 0;
            pooled = new HashSet<Transform>();
        }
    }

    public bool debug;
    public ModelDef[] modelDefs;
    public Action OnWillBatch;
    public Action OnBatched;

    protected Dictionary<string, ModelBatch> _bones;

    void Awake()
    {
        if (OnWillBatch != null)
        {
            OnWillBatch();
        }

        CreatePool();

        if (OnBatched != null)
        {
            OnBatched();
        }
    }

    public ModelBatch GetBatch(string id)
    {
        // An unknown id throws KeyNotFoundException.
        return _bones[id];
    }

    public void Release(string id, Transform bone)
    {
        if (bone == null)
        {
            Debug.LogWarning("Batch renderer destroyed");
            return;
        }

        ModelBatch model;

        if (_bones.TryGetValue(id, out model))
        {
            // Borrowers may move or rescale the copy, so it is reparented, moved 10000 out on
            // every axis and reset to originScale: one for merged copies, the prefab's scale for
            // clones.
            bone.parent = transform;
            bone.position = Vector3.one * 10000;
            bone.localScale = model.originScale;

            model.pooled.Remove(bone);
        }
        else
        {
            throw new Exception("Releasing item from pool that does not exist");
        }
    }

    public Transform Fetch(string id)
    {
        ModelBatch model;
        if (_bones.TryGetValue(id, out model))
        {
            // With every copy lent, the first bone is returned again without being marked, so two
            // borrowers share it.
            if (model.pooled.Count == model.poolSize)
            {
                return model.bones[0];
            }
            else
            {
                // Example: poolSize 3, cursor 1 and bone 1 lent. Bone 1 is read and the cursor
                // goes to 2; bone 1 is in use, so bone 2 is taken and the cursor wraps to 0. At
                // least one bone is free here, so the loop ends.
                Transform bone = model.bones[model.currentPool];
                model.currentPool = (model.currentPool + 1) % model.poolSize;

                while (model.pooled.Contains(bone))
                {
                    bone = model.bones[model.currentPool];
                    model.currentPool = (model.currentPool + 1) % model.poolSize;
                }

                model.pooled.Add(bone);
                return bone;
            }
        }
        throw new Exception(string.Format("Failed to grab {0} from pool.", id));
    }

    /// <summary>
    /// Example: 130001 vertices in total gives 3 meshes of at most 65000.
    /// </summary>
    protected int CalculateMeshCount()
    {
        int count = 0;
        foreach (var def in modelDefs)
        {
            count += def.mesh.vertexCount * def.poolSize;
        }
        return Mathf.CeilToInt(count/65000f);
    }

    /// <summary>
    /// triangleOffset and boneOffset count the vertices and bones already appended by earlier
    /// merged definitions in this call. Each merged definition adds one submesh, with its material
    /// at the same index.
    /// </summary>
    protected void GeneratePool(params ModelDef[] modelDefs)
    {
        var batchedBones = new List<Transform>();

        var vertices = new List<Vector3>();
        var uvs = new List<Vector2>();
        var boneWeights = new List<BoneWeight>();
        var bindPoses = new List<Matrix4x4>();
        var tris = new List<int[]>();
        var mats = new List<Material>();
        int triangleOffset = 0;
        int boneOffset = 0;
        foreach (var modelDef in modelDefs)
        {
            if(modelDef.useInstances)
            {
                var bones = new List<Transform>();
                for (int i = 0; i < modelDef.poolSize; i++)
                {
                    var clone = (Instantiate(modelDef.instance) as GameObject);
                    clone.transform.Translate(100000f, 100000f, 100000f);
                    clone.transform.parent = transform;
                    bones.Add(clone.transform);
                }
                _bones.Add(modelDef.id, new ModelBatch(bones.ToArray(), modelDef.poolSize, modelDef.instance.transform.localScale));
            }
            else
            {
                mats.Add(modelDef.material);
                var trisList = new List<int>();
                var bones = new List<Transform>();
                var modelVertices = modelDef.mesh.vertices;
                var modelUvs = modelDef.mesh.uv;
                var vertexCount = modelVertices.Length;
                // Unity returns a fresh array here, so shifting it in place leaves the source mesh
                // untouched.
                var modelTris = modelDef.mesh.triangles;

                for (int j = 0; j < modelTris.Length; j++)
                {
                    modelTris[j] += triangleOffset;
                }

                for (int i = 0; i < modelDef.poolSize; i++)
                {
                    vertices.AddRange(modelVertices);
                    uvs.AddRange(modelUvs);

                    for (int j = 0; j < modelTris.Length; j++)
                    {
                        // The shifts accumulate on one array, so copy i is offset by
                        // triangleOffset plus i times vertexCount. With 24 vertices and offset 0,
                        // copy 1 uses indices 24 to 47.
                        modelTris[j] += i == 0 ? 0 : vertexCount;
                    }
                    trisList.AddRange(modelTris);
                    var boneWeight = new BoneWeight();
                    // Each vertex of copy i has full weight on bone boneOffset plus i, which
                    // matches the Bone1 skin quality set later.
                    boneWeight.boneIndex0 = bones.Count + boneOffset;
                    boneWeight.weight0 = 1;
                    for (int v = 0; v < vertexCount; v++)
                    {
                        boneWeights.Add(boneWeight);
                    }

                    var bone = new GameObject(modelDef.id + " bone").transform;
                    bone.parent = transform;
                    // The bind pose is taken with the bone at this object's origin and unrotated,
                    // so the copy later follows the bone rigidly. The bone is then parked 10000
                    // units up.
                    bone.localRotation = Quaternion.identity;
                    bone.localPosition = Vector3.zero;
                    bindPoses.Add(bone.worldToLocalMatrix * transform.localToWorldMatrix);
                    bone.localPosition = Vector3.up * 10000;

                    bones.Add(bone);
                }

                _bones.Add(modelDef.id, new ModelBatch(bones.ToArray(), modelDef.poolSize, Vector3.one));
                triangleOffset += vertexCount * modelDef.poolSize;
                boneOffset += bones.Count;
                batchedBones.AddRange(bones);
                tris.Add(trisList.ToArray());
            }
        }

        var renderer = new GameObject("Batch Renderer");
        GameUtil.Attach(gameObject, renderer, true);

        var skinnedMeshRenderer = renderer.AddComponent<SkinnedMeshRenderer>();
        skinnedMeshRenderer.materials = mats.ToArray();
        skinnedMeshRenderer.quality = SkinQuality.Bone1;

        // This disables mesh frustrum culling with the caveat that it is always rendered
        skinnedMeshRenderer.updateWhenOffscreen = true;
        
        var mesh = new Mesh();
        // Instanced definitions add no triangles, so the material and submesh lists follow only
        // the merged ones, one submesh each.
        mesh.subMeshCount = tris.Count;
        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        for (int i = 0; i < tris.Count; i++)
        {
            mesh.SetTriangles(tris[i], i);
        }
        mesh.RecalculateNormals();
        mesh.boneWeights = boneWeights.ToArray();
        mesh.bindposes = bindPoses.ToArray();
        skinnedMeshRenderer.bones = batchedBones.ToArray();
        skinnedMeshRenderer.sharedMesh = mesh;
    }

    protected void CreatePool()
    {
        // Groups greedily: once poolSize times vertex count would pass 65000, the gathered
        // definitions become a mesh and the count restarts with the current one. Example: five
        // definitions at 15000 each; the fifth brings the total to 75000, so the first four form a
        // mesh and the fifth starts the next.
        _bones = new Dictionary<string, ModelBatch>();
        var batch = new List<ModelDef>();
        var runningCount = 0;
        // Instanced definitions still need a mesh, since its vertex count is read here.
        foreach (var modelDef in modelDefs)
        {
            var added = modelDef.poolSize * modelDef.mesh.vertexCount;
            runningCount += added;
            if (runningCount > 65000)
            {
                GeneratePool(batch.ToArray());
                batch.Clear();
                runningCount = added;
            }
            batch.Add(modelDef);
        }
        GeneratePool(batch.ToArray());
    }
}
