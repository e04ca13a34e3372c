/*
 * Hides the characters of a UI text that fall past a given count by setting their vertex alpha.
 * The mesh is turned into a pooled vertex list, edited and rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class MessageWindowEffect : UIBehaviour, IMeshModifier
{
    public int dispCharCount = -1;

    public void ModifyMesh(Mesh mesh)
    {
        //Do nothing
    }

    public void ModifyMesh(VertexHelper verts)
    {
        List<UIVertex> stream = ListPool<UIVertex>.Get();
        verts.GetUIVertexStream(stream);

        modify(ref stream);

        verts.Clear();
        verts.AddUIVertexTriangleStream(stream);
        ListPool<UIVertex>.Release(stream);
    }

    private void modify(ref List<UIVertex> stream)
    {
        // Each character takes six vertices, two triangles. With dispCharCount 2, i 12 is
        // character 2 and is hidden. A negative count shows every character.
        for (int i = 0, n = stream.Count; i < n; i += 6)
        {
            bool disp = dispCharCount < 0 ? true :  i / 6 < dispCharCount;

            for (int j = 0; j < 6; j++)
            {
                UIVertex vertice = stream[i + j];

                Color32 color = vertice.color;
                color.a = (byte)(disp ? 255 : 0);
                vertice.color = color;

                stream[i + j] = vertice;
            }
        }
    }
}
