/*
 * Runs at site startup and around package install and removal. Initialize makes sure a Workspace
 * exists under the root page, creating and publishing one named "System workspace" if none does.
 * It then repairs content types whose stored property definitions no longer match their classes,
 * backfills IsCopyMediaFiles and tells Find not to index the add-on's content types.
 * ConfigureContainer registers the connector and Lion services. AfterInstall installs the
 * scheduled jobs, and BeforeUninstall removes jobs and deletes the Workspaces with their contents.
 * The repair, backfill and indexing steps share one try block, so a failure in any of them is
 * logged and the steps after it are skipped.
 */
using System;
using System.Linq;
using System.Reflection;
using EPiServer;
using EPiServer.Core;
using EPiServer.Find.Cms;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.DataAbstraction;
using SyneRex.ContentApi.Helper;
using SyneRex.ContentApi.Models;
using SyneRex.ContentApi.Repositories;
using SyneRex.ContentApi.Services;
using FenbeRio.Workspace.Helpers;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using FenbeRio.Common;
using FenbeRio.Common.Domain;
using FenbeRio.Workspace.Models.Constants;
using FenbeRio.Common.Models.Access;
using EPiServer.Packaging;
using EPiServer.Find.Cms.Conventions;
using EPiServer.Logging;
using EPiServer.Shell.Services.Rest;
using System.IO;
using FenbeRio.Common.Migrations;
using System.Data.Entity.Migrations;
using Garveno.Translate.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Web;
using Garveno.Translate.Extensions;

namespace Garveno.Translate
{
    /// <summary>
    /// Depends on the CMS web initialization module, so the content repositories can be resolved
    /// when Initialize runs.
    /// </summary>
    [ModuleDependency(typeof(global::EPiServer.Web.InitializationModule))]
    [InitializableModule]
    public class WorkspaceInitializer : IInitializableModule, IPackageNotification, IConfigurableModule
    {
        /// <summary>
        /// Set by Initialize to the first Workspace under the root page, or to the one it creates;
        /// no other member of this class reads it.
        /// </summary>
        private Workspace _workspace;
        private IContentRepository _contentRepository;
        private IContentTypeRepository _contentTypeRepository;
        private IPropertyDefinitionRepository _propertyDefinitionRepository;

        public void Initialize(InitializationEngine context)
        {
            var buildHelper = new BuildHelper();

            _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            _contentTypeRepository = ServiceLocator.Current.GetInstance<IContentTypeRepository>();
            _propertyDefinitionRepository = ServiceLocator.Current.GetInstance<IPropertyDefinitionRepository>();

            // Only the first Workspace child of the root page is used here; any further ones are
            // ignored.
            _workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (_workspace == null)
            {
                // GetDefault builds an unsaved Workspace in the master language returned by
                // BuildHelper. AccessLevel.NoAccess on save skips the access check for the current
                // user, which lets the save run during startup.
                _workspace = _contentRepository.GetDefault<Workspace>(ContentReference.RootPage, buildHelper.GetMasterLanguage());
                _workspace.Name = "System workspace";
                _contentRepository.Save(_workspace, EPiServer.DataAccess.SaveAction.Publish , EPiServer.Security.AccessLevel.NoAccess);
            }

            try
            {
                // Each reset does its work only when the stored content type has a property
                // definition with no matching class property. Otherwise it returns early, so on a
                // content type that still matches its class these calls change nothing.
                ResetLionContentType<Workspace>(_contentTypeRepository, _propertyDefinitionRepository);
                ResetLionContentType<TranslationProjectAsset>(_contentTypeRepository, _propertyDefinitionRepository);
                ResetLionContentType<TranslationProject>(_contentTypeRepository, _propertyDefinitionRepository);

                // Backfills IsCopyMediaFiles on the first Workspace when that property has no
                // stored value.
                SetDefaultSomePorperties(_contentRepository);

                // exclude Workspace _container from find
                ContentIndexer.Instance.Conventions.ForInstancesOf<Workspace>().ShouldIndex(x => false);

                // exclude TranslationProjectAsset _container from find
                ContentIndexer.Instance.Conventions.ForInstancesOf<TranslationProjectAsset>().ShouldIndex(x => false);

                // exclude TranslationProject _container from find
                ContentIndexer.Instance.Conventions.ForInstancesOf<TranslationProject>().ShouldIndex(x => false);

                // exclude AssetErrorLogs _container from find
                ContentIndexer.Instance.Conventions.ForInstancesOf<AssetErrorLogs>().ShouldIndex(x => false);

                // exclude GarveNoDashboard _container from find
                ContentIndexer.Instance.Conventions.ForInstancesOf<GarveNoDashboard>().ShouldIndex(x => false);

            }
            catch (Exception ex)
            {
                // Exceptions from the resets, the backfill and the Find conventions are logged and
                // not rethrown, so site startup continues.
                EPiServer.Logging.LogManager.GetLogger(typeof(ShellInitialization)).Error("Cannot remove properties missing code and set default properties", ex);
            }
        }

        public void Preload(string[] parameters)
        {
            // Do Nothing Here
        }

        public void Uninitialize(InitializationEngine context)
        {
            // Do Nothing Here
        }

        /// <summary>
        /// Called by the packaging system after the add-on is installed; registers the three
        /// scheduled jobs.
        /// </summary>
        public void AfterInstall()
        {
            TranslationProjectsJob.Install();

            TranslationBackgroundWorkJob.Install();
            LionSchedulePublishJob.Install();
        }

        public void AfterUpdate()
        {
            // Do Nothing Here
        }

        /// <summary>
        /// Uninstalls TranslationProjectsJob, TranslationBackgroundWorkJob and LionSchedulePublishJob. It then deletes the
        /// children of each Workspace under the root page and then the Workspace itself. The true
        /// flag forces deletion even where other content still links to the items.
        /// </summary>
        public void BeforeUninstall()
        {
            IContentRepository localContentrepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            TranslationProjectsJob.Uninstall();
            TranslationBackgroundWorkJob.Uninstall();
            LionSchedulePublishJob.Uninstall();
            var allContents = localContentrepository.GetChildren<Workspace>(ContentReference.RootPage);
            foreach (var item in allContents)
            {
                if (item != null)
                {
                    localContentrepository.DeleteChildren(item.ContentLink, true, EPiServer.Security.AccessLevel.NoAccess);
                    localContentrepository.Delete(item.ContentLink, true, EPiServer.Security.AccessLevel.NoAccess);
                }
            }
        }

        /// <summary>
        /// IDxpApplicationContextService is registered as one shared instance; every other service
        /// gets a new instance on each resolution. The ILionEditorService that ArchiveProjectStore
        /// receives in its constructor is registered here.
        /// </summary>
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IDxpApplicationContextService, VeltatiaApplicationContextService>();
            context.Services.AddTransient<IContentApiRepository, ContentApiRepository>();
            context.Services.AddTransient<IHttpClientHelper, HttpClientHelper>();
            context.Services.AddTransient<ICapiUrlService, CapiUrlService>();
            context.Services.AddTransient<IApiService, ApiService>();
            context.Services.AddTransient<ICapiService, CapiService>();
            context.Services.AddTransient<ISourceXmlParser, SourceXmlParser>();
            context.Services.AddTransient<IContentApiService, ContentApiService>();
            context.Services.AddTransient<IBuildHelpers, BuildHelper>();
            context.Services.AddTransient<ApiSetting, ApiSetting>();
            context.Services.AddTransient<ILionJobService, LionJobService>();
            context.Services.AddTransient<ILionJobValidatorService, LionJobValidatorService>();
            context.Services.AddTransient<ILionHandleErrorService, LionHandleErrorService>();
            context.Services.AddTransient<ILionSerializerService, LionSerializerService>();
            context.Services.AddTransient<ILionStorageService, LionStorageService>();
            context.Services.AddTransient<ILionEditorService, LionEditorService>();
        }

        #region Private methods

        /// <summary>
        /// Static, so it loads the first Workspace itself instead of using the _workspace field. If
        /// IsCopyMediaFiles has no stored value, it publishes a writable clone with the value true.
        /// ForceCurrentVersion saves over the current version instead of adding a new one.
        /// </summary>
        private static void SetDefaultSomePorperties(IContentRepository _contentRepository)
        {
            //fix update value for IsCopyMedia properties...


            Workspace _workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (_workspace == null)
                return;

            if (_workspace.Property["IsCopyMediaFiles"].Value == null)
            {
                // Content read from the repository is read-only, so the value is set on a writable
                // clone and the clone is saved.
                var clone = _workspace.CreateWritableClone() as Workspace;
                clone.IsCopyMediaFiles = true;
                _contentRepository.Save(clone, EPiServer.DataAccess.SaveAction.Publish | EPiServer.DataAccess.SaveAction.ForceCurrentVersion, EPiServer.Security.AccessLevel.NoAccess);
            }
        }

        /// <summary>
        /// Compares the stored content type for T with T's public CLR properties, by name. Each
        /// definition with no matching property is deleted. Each remaining definition gets
        /// ResetPropertyDefinition on a writable clone, and the clone is saved. Then
        /// ResetContentType is applied and the content type is saved. Example: if the stored type
        /// has A, B and Old but the class has only A and B, Old is deleted, while A and B are reset
        /// and saved.
        /// </summary>
        private static void ResetLionContentType<T>(IContentTypeRepository _contentTypeRepository, IPropertyDefinitionRepository _propertyDefinitionRepository) where T : IContent
        {
            if (!IsExistPropertyMissingCode<T>(_contentTypeRepository))
                return;

            var contentTypeForTranslationProject = _contentTypeRepository.Load<T>().CreateWritableClone() as ContentType;

            PropertyInfo[] propertyInfos = typeof(T).GetProperties();
            // remove missing code property
            foreach (var propertyDef in contentTypeForTranslationProject.PropertyDefinitions)
            {
                // The name match is exact and case-sensitive. GetProperties also returns inherited
                // public properties, so members of a base class count as present.
                if (!propertyInfos.Any(p => p.Name == propertyDef.Name))
                {
                    _propertyDefinitionRepository.Delete(propertyDef);
                    continue;
                }

                var clone = propertyDef.CreateWritableClone();
                clone.ResetPropertyDefinition();
                _propertyDefinitionRepository.Save(clone);
            }
            contentTypeForTranslationProject.ResetContentType();

            _contentTypeRepository.Save(contentTypeForTranslationProject);
        }

        /// <summary>
        /// Runs the same comparison as ResetLionContentType but changes nothing. It returns true at
        /// the first stored definition with no public property of the same name. It returns false
        /// when every definition matches or when there are no definitions.
        /// </summary>
        private static bool IsExistPropertyMissingCode<T>(IContentTypeRepository _contentTypeRepository)
        {
            var contentTypeForTranslationProject = _contentTypeRepository.Load<T>().CreateWritableClone() as ContentType;

            PropertyInfo[] propertyInfos = typeof(T).GetProperties();
            foreach (var propertyDef in contentTypeForTranslationProject.PropertyDefinitions)
            {
                if (!propertyInfos.Any(p => p.Name == propertyDef.Name))
                {
                    return true;
                }
            }
            return false;
        }

        private static string ReadResource(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Single throws if no manifest resource name ends with name, and also if more than one
            // does.
            var resourcePath = assembly.GetManifestResourceNames().Single(s => s.EndsWith(name));
            using (var stream = assembly.GetManifestResourceStream(resourcePath))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion
    }
}
