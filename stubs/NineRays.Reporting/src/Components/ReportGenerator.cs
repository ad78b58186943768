// Stand-in for the NineRays report engine's generator (the engine is not served).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NineRays.Reporting.DOM;
using NineRays.Reporting.Encoding;
using NineRays.Reporting.Layout;

namespace NineRays.Reporting.Components
{
    /// <summary>Named data objects that the report's text expressions read; names ignore case.</summary>
    public class DataSourceManager
    {
        private readonly Dictionary<string, object> sources = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void Add(string name, object value)
        {
            sources.Add(name, value);
        }

        public bool Remove(string name)
        {
            return sources.Remove(name);
        }

        public void Clear()
        {
            sources.Clear();
        }

        /// <summary>Null when no source has that name.</summary>
        public object this[string name]
        {
            get
            {
                object value;
                return sources.TryGetValue(name, out value) ? value : null;
            }
        }

        public bool TryGetValue(string name, out object value)
        {
            return sources.TryGetValue(name, out value);
        }

        public ICollection<string> Names
        {
            get { return sources.Keys; }
        }
    }

    /// <summary>Loads a template and renders it with the data sources into a new document.</summary>
    public class ReportGenerator : Component
    {
        public ReportGenerator()
        {
            DataSources = new DataSourceManager();
        }

        public DataSourceManager DataSources { get; private set; }

        public Document Template { get; set; }

        /// <summary>The document made by the last RenderDocument.</summary>
        public Document Document { get; private set; }

        public void LoadTemplate(string fileName)
        {
            Template = TemplateSerializer.Load(fileName);
        }

        /// <summary>Each template page gives one produced page holding the production copies of its controls.</summary>
        public void RenderDocument()
        {
            if (Template == null) throw new InvalidOperationException("No template loaded.");
            var document = new Document
            {
                Name = Template.Name,
                Title = Template.Title,
                Description = Template.Description,
                MetricUnit = Template.MetricUnit,
                IsTemplate = false
            };
            var engine = new ReportEngine(DataSources);
            foreach (Page page in Template.Pages)
            {
                var production = new Page { Name = page.Name, Size = page.Size, Fill = page.Fill, Border = page.Border };
                document.Pages.Add(production);
                engine.ProductionPage = production;
                page.Engine = engine;
                try
                {
                    page.RenderControls();
                }
                finally
                {
                    page.Engine = null;
                }
            }
            Document = document;
        }
    }
}
