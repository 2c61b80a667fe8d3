/*
 * Writes a mesh as a Wavefront OBJ text file under the project's GeneratedMeshes folder. It first
 * reduces the folder's files to bare names without path or extension. If uniquifyName is set and
 * the name is taken, it appends the first free " (n)" suffix. It then writes vertices, UV
 * coordinates and triangle faces, in that order.
 */
using UnityEngine;
using System.IO;
using System.Linq;

public class SerializeMeshes
{
    public static void SerializeMesh(Mesh m, string name, bool uniquifyName = true)
    {
        string directory = Application.dataPath + "/VVR_ASSETS/GeneratedMeshes/";

        string[] existingFiles = System.IO.Directory.GetFiles(directory);

        // Remove extensions from path strings.
        for (int i = 0; i < existingFiles.Length; i++)
        {
            string fileName = existingFiles[i].Substring(existingFiles[i].LastIndexOf('/') + 1);
            // Cuts at the first dot, so a companion "Rock.obj.meta" also reduces to "Rock".
            fileName = fileName.Substring(0, fileName.IndexOf('.'));
            existingFiles[i] = fileName;
        }

        string meshName = name;

        if (uniquifyName && existingFiles.Contains(meshName))
        {
            int num = 0;

            // With "Rock" and "Rock (0)" taken, num stops at 1 and the file becomes "Rock
            // (1).obj". Numbering starts at 0.
            while (existingFiles.Contains(meshName + " (" + num + ")"))
                num++;

            meshName = meshName + " (" + num + ")";
        }

        string filePath = directory + meshName + ".obj";
        // StreamWriter creates or overwrites the file, so with uniquifyName false an existing file
        // of that name is replaced.
        using (StreamWriter sw = new StreamWriter(filePath))
        {
            for (int i = 0; i < m.vertices.Length; i++)
            {
                Vector3 v = m.vertices[i];
                sw.WriteLine("v " + v.x + " " + v.y + " " + v.z);
            }

            for (int i = 0; i < m.uv.Length; i++)
            {
                Vector2 u = m.uv[i];
                sw.WriteLine("vt " + u.x + " " + u.y);
            }

            // Steps by three because triangles stores three vertex indices per face.
            for (int i = 0; i < m.triangles.Length; i = i + 3)
            {
                // Indices are written one-based as OBJ requires, with no "/uv" part.
                sw.WriteLine("f " + (m.triangles[i] + 1) + " " + (m.triangles[i + 1] + 1) + " " + (m.triangles[i + 2] + 1));
            }
        }
    }
}
