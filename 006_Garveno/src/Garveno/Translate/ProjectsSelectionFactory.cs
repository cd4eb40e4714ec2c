/*
 * Supplies the project dropdown used by ProjectsSelectionProperty. A "none" entry with value -1
 * always comes first when listing succeeds. It is followed by each project from the CMS project
 * repository, with its name as text and its ID as value.
 */
using System;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using EPiServer.PlugIn;
using EPiServer.Logging;

namespace Garveno.Translate
{
    public class ProjectsSelectionFactory : ISelectionFactory
    {
        private const string FormatDate = "dd/MM/yyyy HH:mm";
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ProjectsSelectionFactory));

        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var items = new List<SelectItem>();
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var projectsRepository = ServiceLocator.Current.GetInstance<ProjectRepository>();

            var workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            try
            {
                // If listing throws, the catch returns the still-empty list, so not even the
                // "none" entry appears; a failure after it was added returns just that entry.
                var projects = projectsRepository.List();
                items.Add(new SelectItem
                {
                    Text = "none",
                    Value = -1
                });
                // A null or empty project list leaves "none" as the only choice.
                if (projects != null && projects.Any())
                {
                    items.AddRange(projects.Select(p => new SelectItem
                    {
                        Text = p.Name,
                        Value = p.ID
                    }).ToList());
                }

                return items;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to list projects for the project selection.", ex);
                return items;
            }
        }
    }
}
