using System;
using System.Web.UI.WebControls;

namespace SYRALIX.Account
{
    /// <summary>
    /// The CreateUserWizard of Register.aspx. Mono's own creates the user even when a CreatingUser handler
    /// cancels; this one stops there, as .NET's does.
    /// </summary>
    public class CancellableCreateUserWizard : CreateUserWizard
    {
        class CreatingUserCancelled : Exception { }

        protected override void OnCreatingUser(LoginCancelEventArgs e)
        {
            base.OnCreatingUser(e);
            if (e.Cancel)
                throw new CreatingUserCancelled();
        }

        protected override void OnNextButtonClick(WizardNavigationEventArgs e)
        {
            try
            {
                base.OnNextButtonClick(e);
            }
            catch (CreatingUserCancelled)
            {
                e.Cancel = true;
            }
        }
    }
}
