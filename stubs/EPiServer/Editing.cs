// Stand-in for the CMS edit UI's part that the add-on leaves to the host: an editor creates pages
// and blocks, sets content properties (a workspace's settings, a project's languages) and reads a
// content in a language with its versions. Plain HTTP calls under "cms/content", as the site's editor.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace EPiServer.Hosting
{
    public static class Editing
    {
        /// <summary>
        /// POST cms/content/{parent}?type={content type}&amp;name={name} creates and publishes a content
        /// with the body's properties; PUT cms/content/{id}?language={branch} sets the body's properties
        /// and publishes; GET cms/content/{id}?language={branch} reads its properties and versions.
        /// </summary>
        public static void MapEditing(this WebApplication app)
        {
            var repository = app.Services.GetRequiredService<IContentRepository>();
            app.MapPost("/cms/content/{parent}", (int parent, string type, string name, HttpRequest request) =>
            {
                var modelType = app.Services.GetRequiredService<IContentTypeRepository>().Load(type)?.ModelType;
                if (modelType == null) return Results.NotFound("No content type " + type);
                var content = (IContent)typeof(IContentRepository).GetMethod(nameof(IContentRepository.GetDefault), new[] { typeof(ContentReference) })
                    .MakeGenericMethod(modelType).Invoke(repository, new object[] { new ContentReference(parent) });
                content.Name = name;
                return Save(repository, content, request);
            });
            app.MapPut("/cms/content/{id}", (int id, string language, HttpRequest request) =>
            {
                var content = repository.Get<IContent>(new ContentReference(id), new LanguageSelector(language));
                return content == null ? Results.NotFound("No content " + id + " in " + language) : Save(repository, (IContent)((ContentData)content).CreateWritableClone(), request);
            });
            app.MapGet("/cms/content/{id}", (int id, string language) =>
            {
                var content = repository.Get<IContent>(new ContentReference(id), new LanguageSelector(language));
                if (content == null) return Results.NotFound("No content " + id + " in " + language);
                var properties = ((ContentData)content).Property.Where(p => p.IsPropertyData).ToDictionary(p => p.Name, p => ToJson(p.Value));
                var versions = app.Services.GetRequiredService<IContentVersionRepository>().List(content.ContentLink)
                    .Select(v => new { id = v.ContentLink.ToString(), language = v.LanguageBranch, status = v.Status.ToString() });
                return Results.Text(JObject.FromObject(new { id = content.ContentLink.ToString(), name = content.Name, language = content.LanguageBranch(), properties, versions }).ToString(), "application/json");
            });
        }

        private static IResult Save(IContentRepository repository, IContent content, HttpRequest request)
        {
            var text = new System.IO.StreamReader(request.Body).ReadToEndAsync().Result;
            foreach (var (name, value) in JObject.Parse(text.Length > 0 ? text : "{}"))
            {
                var property = ((ContentData)content).Property[name];
                if (property == null) return Results.BadRequest("No property " + name);
                property.Value = FromJson(value, property.PropertyValueType);
            }
            return Results.Json(new { id = repository.Save(content, SaveAction.Publish, AccessLevel.Edit).ToString() });
        }

        /// <summary>A property's value from JSON: a content area or reference from ids, others as their type.</summary>
        private static object FromJson(JToken value, Type type)
        {
            if (value.Type == JTokenType.Null) return null;
            if (type == typeof(ContentArea)) return new ContentArea { Items = value.Select(id => new ContentAreaItem { ContentLink = ContentReference.Parse((string)id) }).ToList() };
            if (typeof(ContentReference).IsAssignableFrom(type)) return ContentReference.Parse((string)value);
            return value.ToObject(type);
        }

        private static object ToJson(object value) => value is ContentArea area ? area.Items.Select(i => i.ContentLink.ToString()).ToList() : value is ContentReference link ? link.ToString() : value;
    }
}
