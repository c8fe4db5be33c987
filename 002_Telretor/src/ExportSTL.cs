/*
 * Writes triangle meshes as binary STL: an 80-byte header, a uint32 triangle count, then one
 * 50-byte record per triangle. The first overload Base64-encodes the bytes and appends the text to
 * a StringBuilder. The second writes straight to a stream and logs a warning on any exception. The
 * coroutine writes to a stream one triangle per iteration. Every variant transforms vertices by
 * xform, negates Y and writes the corners in reverse order with a zero normal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using LiquidEngine.Tools;


public static class ExportSTL {
    public static void ExportBinary(Vector3[] vertices, Matrix4x4 xform, List<int[]> trisList, StringBuilder sb) {
        // ToBase64Transform turns each 3-byte block into 4 ASCII characters, so the binary STL
        // ends up as text in the StringBuilder.
        ToBase64Transform base64Transform = new ToBase64Transform();

        using (MemoryTributary memory = new MemoryTributary()) {
            using (CryptoStream cs = new CryptoStream(memory, base64Transform, CryptoStreamMode.Write)) {
                using (BinaryWriter w = new BinaryWriter(cs)) {
                    // BinaryWriter encodes chars as UTF-8 by default, so 80 null chars give the 80
                    // zero bytes of the STL header.
                    w.Write(new char[80]);

                    uint numTids = 0;
                    for (int ui = 0; ui < trisList.Count; ui++) {
                        numTids += (uint)trisList[ui].Length;
                    }

                    // The count is the total number of indices divided by 3. For example, index
                    // arrays of 36 and 6 give 42 indices and 14 triangles.
                    uint numTris = numTids / 3;

                    w.Write(numTris);

                    foreach (int[] tris in trisList) {
                        for (int i = 0; i < tris.Length; i += 3) {
                            Vector3 p0 = xform.MultiplyPoint3x4(vertices[tris[i + 0]]);
                            Vector3 p1 = xform.MultiplyPoint3x4(vertices[tris[i + 1]]);
                            Vector3 p2 = xform.MultiplyPoint3x4(vertices[tris[i + 2]]);
                            // Negating Y mirrors the mesh. A mirror reverses the winding, so the
                            // corners are written as p2, p1, p0 to restore the face orientation.
                            p0.y = -p0.y;
                            p1.y = -p1.y;
                            p2.y = -p2.y;

                            // The facet normal is written as zero rather than computed from the
                            // corners.
                            Vector3 normal = Vector3.zero;

                            for (int j = 0; j < 3; j++) {
                                w.Write(normal[j]);
                            }
                            for (int j = 0; j < 3; j++) {
                                w.Write(p2[j]);
                            }
                            for (int j = 0; j < 3; j++) {
                                w.Write(p1[j]);
                            }
                            for (int j = 0; j < 3; j++) {
                                w.Write(p0[j]);
                            }
                            // This is the 2-byte attribute count, always zero. It completes each
                            // record: 12 bytes of normal, 36 bytes of corners and 2 bytes of
                            // attribute make 50.
                            w.Write((short)0);
                        }
                    }

                    w.Flush();
                    memory.Flush();
                    // FlushFinalBlock emits the last partial Base64 block with its padding. It
                    // must run before memory is read back, or the text would be cut short.
                    cs.FlushFinalBlock();

                    // Rewinds to the start of the encoded output before it is copied out in
                    // 4096-byte chunks.
                    memory.Position = 0; 
                    int blockSize = 4096;
                    byte[] buffer = new byte[blockSize];
                    int bytesRead;
                    while ((bytesRead = memory.Read(buffer, 0, buffer.Length)) != 0) {
                        // Base64 output is pure ASCII with one byte per character, so decoding
                        // chunk by chunk cannot split a character.
                        sb.Append(Encoding.ASCII.GetString(buffer, 0, bytesRead));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disposing the BinaryWriter also closes the caller's stream. Any exception is caught and only
    /// logged, so the caller gets no error and may be left with a partial file.
    /// </summary>
    public static void ExportBinary(Vector3[] vertices, Matrix4x4 xform, List<int[]> trisList, Stream stream) {
        try {
            using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(new char[80]);

                uint numTids = 0;
                for (int ui = 0; ui < trisList.Count; ui++) {
                    numTids += (uint)trisList[ui].Length;
                }

                uint numTris = numTids / 3;

                writer.Write(numTris);

                foreach (int[] tris in trisList) {
                    for (int i = 0; i < tris.Length; i += 3) {

                        Vector3 p0 = xform.MultiplyPoint3x4(vertices[tris[i + 0]]);
                        Vector3 p1 = xform.MultiplyPoint3x4(vertices[tris[i + 1]]);
                        Vector3 p2 = xform.MultiplyPoint3x4(vertices[tris[i + 2]]);
                        p0.y = -p0.y;
                        p1.y = -p1.y;
                        p2.y = -p2.y;

                        Vector3 normal = Vector3.zero;

                        for (int j = 0; j < 3; j++) {
                            writer.Write(normal[j]);
                        }
                        for (int j = 0; j < 3; j++) {
                            writer.Write(p2[j]);
                        }
                        for (int j = 0; j < 3; j++) {
                            writer.Write(p1[j]);
                        }
                        for (int j = 0; j < 3; j++) {
                            writer.Write(p0[j]);
                        }
                        writer.Write((short)0);
                    }
                }
            }
		} catch {
            Debug.LogWarning("FAILED exporting STL object");
		}
    }

    /// <summary>
    /// Yields after each triangle, so when run with StartCoroutine it writes one triangle per
    /// frame. The stream is closed only when the writer is disposed after the last triangle.
    /// </summary>
    public static IEnumerator ExportBinaryCoroutine(Vector3[] vertices, Matrix4x4 xform, List<int[]> trisList, Stream stream) {
        using (BinaryWriter writer = new BinaryWriter(stream)) {
            writer.Write(new char[80]);

            uint numTids = 0;
            for (int ui = 0; ui < trisList.Count; ui++) {
                numTids += (uint)trisList[ui].Length;
            }

            uint numTris = numTids / 3;

            writer.Write(numTris);

            Debug.Log("TrisList length: " + trisList.Count);

            foreach (int[] tris in trisList) {
                for (int i = 0; i < tris.Length; i += 3) {

                    Vector3 v0 = xform.MultiplyPoint3x4(vertices[tris[i + 0]]);
                    Vector3 v1 = xform.MultiplyPoint3x4(vertices[tris[i + 1]]);
                    Vector3 v2 = xform.MultiplyPoint3x4(vertices[tris[i + 2]]);

                    v0.y = -v0.y;
                    v1.y = -v1.y;
                    v2.y = -v2.y;

                    Vector3 normal = Vector3.zero;

                    for (int j = 0; j < 3; j++) {
                        writer.Write(normal[j]);
                    }
                    for (int j = 0; j < 3; j++) {
                        writer.Write(v2[j]);
                    }
                    for (int j = 0; j < 3; j++) {
                        writer.Write(v1[j]);
                    }
                    for (int j = 0; j < 3; j++) {
                        writer.Write(v0[j]);
                    }
                    writer.Write((short)0);
                    yield return null;
                }
            }

            Debug.Log("Done!");
        }
    }
}
