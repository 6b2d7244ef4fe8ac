/*
 * On entry, raises "TakeMoney" and hides all tooltips. ToNext is registered through AddOne with
 * 3.3f; it resets "CurrentFloor" to -1 and changes to "Ready".
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FSM.Fsm;
using org.ElvoMex.Core.FSM.State;
using org.ElvoMex.Core.Path;

namespace SolreTec.Tower.States {
    public class TakeState : FSMScopeState {
        public override string StateName => "Take";

        public TakeState(int playerIndex, IBinderScope scope) : base(playerIndex, scope) {
            AddEnter(Enter);
            AddOne(ToNext, 3.3f);
        }

        public void Enter() {
            Model.EventManager.Invoke("TakeMoney");
            Model.EventManager.Invoke("UI_HideAllTooltips");
        }

        private void ToNext() {
            Model.Set("CurrentFloor", -1);
            Parent.Change("Ready");
        }
    }
}
