/*
 * Chooses the edit-mode views for Workspace content based on the current user. Admins open in form
 * editing. Other users start in on-page edit, and form editing is disabled for them.
 */
using EPiServer.Security;
using EPiServer.Shell;
using System.Collections.Generic;

namespace Garveno.Translate
{
	[UIDescriptorRegistration]
	public class RestrictAllPropertiesViewUIDescriptor : UIDescriptor<Workspace>
	{
		public string DefaultView
		{
			get
			{
				if (!PrincipalInfo.HasAdminAccess)
				{
					return "onpageedit";
				}
				return "formedit";
			}
		}

		public ICollection<string> DisabledViews
		{
			get
			{
				if (!PrincipalInfo.HasAdminAccess)
				{
					return new[] { "formedit" };
				}

				// Null leaves no view disabled for admins.
				return null;
			}
		}
	}
}
