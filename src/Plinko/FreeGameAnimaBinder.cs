/*
 * Mirrors the free-game mode flag onto the Animator's "FreeGame" bool whenever that mode changes.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Plinko {
    public class FreeGameAnimaBinder : Binder {

        public Animator Anima;

        protected override void BindOnStart() {
            AutoBind<bool>("OnIsFreeGameModeChanged", OnFreeGameSwitch);
        }

        private void OnFreeGameSwitch(bool freeGame) {
            Anima.SetBool("FreeGame", freeGame);
        }
    }
}
