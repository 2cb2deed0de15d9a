/*
 * Estimates the memory used by every loaded texture and mesh when K is released, and stores the
 * results in two public arrays sorted largest first. Texture estimates are width times height
 * times a bytes-per-pixel factor for the format. Mesh estimates add fixed byte counts per vertex,
 * index, normal and UV. Nothing is drawn, so the results are read from the serialized arrays, for
 * example in the Inspector. Each capture replaces both arrays.
 */
using UnityEngine;
using System.Collections.Generic;

public class MemoryAnalyser : MonoBehaviour {
    [System.Serializable]
    public class MeshMemoryInfo {
        public int numberOfVertices;
        public int numberOfIndicies;
        public Mesh mesh;
        public int estimateSize;
    }

    [System.Serializable]
    public class TextureMemoryInfo {
        public int height;
        public int width;
        public TextureFormat format;
        public Texture2D texture2D;
        public float estimateSize;
    }

    public MeshMemoryInfo[] meshMemoryInfos;
    public TextureMemoryInfo[] textureMemoryInfos;

    /// <summary>
    /// Bytes per pixel for a texture format: fractional for the 2- and 4-bit compressed formats,
    /// and 0 for DXT, ATF and any unlisted format, so those textures estimate to 0.
    /// </summary>
    public float GetSizeOfFormat(TextureFormat format) {
        switch (format)
        {
            case TextureFormat.Alpha8:
                return 1;
            case TextureFormat.ARGB4444:
                return 2;
            case TextureFormat.RGB24:
                return 3;
            case TextureFormat.ARGB32:
                return 4;
            case TextureFormat.RGB565:
                return 2;
            case TextureFormat.DXT1:
                return 0;
            case TextureFormat.DXT5:
                return 0;
            case TextureFormat.PVRTC_RGB2:
                return 0.25f;        
            case TextureFormat.PVRTC_RGBA2:
                return 0.25f;
            case TextureFormat.PVRTC_RGB4:
                return 0.5f;
            case TextureFormat.PVRTC_RGBA4:
                return 0.5f;
            case TextureFormat.ETC_RGB4:
                return 0.5f;
            case TextureFormat.ATC_RGB4:
                return 0.5f;
            case TextureFormat.ATC_RGBA8:
                return 1f;
            case TextureFormat.BGRA32:
                return 4f;
            case TextureFormat.ATF_RGB_DXT1:
                return 0;
            case TextureFormat.ATF_RGBA_JPG:
                return 0;
            case TextureFormat.ATF_RGB_JPG:
                return 0;
            case TextureFormat.RGBA32:
                return 4;
            default:
                return 0;

        }
    }

    protected void CaptureAnalyser() {
        List<TextureMemoryInfo> textureMemoryInfoList = new List<TextureMemoryInfo>();
        // FindObjectsOfTypeAll also returns loaded assets that are not in any scene, not only
        // scene objects.
        Texture2D[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture2D)) as Texture2D[];
        foreach (Texture2D texture in textures) {
            TextureMemoryInfo textureMemoryInfo = new TextureMemoryInfo();
            textureMemoryInfo.width = texture.width;
            textureMemoryInfo.height = texture.height;
            textureMemoryInfo.format = texture.format;
            textureMemoryInfo.texture2D = texture;
            // Example: a 256x256 RGBA32 texture estimates 65536 x 4 = 262144 bytes; as PVRTC_RGB4
            // it estimates 32768.
            textureMemoryInfo.estimateSize = textureMemoryInfo.width * textureMemoryInfo.height * GetSizeOfFormat(textureMemoryInfo.format);
            textureMemoryInfoList.Add(textureMemoryInfo);
        }

        // Comparing y to x sorts in descending order, so the largest estimates come first.
        textureMemoryInfoList.Sort(delegate(TextureMemoryInfo x, TextureMemoryInfo y) {
            return y.estimateSize.CompareTo(x.estimateSize);
        });

        textureMemoryInfos = textureMemoryInfoList.ToArray();

        List<MeshMemoryInfo> meshMemoryInfoList = new List<MeshMemoryInfo>();

        Mesh[] meshes = Resources.FindObjectsOfTypeAll(typeof(Mesh)) as Mesh[];
        foreach (Mesh mesh in meshes) {
            MeshMemoryInfo meshMemoryInfo = new MeshMemoryInfo();
            meshMemoryInfo.numberOfVertices = mesh.vertices.Length;
            meshMemoryInfo.numberOfIndicies = mesh.triangles.Length;
            // Vertices and normals count 12 bytes each, indices 4 and UVs 8. For example, 100
            // vertices, 300 indices, 100 normals and 100 UVs give 1200 + 1200 + 1200 + 800 = 4400.
            meshMemoryInfo.estimateSize = meshMemoryInfo.numberOfVertices * 4 * 3 + 
                                            meshMemoryInfo.numberOfIndicies * 4 +
                                            mesh.normals.Length * 4 * 3 +
                                            mesh.uv.Length * 2 * 4;
            meshMemoryInfo.mesh = mesh;
            meshMemoryInfoList.Add(meshMemoryInfo);
        }

        meshMemoryInfoList.Sort(delegate(MeshMemoryInfo x, MeshMemoryInfo y) {
            return y.estimateSize.CompareTo(x.estimateSize);
        });

        meshMemoryInfos = meshMemoryInfoList.ToArray();
    }

    protected void Update() {
        // GetKeyUp is true only on the frame the key is released, so holding K captures once.
        if (Input.GetKeyUp(KeyCode.K)) {
            CaptureAnalyser();
        }
    }

    protected void OnGUI() {

    }
}
