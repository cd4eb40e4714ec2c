/*
 * Adds a per-property admin setting that marks a property as not to be translated.
 * FenbeRioPropertySettings holds the flag, which defaults to false. FenbeRioSettingsUI shows the
 * flag as a labelled checkbox, copying it into the box on load and back on update. A boolean edit
 * control is bound to the same settings type, and an initialization module is ordered after the
 * CMS web initialization module.
 */
using EPiServer.Core;
using EPiServer.Core.PropertySettings;

namespace FenbeRio.EPiServer.Workspace.EPiServerExtensions
{
    [PropertySettings(typeof(FenbeRioPropertySettings), true)]
    public class BriterenPropertyConnectorControlSettings : global::EPiServer.Web.PropertyControls.PropertyBooleanControl
    {
        protected override void SetupEditControls()
        {
            base.SetupEditControls();
            var settings = (FenbeRioPropertySettings)PropertyData
                .GetSetting(typeof(FenbeRioPropertySettings));

            // Checked is true only for a stored boolean true; null or any non-boolean value leaves
            // the box unchecked.
            base.EditControl.Checked = PropertyData.Value is bool && (bool)PropertyData.Value;
        }
    }

    [PropertySettingsUI(AdminControl = typeof(FenbeRioSettingsUI))]
    public class FenbeRioPropertySettings : PropertySettingsBase
    {
        public bool DisallowSyneRexTranslate { get; set; }

        public override IPropertySettings GetDefaultValues()
        {
            return new FenbeRioPropertySettings
            {
                DisallowSyneRexTranslate = false
            };
        }
    }

    public class FenbeRioSettingsUI : PropertySettingsControlBase
    {
        private System.Web.UI.WebControls.CheckBox _chkDisallow;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _chkDisallow = new System.Web.UI.WebControls.CheckBox { ID = "chkdisallowtranslate" };
            var label = new System.Web.UI.WebControls.Label { Text = @"Disallow translate this property", AssociatedControlID = "chkdisallowtranslate" };

            Controls.Add(label);
            Controls.Add(_chkDisallow);
        }

        public override void LoadSettingsUI(IPropertySettings propertySettings)
        {
            // EnsureChildControls builds the checkbox if CreateChildControls has not run yet, so
            // _chkDisallow is set before use; the cast throws if settings of another type are
            // passed in.
            EnsureChildControls();
            _chkDisallow.Checked = ((FenbeRioPropertySettings)propertySettings).DisallowSyneRexTranslate;
        }

        public override void UpdateSettings(IPropertySettings propertySettings)
        {
            EnsureChildControls();
            ((FenbeRioPropertySettings)propertySettings).DisallowSyneRexTranslate = _chkDisallow.Checked;
        }
    }


    /// <summary>
    /// The ModuleDependency attribute makes the initialization engine run this module after the CMS
    /// web InitializationModule.
    /// </summary>
    [global::EPiServer.Framework.ModuleDependency(typeof(global::EPiServer.Web.InitializationModule))]
    public class FenbeRioPropertySettingsInitialization : global::EPiServer.Framework.IInitializableModule
    {

        public void Initialize(global::EPiServer.Framework.Initialization.InitializationEngine context)
        {
        }

        public void Uninitialize(global::EPiServer.Framework.Initialization.InitializationEngine context)
        {
        }
    }
}
