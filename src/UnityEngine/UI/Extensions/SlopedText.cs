using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Shears glyph quads vertically so the text slopes. Each step is the total offset divided by
    /// the quad count.
    /// </summary>
    [RequireComponent(typeof (Text), typeof (RectTransform))]
    [AddComponentMenu("UI/Effects/Extensions/Sloped Text")]
    public class SlopedText : BaseMeshEffect
    {
        public float TopSlopeOffset = 0.95f;
        public float BottomSlopeOffset = 0.95f;

        private Text text;

        void Start()
        {
            text = GetComponent<Text>();
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (text == null)
                return;

            //Save mesh in list
            var verts = new List<UIVertex>(vh.currentVertCount);
            vh.GetUIVertexStream(verts);

            //test if mesh has been cleared or disabled
            if (!IsActive() || verts.Count == 0)
                return;

            var index = 0;
            var accJitter = 0f;
            var offset = 0f;

            // Four vertices per glyph quad in the helper (the stream above holds six). With 10 quads
            // and TopSlopeOffset 0.95, each step is 0.095.
            var count = vh.currentVertCount/4;
            var v = new UIVertex();
            var v1 = new UIVertex();
            var v3 = new UIVertex();
            var v4 = new UIVertex();

            var adjustIndex = -1;

            var topOffsetPerLetter = TopSlopeOffset/count;
            var bottomOffsetPerLetter = BottomSlopeOffset/count;

            //change the postition of the current mesh using the position of the mesh and its index in the mesh array
            for (var i = 0; i < vh.currentVertCount; i += 4)
            {
                adjustIndex++;
                //Skip Space chars
                if (text.text[adjustIndex] == ' ') continue;

                vh.PopulateUIVertex(ref v, i);
                vh.PopulateUIVertex(ref v1, i + 1);
                vh.PopulateUIVertex(ref v3, i + 2);
                vh.PopulateUIVertex(ref v4, i + 3);

                // The first processed glyph keeps its v and v4. Later ones shift by one step times
                // the quad index i/4.
                if (index > 0)
                {
                    v.position.y -= topOffsetPerLetter*(i/4);
                    v4.position.y += bottomOffsetPerLetter*(i/4);
                }

                // v1 and v3 sit one step from v and v4, so the slope continues across each glyph's
                // own width.
                v1.position.y = v.position.y - topOffsetPerLetter;
                v3.position.y = v4.position.y + bottomOffsetPerLetter;


                vh.SetUIVertex(v, i);
                vh.SetUIVertex(v1, i + 1);
                vh.SetUIVertex(v3, i + 2);
                vh.SetUIVertex(v4, i + 3);

                index++;
            }
        }
    }
}
