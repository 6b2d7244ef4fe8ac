/*
 * Base for FSM states acting for one player: it keeps the player's index, exposes the given
 * scope's model, and logs server failures with state name and player.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FSM.State;

namespace SolreTec.Tower.States {
    public abstract class FSMScopeState : FSMState {
        private readonly IBinderScope scope;

        public int PlayerIndex { get; }
        public DynamicModel Model => scope.Model;

        protected FSMScopeState(int playerIndex, IBinderScope scope) {
            PlayerIndex = playerIndex;
            this.scope = scope;
        }

        public void OnServerRequestError(Exception error) {
            Log.Error($"{StateName} (player {PlayerIndex}): server request failed: {error.Message}");
        }
    }
}
