/*
 * Chooses the editing views for Workspace content based on sign-in state. Authenticated users open
 * in the form view with no views disabled. Everyone else defaults to on-page editing, with the
 * form view disabled.
 */
using EPiServer.Security;
using EPiServer.Shell;
using System.Collections.Generic;

namespace Garveno.Translate
{
    [UIDescriptorRegistration]
    public class RestrictAllPropertiesViewUIDescriptor : UIDescriptor<Workspace>
    {
        public override string DefaultView
        {
            get
            {
                var identity = PrincipalInfo.CurrentPrincipal.Identity;
                // Both getters read the current principal each time they are called, so the result
                // follows whoever is making the current request.
                return identity != null && identity.IsAuthenticated ? "formedit" : "onpageedit";
            }
        }

        public override ICollection<string> DisabledViews
        {
            get
            {
                var identity = PrincipalInfo.CurrentPrincipal.Identity;
                return identity != null && identity.IsAuthenticated ? null : new string[] { "formedit" };
            }
        }
    }
}
