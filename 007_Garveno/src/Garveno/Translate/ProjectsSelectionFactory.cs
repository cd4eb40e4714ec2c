/*
 * Supplies the dropdown of Optimizely projects from ProjectRepository. Each entry shows a
 * project's name and uses its numeric ID as the value. The list starts with a "none" choice whose
 * value is -1. An exception while listing is logged with a UTC timestamp, and whatever items were
 * added so far are returned.
 */
namespace Garveno.Translate
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GarnoNex;

    using FenbeRio.Common;

    using Garveno.Translate.Constants;
    using Garveno.Translate.Helpers;

    using EPiServer;
    using EPiServer.DataAbstraction;
    using EPiServer.ServiceLocation;
    using EPiServer.Shell.ObjectEditing;

    public class ProjectsSelectionFactory : ISelectionFactory
    {
        private const string FormatDate = "dd/MM/yyyy HH:mm";

        public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
        {
            var logger = LogHelper.GetLogger();
            var items = new List<ISelectItem>();
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var projectRepository = ServiceLocator.Current.GetInstance<ProjectRepository>();
            var work = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            try
            {
                var projects = projectRepository.List();
                // Added only after List() succeeds, so a failing lookup returns an empty list
                // rather than one holding only "none".
                items.Add(new SelectItem() { Text = "none", Value = -1 });
                if (projects != null && projects.Any())
                {
                    items.AddRange(projects.Select(p => new SelectItem() { Text = p.Name, Value = p.ID }).ToList());
                }

                return items;
            }
            catch (Exception e)
            {
                logger.LogError($"{DateTime.UtcNow.ToString(FormatDate)}:Error get projects", e);
                return items;
            }
        }
    }
}
