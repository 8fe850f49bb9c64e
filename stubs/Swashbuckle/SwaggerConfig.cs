// Plain stand-in for Swashbuckle.Core (the package is not served): EnableSwagger and EnableSwaggerUi take the
// same set-up calls and keep what they were given; no Swagger document or UI is served.
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        /// <summary>
        /// Only builds the config and stores it under a property key; unlike Swashbuckle, no route
        /// for the Swagger JSON document is registered, so nothing is served.
        /// </summary>
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
        {
            var config = new SwaggerDocsConfig();
            if (configure != null)
                configure(config);
            httpConfig.Properties["Swashbuckle.SwaggerDocsConfig"] = config;
            return new SwaggerEnabledConfiguration(httpConfig, config);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration _httpConfig;

        public SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            _httpConfig = httpConfig;
            DocsConfig = docsConfig;
        }

        public SwaggerDocsConfig DocsConfig { get; private set; }

        /// <summary>
        /// Stores the UI config in the configuration's properties and registers no route, whereas
        /// Swashbuckle maps a route that serves the Swagger UI pages.
        /// </summary>
        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure = null)
        {
            var config = new SwaggerUiConfig();
            if (configure != null)
                configure(config);
            _httpConfig.Properties["Swashbuckle.SwaggerUiConfig"] = config;
        }
    }

    public class SwaggerDocsConfig
    {
        public SwaggerDocsConfig()
        {
            XmlCommentsPaths = new List<string>();
            ApiKeySchemes = new List<ApiKeySchemeBuilder>();
        }

        public InfoBuilder Info { get; private set; }
        public IList<string> XmlCommentsPaths { get; private set; }
        public IList<ApiKeySchemeBuilder> ApiKeySchemes { get; private set; }
        public bool FullTypeNameInSchemaIds { get; private set; }

        public InfoBuilder SingleApiVersion(string version, string title)
        {
            Info = new InfoBuilder(version, title);
            return Info;
        }

        public void IncludeXmlComments(string filePath)
        {
            XmlCommentsPaths.Add(filePath);
        }

        public ApiKeySchemeBuilder ApiKey(string name)
        {
            var builder = new ApiKeySchemeBuilder(name);
            ApiKeySchemes.Add(builder);
            return builder;
        }

        public void UseFullTypeNameInSchemaIds()
        {
            FullTypeNameInSchemaIds = true;
        }
    }

    public class InfoBuilder
    {
        public InfoBuilder(string version, string title)
        {
            Version = version;
            Title = title;
        }

        public string Version { get; private set; }
        public string Title { get; private set; }
        public string DescriptionText { get; private set; }

        public InfoBuilder Description(string description)
        {
            DescriptionText = description;
            return this;
        }
    }

    public class ApiKeySchemeBuilder
    {
        public ApiKeySchemeBuilder(string scheme)
        {
            Scheme = scheme;
        }

        public string Scheme { get; private set; }
        public string DescriptionText { get; private set; }
        public string NameText { get; private set; }
        public string InText { get; private set; }

        public ApiKeySchemeBuilder Description(string description) { DescriptionText = description; return this; }
        public ApiKeySchemeBuilder Name(string name) { NameText = name; return this; }
        public ApiKeySchemeBuilder In(string location) { InText = location; return this; }
    }

    public class SwaggerUiConfig
    {
        public string ApiKeyName { get; private set; }
        public string ApiKeyIn { get; private set; }

        public void EnableApiKeySupport(string name, string apiKeyIn)
        {
            ApiKeyName = name;
            ApiKeyIn = apiKeyIn;
        }
    }
}
