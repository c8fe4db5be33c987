/*
 * Builds flat ring, disc, sector, sector-ring and open-cylinder meshes around an origin, adding
 * each shape to one Mesh as its own submesh. Initialize resets the shared submesh counter, sets
 * the submesh count and puts the materials on the object's MeshRenderer. Each Create method then
 * copies the mesh's existing vertices and UVs, appends its own, and writes its triangles into
 * submesh g_submeshIndex before incrementing it. So the order of the Create calls decides which
 * material each shape uses. Finalize recalculates normals and bounds, optimizes the mesh, gives it
 * to the MeshFilter and resets the counter. Because the counter is static, only one mesh can be
 * built at a time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public static class ProceduralGeoGen
{
    /// <summary>
    /// The next submesh slot to fill; shared by every build, and reset by both Initialize and
    /// Finalize.
    /// </summary>
    public static int g_submeshIndex = 0;

    // Must be called before creating geometry
    public static Mesh Initialize(GameObject gObject, int subMeshCount, Material[] materials)
    {
        // The new Mesh is returned to the caller and only reaches the object's MeshFilter in
        // Finalize.
        Mesh mesh = new Mesh();

        g_submeshIndex = 0;


        // Each submesh needs exactly one material; on a mismatch nothing is set up and null is
        // returned.
        if (subMeshCount != materials.Length)
        {
            return null;
        }

        mesh.subMeshCount = subMeshCount;

        MeshRenderer mRenderer = gObject.GetComponent<MeshRenderer>();
        if (mRenderer == null)
        {
            mRenderer = gObject.AddComponent<MeshRenderer>();
        }

        // materials[k] renders submesh k, which is the geometry from the k-th Create call after
        // Initialize.
        mRenderer.materials = materials;

        return mesh;
    }

    // Must be called after creating geometry
    public static void Finalize(GameObject gObject, Mesh mesh, bool recalculateNormals = true)
    {
        // Pass false to keep normals the caller has already set.
        if (recalculateNormals)
            mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();

        MeshFilter filter = gObject.GetComponent<MeshFilter>();
        if (filter == null)
        {
            filter = gObject.AddComponent<MeshFilter>();
        }

        // Reset so the next Initialize or build starts again at submesh 0.
        g_submeshIndex = 0;

        filter.mesh = mesh;
    }

    /// <summary>
    /// Flat ring in the XY plane: one inner and one outer vertex per step, joined into a quad of
    /// two triangles for each step, with v running from 0 to 1 around the ring.
    /// </summary>
    public static void CreateCircleGeometry(Mesh mesh, Vector3 origin, int iterations, float innerRadius, float outerRadius)
    {
        // Vertices already in the mesh; every new index is offset by this count so earlier shapes
        // are kept.
        int bVertices = mesh.vertices.Length;

        // One extra vertex pair closes the seam; iterations = 4 with an empty mesh gives 10
        // vertices and 24 indices.
        Vector3[] vertices = new Vector3[(iterations + 1) * 2 + bVertices];
        int[] indices = new int[iterations * 6];
        Vector2[] uvs = new Vector2[(iterations + 1) * 2 + bVertices];

        // Earlier shapes are copied into the front of the larger arrays, because assigning
        // mesh.vertices replaces the whole array.
        for (int i = 0; i < bVertices; ++i)
        {
            vertices[i] = mesh.vertices[i];
            uvs[i] = mesh.uv[i];
        }

        float iterationAngle = 2 * Mathf.PI / (iterations);
        float currentAngle = 0;

        for (int pair = 0; pair < iterations; ++pair)
        {
            // Sine for x and cosine for y puts angle 0 at (0, radius) on the +y axis.
            float x = Mathf.Sin(currentAngle);
            float y = Mathf.Cos(currentAngle);

            Vector3 inner = new Vector3(x, y, 0) * innerRadius + origin;
            Vector3 outer = new Vector3(x, y, 0) * outerRadius + origin;

            vertices[bVertices + pair * 2] = inner;
            vertices[bVertices + pair * 2 + 1] = outer;

            // The quad for step p uses vertices 2p, 2p+1, 2p+3, 2p+2 past bVertices; for the last
            // step these reach the seam pair at 2·iterations.
            indices[pair * 6 + 0] = pair * 2 + 0 + bVertices;
            indices[pair * 6 + 1] = pair * 2 + 1 + bVertices;
            indices[pair * 6 + 2] = pair * 2 + 3 + bVertices;
            indices[pair * 6 + 3] = pair * 2 + 0 + bVertices;
            indices[pair * 6 + 4] = pair * 2 + 3 + bVertices;
            indices[pair * 6 + 5] = pair * 2 + 2 + bVertices;

            float uvOffset = currentAngle / (2 * Mathf.PI);

            uvs[bVertices + pair * 2] = new Vector2(0, uvOffset);
            uvs[bVertices + pair * 2 + 1] = new Vector2(1, uvOffset);

            currentAngle += iterationAngle;
        }

        // The seam pair sits where the first pair is but carries v = 1 instead of 0, so the
        // texture wraps without running backwards across the last quad.
        vertices[bVertices + iterations * 2] = vertices[bVertices];
        vertices[bVertices + iterations * 2 + 1] = vertices[bVertices + 1];

        uvs[bVertices + iterations * 2] = new Vector2(0, 1);
        uvs[bVertices + iterations * 2 + 1] = new Vector2(1, 1);

        mesh.vertices = vertices;
        mesh.uv = uvs;
        // Each call writes only its own submesh slot, so this shape's triangles go into submesh
        // g_submeshIndex.
        mesh.SetIndices(indices, MeshTopology.Triangles, g_submeshIndex);
        g_submeshIndex++;
    }

    /// <summary>
    /// Filled disc: a center vertex plus a fan of iterations rim vertices, one triangle from the
    /// center to each pair of neighbouring rim points.
    /// </summary>
    public static void CreateCircleGeometry(Mesh mesh, Vector3 origin, int iterations, float radius)
    {

        int bVertices = mesh.vertices.Length;

        Vector3[] vertices = new Vector3[bVertices + iterations + 1];
        int[] indices = new int[((iterations + 1) * 3)];
        Vector2[] uvs = new Vector2[bVertices + iterations + 1];

        vertices[bVertices] = origin;
        uvs[bVertices] = new Vector2(0,0);

        // With a step of 2π/(iterations − 1), the last rim point lands at 2π, on top of the first;
        // iterations = 5 gives rim angles 0, π/2, π, 3π/2 and 2π.
        float iterationAngle = 2 * Mathf.PI / (iterations - 1);
        float currentAngle = 0;

        for (int i = 0; i < bVertices; ++i)
        {
            vertices[i] = mesh.vertices[i];
            uvs[i] = mesh.uv[i];
        }

        for (int pair = 0; pair < iterations; ++pair)
        {
            float x = Mathf.Sin(currentAngle);
            float y = Mathf.Cos(currentAngle);

            Vector3 point = new Vector3(x, y, 0) * radius + origin;

            vertices[bVertices+pair+1] = point;

            indices[pair * 3] = bVertices;
            indices[pair * 3 + 1] = bVertices+pair+1;
            // The last triangle wraps back to the first rim vertex at bVertices + 1.
            if (pair == iterations - 1)
            {
                indices[pair * 3 + 2] = bVertices+1;
            }
            else
            {
                indices[pair * 3 + 2] = bVertices + pair + 2;   
            }

            uvs[bVertices + pair + 1] = new Vector2(1, currentAngle / (2 * Mathf.PI));

            currentAngle += iterationAngle;
        }

        // The last rim slot is set to the first rim point's position; v for this slot is set to 1
        // below.
        vertices[bVertices + iterations] = vertices[bVertices + 1];

        uvs[bVertices + iterations] = new Vector2(1, 1);

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.SetIndices(indices, MeshTopology.Triangles, g_submeshIndex);
        g_submeshIndex++;
    }

    /// <summary>
    /// Filled sector: a center vertex and iterations + 1 rim points spread over the angle span
    /// `degrees`, joined as a fan of iterations triangles.
    /// </summary>
    public static void CreatePieGeometry(Mesh mesh, Vector3 origin, int iterations, float radius, float degrees)
    {

        int bVertices = mesh.vertices.Length;

        Vector3[] vertices = new Vector3[iterations + 2 + bVertices];
        int[] indices = new int[iterations * 3];
        Vector2[] uvs = new Vector2[iterations + 2 + bVertices];

        // Origin Point
        vertices[bVertices] = origin;
        uvs[bVertices] = new Vector2(0, 0);

        // For iterations = 3 and degrees = π/2 the step is π/6, so the loop places rim points at
        // 0, π/6 and π/3, and the code after the loop places the last at π/2.
        float iterationAngle = degrees / iterations;
        float currentAngle = 0;

        for (int i = 0; i < bVertices; ++i)
        {
            vertices[i] = mesh.vertices[i];
            uvs[i] = mesh.uv[i];
        }

        for (int pair = 0; pair < iterations; ++pair)
        {
            float x = Mathf.Sin(currentAngle);
            float y = Mathf.Cos(currentAngle);

            Vector3 point = new Vector3(x, y, 0) * radius + origin;

            vertices[bVertices + pair + 1] = point;

            indices[pair * 3] = bVertices;
            indices[pair * 3 + 1] = bVertices + pair + 1;
            indices[pair * 3 + 2] = bVertices + pair + 2;

            uvs[bVertices + pair + 1] = new Vector2(1, currentAngle / degrees);

            currentAngle += iterationAngle;
        }

        // The loop stops one rim point short; this closing point at the full angle span is the one
        // the last triangle indexes as pair + 2.
        vertices[bVertices + iterations + 1] = new Vector3(Mathf.Sin(currentAngle), Mathf.Cos(currentAngle), 0) * radius + origin;
        uvs[bVertices + iterations + 1] = new Vector2(1, 1);

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.SetIndices(indices, MeshTopology.Triangles, g_submeshIndex);
        g_submeshIndex++;
    }

    /// <summary>
    /// Ring sector between innerRadius and outerRadius, starting at angle `offset` and spanning
    /// `degrees`, built from iterations quads.
    /// </summary>
    public static void CreatePieGeometry(Mesh mesh,
                                         Vector3 origin,
                                         int iterations,
                                         float innerRadius,
                                         float outerRadius,
                                         float degrees,
                                         float offset,
                                         Vector3 normal)
    {
        int bVertices = mesh.vertices.Length;

        Vector3[] vertices = new Vector3[(iterations + 1) * 2 + bVertices];
        Vector3[] normals = new Vector3[(iterations + 1) * 2 + bVertices];
        int[] indices = new int[iterations * 6];
        Vector2[] uvs = new Vector2[(iterations + 1) * 2 + bVertices];

        for (int i = 0; i < (iterations + 1) * 2 + bVertices; ++i)
        {
            normals[i] = normal;
        }

        // CopyTo writes the existing vertices and UVs into the front of the larger arrays.
        mesh.vertices.CopyTo(vertices, 0);

        mesh.uv.CopyTo(uvs, 0);

        float iterationAngle = degrees / iterations;
        // Angles run from offset to offset + degrees; the first vertex pair is placed before the
        // loop and each step then adds the pair at its far edge.
        float currentAngle = offset;

        float x = Mathf.Sin(currentAngle);
        float y = Mathf.Cos(currentAngle);

        currentAngle += iterationAngle;

        vertices[bVertices + 0] = new Vector3(x, y, 0) * innerRadius + origin;
        vertices[bVertices + 1] = new Vector3(x, y, 0) * outerRadius + origin;


        for (int pair = 0; pair < iterations; ++pair)
        {
            x = Mathf.Sin(currentAngle);
            y = Mathf.Cos(currentAngle);

            Vector3 inner = new Vector3(x, y, 0) * innerRadius + origin;
            Vector3 outer = new Vector3(x, y, 0) * outerRadius + origin;

            vertices[bVertices + (pair + 1) * 2] = inner;
            vertices[bVertices + (pair + 1)* 2 + 1] = outer;

            indices[pair * 6 + 0] = pair * 2 + 0 + bVertices;
            indices[pair * 6 + 1] = pair * 2 + 1 + bVertices;
            indices[pair * 6 + 2] = pair * 2 + 3 + bVertices;
            indices[pair * 6 + 3] = pair * 2 + 0 + bVertices;
            indices[pair * 6 + 4] = pair * 2 + 3 + bVertices;
            indices[pair * 6 + 5] = pair * 2 + 2 + bVertices;

            // Measured from offset, so v goes from 0 toward 1 along the arc whatever the starting
            // angle.
            float uvOffset = (currentAngle - offset) / degrees;

            uvs[bVertices + pair * 2] = new Vector2(0, uvOffset);
            uvs[bVertices + pair * 2 + 1] = new Vector2(1, uvOffset);

            currentAngle += iterationAngle;
        }

        // Because the arc does not close, no seam copy is needed; these last UVs are set directly
        // to v = 1.
        uvs[bVertices + iterations * 2] = new Vector2(0, 1);
        uvs[bVertices + iterations * 2 + 1] = new Vector2(1, 1);

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.SetIndices(indices, MeshTopology.Triangles, g_submeshIndex);
        g_submeshIndex++;
    }

    /// <summary>
    /// Open tube along z: one vertex pair per angle step at the same radius, at z = −width/2 and
    /// +width/2 from the origin, with no end caps.
    /// </summary>
    public static void CreateCylinderGeometry(Mesh mesh, Vector3 origin, int iterations, float radius, float width)
    {
        int bVertices = mesh.vertices.Length;

        Vector3[] vertices = new Vector3[(iterations + 1) * 2 + bVertices];
        int[] indices = new int[iterations * 6];
        Vector2[] uvs = new Vector2[(iterations + 1) * 2 + bVertices];

        for (int i = 0; i < bVertices; ++i)
        {
            vertices[i] = mesh.vertices[i];
            uvs[i] = mesh.uv[i];
        }

        float iterationAngle = 2 * Mathf.PI / (iterations);
        float currentAngle = 0;

        for (int pair = 0; pair < iterations; ++pair)
        {
            float x = Mathf.Sin(currentAngle);
            float y = Mathf.Cos(currentAngle);

            // Both points of a pair share x and y, so each quad spans the full width as a straight
            // strip along z.
            Vector3 pointA = new Vector3(x * radius, y * radius, -width / 2) + origin;
            Vector3 pointB = new Vector3(x * radius, y * radius, width / 2) + origin;

            vertices[bVertices + pair * 2] = pointA;
            vertices[bVertices + pair * 2 + 1] = pointB;

            indices[pair * 6 + 0] = pair * 2 + 0 + bVertices;
            indices[pair * 6 + 1] = pair * 2 + 1 + bVertices;
            indices[pair * 6 + 2] = pair * 2 + 3 + bVertices;
            indices[pair * 6 + 3] = pair * 2 + 0 + bVertices;
            indices[pair * 6 + 4] = pair * 2 + 3 + bVertices;
            indices[pair * 6 + 5] = pair * 2 + 2 + bVertices;

            uvs[bVertices + pair * 2] = new Vector2(0, (currentAngle / (2 * Mathf.PI)));
            uvs[bVertices + pair * 2 + 1] = new Vector2(1, (currentAngle / (2 * Mathf.PI)));

            currentAngle += iterationAngle;
        }

        // As in the ring, a duplicate of the first pair with v = 1 closes the tube without the
        // texture running backwards.
        vertices[bVertices + iterations * 2] = vertices[bVertices];
        vertices[bVertices + iterations * 2 + 1] = vertices[bVertices + 1];

        uvs[bVertices + iterations * 2] = new Vector2(0, 1);
        uvs[bVertices + iterations * 2 + 1] = new Vector2(1, 1);

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.SetIndices(indices, MeshTopology.Triangles, g_submeshIndex);
        g_submeshIndex++;
    }
}
