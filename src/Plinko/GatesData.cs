/*
 * Publishes the inspector-set gate visuals under "GatesDataArray" at Start. Each Data entry holds
 * a gate sprite, a label sprite and material, and two win effect sprites.
 */
using System;
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Plinko {
    public class GatesData : Binder {
        public Data[] StartData;

        protected override void Start() {
            base.Start();
            Model.Set("GatesDataArray", StartData);
        }

        [Serializable]
        public struct Data {
            public Sprite GateSprite;
            public Sprite LabelSprite;
            public Material LabelMaterial;

            [Space(5)]
            public Sprite WinEffect1;
            public Sprite WinEffect2;
        }
    }
}
