/*
 * Shows a hint from the left or right pool at the position carried by each "OutL_UI" or "OutR_UI"
 * binding.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Plinko {
    public class OutUIHandler : Binder {
        public OutUIPool LeftPool;
        public OutUIPool RightPool;

        protected override void BindOnStart() {
            AutoBind<Vector3>("OutL_UI", OnOutL);
            AutoBind<Vector3>("OutR_UI", OnOutR);
        }

        public void OnOutL(Vector3 pos) {
            var hint = LeftPool.GetItem();
            hint.Play(pos);
        }

        public void OnOutR(Vector3 pos) {
            var hint = RightPool.GetItem();
            hint.Play(pos);
        }
    }
}
