/*
 * Turns the session selection control's description-box blur into a command: the constructor
 * subscribes to DescrTextBoxBlur, and each blur calls the base behavior's ExecuteCommand.
 */
using Components;
using Microsoft.Practices.Prism.Commands;
using System;

namespace ComponentsWPF.Behaviors.Commands
{
    public class SessionSelectDescrBlurCommandBehavior : CommandBehaviorBase<SessionSelectControl>
    {
        public SessionSelectDescrBlurCommandBehavior(SessionSelectControl target)
            : base(target)
        {
            target.DescrTextBoxBlur += this.TargetDescrBlur;
        }

        private void TargetDescrBlur(object sender, EventArgs e)
        {
            this.ExecuteCommand();
        }
    }
}
